/*
 * Runs one black fade at a time. Run makes a temporary object that darkens over 0.35 s, calls the
 * action once, holds black for 0.15 s, then clears over 0.45 s and destroys itself. All timing
 * uses unscaled time, so it runs while paused. A Run during an active fade is dropped.
 */
using System;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>Black out — do the useful thing — black back in.</summary>
    public class ScreenFade : MonoBehaviour
    {
        public static bool Busy => inst != null;
        private static ScreenFade inst;
        private const float Out = 0.35f, Hold = 0.15f, In = 0.45f;
        private Action mid;
        private float t;
        private bool done;

        /// <summary>Fade out, run `atBlack` while the screen is dark, fade back in.</summary>
        public static void Run(Action atBlack)
        {
            if (inst != null) return;
            var go = new GameObject("ScreenFade");
            inst = go.AddComponent<ScreenFade>();
            inst.mid = atBlack;
        }

        private void Update()
        {
            t += Time.unscaledDeltaTime;
            if (!done && t >= Out)
            {
                done = true;
                // A failing action is only logged, so the fade still finishes and inst is still
                // cleared.
                try { mid?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            }
            if (t >= Out + Hold + In)
            {
                // Cleared before Destroy so Run can start a new fade at once.
                inst = null;
                Destroy(gameObject);
            }
        }

        private void OnGUI()
        {
            float a;
            if (t < Out) a = t / Out;                       // going dark
            else if (t < Out + Hold) a = 1;                 // black — nobody should see the seam
            else a = 1 - (t - Out - Hold) / In;             // coming back
            // A negative depth draws this over GUI drawn at higher depths.
            GUI.depth = -100;
            var c = GUI.color;
            GUI.color = new Color(0, 0, 0, Mathf.Clamp01(a));
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = c;
        }
    }
}
