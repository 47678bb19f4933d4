/*
 * Elapsed-time counter that advances only while CheckAndUpdate is being polled, using unscaled or
 * scaled frame time.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.System.Common
{
    [Serializable]
    public class JETimer
    {
        /// <summary>
        /// Seconds accumulated since Start or Reset.
        /// </summary>
        private float cTimer;

        private bool active = true;

        public float timeout;
        public bool ignoreTimeScale = true;

        public JETimer() { }
        public JETimer(float start) { timeout = start; }

        public bool IsActive { get { return active; } }

        public void Start()
        {
            cTimer = 0;
            active = true;
        }

        public void Reset()
        {
            cTimer = 0;
        }

        public void Disable()
        {
            active = false;
        }

        public float Factor
        {
            get
            {
                // Progress from 0 to 1; for example, timeout 2 with 0.5 seconds elapsed gives
                // 0.25.
                return Mathf.Min(Mathf.Clamp01(cTimer / timeout), 1f);
            }
        }

        // Update returns true when timer has fireing
        public bool CheckAndUpdate()
        {
            // A disabled timer neither counts nor fires.
            if (!active)
                return false;

            // The check runs before this frame's time is added, so the call that crosses the
            // timeout still returns false. For example, with timeout 1, going from 0.98 to 1.03
            // returns false, and the next call returns true. It keeps returning true until Start
            // or Reset.
            if (cTimer > timeout)
                return true;

            if (ignoreTimeScale)
            {
                cTimer += Time.unscaledDeltaTime;
            }
            else
            {
                cTimer += Time.deltaTime;
            }

            return false;
        }
    }
}
