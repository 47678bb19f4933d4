/*
 * Fades the alpha of a game object's renderers between from and to over duration seconds. It works
 * either through a JEShaderSwap component's material or directly on those of the object's
 * renderers whose material has a _Color property. OnEnable resets progress and sets the starting
 * alpha, and each Update advances a factor from 0 to 1 by deltaTime divided by duration, lerps the
 * alpha and writes it to the renderers. FadeIn runs from toward to, FadeOut runs to toward from,
 * and the component disables itself once the factor reaches 1, so enabling it again replays the
 * fade.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using static Assets.Scripts.System.Common.JERecyclePool;
/// <summary>
/// A very simple example script of fading out game objects
/// based on elapsed time.  This is not an animation tutorial.
/// </summary>
public class JEObjectTween : JEResetableMonoObject {
    public float amountPerDelta
    {
        get
        {
            // 1/duration is cached and only recomputed when duration differs from the copy in
            // mDuration. A duration of zero or less gives 1000 per second, which finishes the fade
            // on the first frame. Example: duration 2 gives 0.5, so at 60 frames per second the
            // fade takes about 120 frames.
            if (mDuration != this.duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs((duration > 0.0f) ? 1.0f / duration : 1000.0f);
            }
            return mAmountPerDelta;
        }
    }
    public float alpha
    {
        get
        {
            return this.cAlpha;
        }
        set
        {
            this.cAlpha = value;
        }
    }
    public enum FadeDirection
    {
        FadeIn,FadeOut
    }

    // --------------------------------------------------
    // Set the path you wish the elements to tween
    // from and to - this is public so you can
    // force a call to Start() when changing it so
    // the tween component will always tween from the
    // assigned points
    // --------------------------------------------------

    public float to = 1.0f;
    public float from = 0.0f;
    private float cAlpha;
    public FadeDirection fadeDirection;
    [HideInInspector]
    public bool resetDirection = true;
    private float mAmountPerDelta = 0.1f;
    public JEShaderSwap swapShader;
    private Renderer[] meshRenderers;
    public float duration;
    private float mDuration;
    private bool firstTime = true;
    private float mFactor;
    private bool usesSwappedShader = false;
    private FadeDirection intialFade;
    /// <summary>
    /// Zeroes the progress and sets firstTime so the next Initialize looks up renderers and swaps
    /// shaders again; mDuration 0 paired with 1000 matches what amountPerDelta computes for a zero
    /// duration. A caller can clear resetDirection to keep a changed fadeDirection through one
    /// Reset, because the flag goes back to true here.
    /// </summary>
    public override void Reset()
    {
        firstTime = true;
        mDuration = 0;
        mAmountPerDelta = 1000.0f;
        mFactor = 0;
        if(this.resetDirection)
        this.fadeDirection = intialFade;
        this.resetDirection = true;
        
    }
    void OnEnable()
    {
        Reset();
        Initialize();
        
    }
    /// <summary>
    /// Awake runs before the first OnEnable, so the Inspector direction is captured before Reset
    /// restores it.
    /// </summary>
    void Awake()
    {
        intialFade = this.fadeDirection;
    }

    void Start()
    {
        Initialize();
    }
    void Initialize()
    {
        // FadeIn starts at from and FadeOut at to, the same endpoint Update lerps away from.
        if (fadeDirection == FadeDirection.FadeIn)
        {
            this.alpha = from;
        }
        else
        {
            this.alpha = to;
        }
        if (firstTime)
        {
            firstTime = false;
            if (swapShader != null)
            {
                if (!usesSwappedShader)
                {
                    swapShader.ShaderSwap();
                    this.usesSwappedShader = !this.usesSwappedShader;
                }
                else
                {
                    swapShader.ShaderSwap();
                    swapShader.ShaderSwap();
                }
            }
            else if (meshRenderers == null)
            {
                // Without a JEShaderSwap, renderers of the object and its children, inactive ones
                // included, are kept only if their material has _Color, since the alpha is written
                // through that color.
                JEShaderSwap.SetMeshRenderers(gameObject, out meshRenderers);

                meshRenderers = JEShaderSwap.RemoveNonColorRenderers(meshRenderers);
            }
            if (swapShader != null)
            {
                try
                {
                    Color newColor = swapShader.swapShader.color;
                    newColor.a = this.alpha;
                    swapShader.swapShader.color = newColor;
                    swapShader.UpdateColors(newColor);
                }
                catch (Exception e)
                {

                }
            }
            else
            {
                try
                {
                    JEShaderSwap.UpdateAlphaForMeshes(this.alpha, this.meshRenderers);
                }
                catch (Exception e)
                {


                }
            }
        }
    }
    void Update()
    {
        if (firstTime)
        {
            Initialize();
        }
        // mFactor carries progress between frames and is zeroed by Reset. Example: duration 0.5
        // gives 2 per second; at deltaTime 0.1 the factor runs 0.2, 0.4 and so on to 1 in five
        // frames, and a FadeIn from 0 to 1 sets alpha to the same values. Mathf.Min holds the
        // factor at 1, so the last alpha is exactly the endpoint.
        float factor = mFactor;
        // Time since last update call.
        float delta = Time.deltaTime * this.amountPerDelta;

        if (fadeDirection == FadeDirection.FadeIn)
        {
            factor = Mathf.Min(1f, factor + delta);
            alpha = Mathf.Lerp(from, to, factor);
        }
        else
        {
            factor = Mathf.Min(1f, factor + delta);
            alpha = Mathf.Lerp(to, from, factor);
        }

        mFactor = factor;
        try
        {
            if (swapShader != null)
            {
                Color newColor = swapShader.swapShader.color;
                newColor.a = this.alpha;
                swapShader.swapShader.color = newColor;
                swapShader.UpdateColors(newColor);
            }
            else
            {
                JEShaderSwap.UpdateAlphaForMeshes(this.alpha, this.meshRenderers);
            }

        }
        catch (Exception e)
        {


        }

        // A finished FadeIn calls ShaderSwap again, which puts back the stored original shaders
        // when JEShaderSwap still holds its renderer list. A finished FadeOut does not call it, so
        // the swapped shader stays in place.
        if (factor >= 1.0f && fadeDirection == FadeDirection.FadeIn)
        {
            if (swapShader != null)
            {
                swapShader.ShaderSwap();
            }
            usesSwappedShader = !usesSwappedShader;
            this.enabled = false;
        }
        else if (factor >= 1.0f && fadeDirection == FadeDirection.FadeOut)
        {
            this.enabled = false;
        }

    }
    protected void OnUpdate(float factor, bool isFinished) { alpha = Mathf.Lerp(from, to, factor); }

    /// <summary>
    /// Starts the tweening operation.
    /// </summary>
    static public TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
        comp.from = comp.alpha;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
