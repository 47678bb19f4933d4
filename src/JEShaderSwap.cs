/*
 * Switches the renderers of a game object, or of its parent when the object and its children have
 * none, to the shader or whole material of swapShader. It also offers static helpers that collect
 * renderers, keep those with a _Color property, and write alpha or color to them. ShaderSwap
 * toggles by whether it holds a renderer list: with none it collects renderers, stores their
 * shaders and installs the swap shader; with one it puts the stored shaders back and drops the
 * list. With swapMaterial or swapWithoutTween the list is dropped at once, so every call swaps
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class JEShaderSwap : MonoBehaviour
{

    public Material swapShader;
    private Renderer[] meshRenderers;
    private Shader[] originals;
    public bool swapWithoutTween;
    public bool swapMaterial;
    private GameObject current;
    private bool usingAlphaShader = false;

    void Awake()
    {
        current = this.gameObject;
    }
    void OnEnable()
    {
        if (swapWithoutTween)
        {
            ShaderSwap();
        }
    }
    void ResetShaderSwap()
    {
        meshRenderers = null;
        originals = null;
    }
    /// <summary>
    /// GetComponentsInChildren with true also returns inactive children and the object itself, and
    /// skinned renderers come first. The out array is empty rather than null when nothing is found,
    /// and the return value tells whether any renderer was found.
    /// </summary>
    static public bool SetMeshRenderers(GameObject obj, out Renderer[] meshRenderers)
    {
        List<Renderer> list = new List<Renderer>();
        Renderer[] rs = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (rs != null)
        {
            list.AddRange(rs);
        }
        rs = obj.GetComponentsInChildren<MeshRenderer>(true);
        if (rs != null)
        {
            list.AddRange(rs);
        }
        meshRenderers = list.ToArray();
        return meshRenderers.Length > 0;

    }
    public void ShaderSwap()
    {
        // firstTime here means the renderer list was empty on entry, which selects swapping in
        // over restoring.
        bool firstTime = false;
        if (this.meshRenderers == null)
        {
            firstTime = true;
            if (!SetMeshRenderers(this.gameObject, out this.meshRenderers))
            {
                if (this.gameObject.transform.parent != null)
                {
                    SetMeshRenderers(this.gameObject.transform.parent.gameObject, out meshRenderers);
                }
            }
            this.originals = new Shader[this.meshRenderers.Length];
        }
        for (int i = 0; i < this.meshRenderers.Length; i++)
        {
            // A destroyed or missing renderer ends the loop, so every renderer after it is left as
            // it is.
            if (this.meshRenderers[i] == null)
            {
                break;
            }
            if (firstTime)
            {
                if (!swapMaterial)
                {
                    // Renderer.material gives each renderer its own material instance, so only
                    // that renderer's shader changes.
                    originals[i] = meshRenderers[i].material.shader;
                    meshRenderers[i].material.shader = swapShader.shader;
                    this.usingAlphaShader = true;
                }
                else
                {
                    meshRenderers[i].material = swapShader;
                }
            }
            else
            {
                meshRenderers[i].material.shader = originals[i];
                this.usingAlphaShader = false;
            }
        }
        // The list and stored shaders are kept only after a plain shader swap with both flags off,
        // so the next call can restore them.
        if (!firstTime || swapMaterial || swapWithoutTween)
        {
            this.meshRenderers = null;
            this.originals = null;

        }

    }
    /// <summary>
    /// Null input gives an empty array; the entries themselves must be non-null.
    /// </summary>
    static public Renderer[] RemoveNonColorRenderers(Renderer[] meshRenderers)
    {
        List<Renderer> list = new List<Renderer>();

        if (meshRenderers != null)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i].material.HasProperty("_Color"))
                {
                    list.Add(meshRenderers[i]);
                }

            }
        }
        return list.ToArray();
    }
    static public void UpdateAlphaForMeshes(float alpha, Renderer[] meshRenderers)
    {
        if (meshRenderers != null)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i] == null)
                {
                    continue;
                }
                // Only the alpha channel is replaced, keeping each material's RGB; a failure on
                // one renderer is caught so the rest are still updated.
                try
                {
                    Color cCol = meshRenderers[i].material.color;
                    cCol.a = alpha;
                    meshRenderers[i].material.color = cCol;
                }
                catch (Exception e)
                {

                }
            }
        }
    }
    static public void UpdateColorsForMeshes(Color color, Renderer[] meshRenderers, Material swapShader)
    {


        if (meshRenderers != null)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i] == null)
                {
                    continue;
                }
                try
                {
                    // Any renderer not on the swap shader is put back on it before the whole
                    // color, RGB included, is written.
                    if (meshRenderers[i].material.shader != swapShader.shader)
                    {

                        meshRenderers[i].material.shader = swapShader.shader;
                    }
                    meshRenderers[i].material.color = color;
                }
                catch (Exception e)
                {

                }
            }
        }
    }
    public void UpdateColors(Color color)
    {


        // usingAlphaShader is false before the first swap and after a restore, so a color update
        // in either state swaps the shader in first.
        if (!this.usingAlphaShader)
        {
            this.ShaderSwap();
        }
        // With swapMaterial or swapWithoutTween ShaderSwap keeps no renderers, so they are found
        // again here, as ShaderSwap finds them.
        Renderer[] renderers = this.meshRenderers;
        if (renderers == null && !SetMeshRenderers(this.gameObject, out renderers) && this.gameObject.transform.parent != null)
            SetMeshRenderers(this.gameObject.transform.parent.gameObject, out renderers);
        UpdateColorsForMeshes(color, renderers, this.swapShader);




    }



}
