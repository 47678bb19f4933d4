// Stand-in for Unity's legacy animation and audio (Animation, AnimationState, AnimationClip, AudioSource, AudioClip,
// AudioListener): states keep time, speed, weight and wrap mode frame by frame; nothing is sampled or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public class AnimationClip : Object
    {
        // No curves here: the length is set by whoever builds the clip.
        public float length;
        public WrapMode wrapMode;
    }

    public class AnimationState
    {
        internal Animation owner;
        public string name;
        public AnimationClip clip;
        public float time;
        public float speed = 1f;
        public float weight;
        public bool enabled;
        public WrapMode wrapMode;
        float fadeTarget, fadeRate;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            this.owner = owner;
            this.clip = clip;
            this.name = name;
        }

        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        // Unset modes read the clip's, then the component's; Default plays once.
        internal WrapMode EffectiveWrap
        {
            get
            {
                if (wrapMode != WrapMode.Default) return wrapMode;
                if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
                return owner.wrapMode != WrapMode.Default ? owner.wrapMode : WrapMode.Once;
            }
        }

        internal void Start(float targetWeight, float fadeLength)
        {
            if (!enabled) { enabled = true; weight = fadeLength > 0f ? 0f : targetWeight; }
            FadeTo(targetWeight, fadeLength);
        }

        internal void FadeTo(float target, float fadeLength)
        {
            fadeTarget = target;
            if (fadeLength <= 0f) { weight = target; fadeRate = 0f; if (target <= 0f) Stop(); }
            else fadeRate = Mathf.Abs(target - weight) / fadeLength;
        }

        internal void Stop()
        {
            enabled = false;
            time = 0f;
            weight = 0f;
            fadeRate = 0f;
        }

        internal void Advance(float dt)
        {
            if (!enabled) return;
            time += dt * speed;
            if (fadeRate > 0f)
            {
                weight = Mathf.MoveTowards(weight, fadeTarget, fadeRate * dt);
                if (weight == fadeTarget)
                {
                    fadeRate = 0f;
                    if (fadeTarget <= 0f) { Stop(); return; }
                }
            }
            WrapMode mode = EffectiveWrap;
            if (mode == WrapMode.Once && (speed >= 0f ? time >= length : time <= 0f)) Stop();
        }
    }

    public class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();
        List<KeyValuePair<string, float>> queue = new List<KeyValuePair<string, float>>();
        WrapMode wrap;
        AnimationClip defaultClip;
        bool autoPlayed;
        public bool playAutomatically = true;

        public AnimationClip clip
        {
            get { return defaultClip; }
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null) AddClip(value, value.name);
            }
        }

        // Setting the component's mode sets it on every state, as Unity does.
        public WrapMode wrapMode
        {
            get { return wrap; }
            set { wrap = value; foreach (AnimationState s in states) s.wrapMode = value; }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states) if (s.name == name) return s;
                return null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states) if (s.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState s = this[newName];
            if (s != null) s.clip = clip;
            else states.Add(new AnimationState(this, clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        AnimationState Find(string name)
        {
            AnimationState s = this[name];
            if (s == null)
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
            return s;
        }

        public bool Play() { return defaultClip != null && Play(defaultClip.name); }

        // All states share one layer, so StopSameLayer and StopAll stop the same. A playing state goes on from its time.
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState target = Find(animation);
            if (target == null) return false;
            foreach (AnimationState s in states) if (s != target) s.Stop();
            target.Start(1f, 0f);
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState target = Find(animation);
            if (target == null) return;
            foreach (AnimationState s in states) if (s != target && s.enabled) s.FadeTo(0f, fadeLength);
            target.Start(1f, fadeLength);
        }

        // CompleteOthers waits until every other state has stopped (a looping one never does).
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers,
            PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState target = Find(animation);
            if (target == null) return null;
            if (queue == QueueMode.PlayNow) CrossFade(animation, fadeLength, mode);
            else this.queue.Add(new KeyValuePair<string, float>(animation, fadeLength));
            // This hands back the named state itself. Unity hands back a new queued copy of it
            // instead.
            return target;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) s.Stop();
            queue.Clear();
        }

        internal override void EngineUpdate(float dt)
        {
            if (!autoPlayed)
            {
                autoPlayed = true;
                if (playAutomatically && defaultClip != null && !isPlaying) Play();
            }
            foreach (AnimationState s in states) s.Advance(dt);
            while (queue.Count > 0)
            {
                AnimationState next = this[queue[0].Key];
                bool othersDone = true;
                foreach (AnimationState s in states) if (s != next && s.enabled) othersDone = false;
                if (!othersDone) break;
                float fade = queue[0].Value;
                queue.RemoveAt(0);
                if (next != null) CrossFade(next.name, fade);
            }
        }

        internal override void AfterClone(Component original)
        {
            var own = new List<AnimationState>();
            foreach (AnimationState s in ((Animation)original).states)
                own.Add(new AnimationState(this, s.clip, s.name)
                {
                    time = s.time, speed = s.speed, weight = s.weight, enabled = s.enabled, wrapMode = s.wrapMode
                });
            states = own;
        }
    }

    public class AudioClip : Object
    {
        // No samples here: the length is set by whoever builds the clip.
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        bool playing;
        List<float> oneShotsLeft = new List<float>();

        // One-shots count as playing too; time runs at the pitch.
        public bool isPlaying { get { return playing || oneShotsLeft.Count > 0; } }

        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            time = 0f;
            playing = true;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShotsLeft.Add(clip.length);
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
            oneShotsLeft.Clear();
        }

        void OnDisable() { Stop(); }

        internal override void EngineUpdate(float dt)
        {
            if (AudioListener.pause) return;
            float step = dt * Mathf.Abs(pitch);
            if (playing)
            {
                float length = clip != null ? clip.length : 0f;
                time += step;
                if (time >= length)
                {
                    if (loop && length > 0f) time %= length;
                    else { playing = false; time = 0f; }
                }
            }
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
            {
                oneShotsLeft[i] -= step;
                if (oneShotsLeft[i] <= 0f) oneShotsLeft.RemoveAt(i);
            }
        }

        internal override void AfterClone(Component original)
        {
            playing = false;
            time = 0f;
            oneShotsLeft = new List<float>();
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}
