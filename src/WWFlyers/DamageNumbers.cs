/*
 * Shows pooled floating "-N" labels above damaged targets that are in front of the main camera.
 * Boot creates one persistent instance after the first scene load. OnEnable hooks OnDamage to
 * Damageable.AnyDamage, and Start builds the canvas and 48 hidden labels. OnDamage either adds to
 * a live pop for the same target or claims a free one. LateUpdate then moves, scales and fades
 * each live pop from its world anchor, and retires it after 1.1 s.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WWFlyers
{
    // Floating damage numbers above hits - bullets included (Damageable.AnyDamage) -
    // on targets other than soldiers and structures. Same-target hits inside 0.35 s
    // combine into one climbing pop - a belt of .50 hits reads as a number, not a blur.
    // It adds itself at load, everywhere, no scene touch.
    public class DamageNumbers : MonoBehaviour
    {
        static DamageNumbers inst;
        static readonly Color Blue = new Color(0.30f, 0.62f, 1f, 1f);

        public static bool Show
        {
            // Read from PlayerPrefs on every call; an unset pref counts as on.
            get { return PlayerPrefs.GetInt("ww_hit_numbers", 1) == 1; }
            set { PlayerPrefs.SetInt("ww_hit_numbers", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Batch-mode runs get no instance, and inst stops a second one from being made.
            if (inst != null || Application.isBatchMode) return;
            var go = new GameObject("DamageNumbers");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<DamageNumbers>();
        }

        class Pop
        {
            public TextMeshProUGUI label;
            public Damageable target;
            public Vector3 anchor;
            public Vector2 drift;
            public float born, total;
            public bool live;
        }
        readonly List<Pop> pool = new List<Pop>();
        Canvas canvas;

        void OnEnable() { Damageable.AnyDamage += OnDamage; }
        void OnDisable() { Damageable.AnyDamage -= OnDamage; }

        void Start()
        {
            canvas = WWTheme.MakeCanvas("DamageNumbersCanvas", 40);
            // the canvas lives under this persistent object
            canvas.transform.SetParent(transform, false);
            // The pool size caps simultaneous pops at 48; a hit with no free slot and no pop to
            // merge into is dropped.
            for (int i = 0; i < 48; i++)
            {
                var l = WWTheme.Label(canvas.transform, "", 50f, Blue, TextAlignmentOptions.Center, FontStyles.Bold);
                l.raycastTarget = false; l.enableWordWrapping = false;
                l.gameObject.SetActive(false);
                var rt = l.rectTransform;
                rt.anchorMin = rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(220, 60);
                var o = l.gameObject.AddComponent<Outline>();
                o.effectColor = new Color(0f, 0f, 0.10f, 0.9f); o.effectDistance = new Vector2(2.5f, -2.5f);
                pool.Add(new Pop { label = l });
            }
        }

        void OnDamage(Damageable d, float amount)
        {
            // Hits under 0.5 or at 900 and above are dropped, as is every hit that arrives before
            // Start has filled the pool.
            if (!Show || Hidden || d == null || amount < 0.5f || amount >= 900f || pool.Count == 0) return;
            if (d.kind == TargetKind.Soldier || d.kind == TargetKind.Structure) return;
            var cam = Camera.main;
            if (cam == null) return;
            var rel = d.transform.position - cam.transform.position;
            // Targets beyond 800 units, or behind the camera plane (a negative dot with its
            // forward), show nothing.
            if (rel.sqrMagnitude > 800f * 800f || Vector3.Dot(cam.transform.forward, rel) < 0f) return;
            // combine repeated hits on the same target into one climbing number
            Pop open = null;
            foreach (var p in pool)
                if (p.live && p.target == d && Time.unscaledTime - p.born < 0.35f)
                {
                    // Example: a pop born at 1.00 s gets another hit at 1.30 s. The total grows
                    // and born moves to max(1.00, 1.15) = 1.15, so the pop's age drops back to
                    // 0.15 and it can keep merging. A hit at 1.10 s leaves born at 1.00.
                    p.total += amount;
                    p.born = Mathf.Max(p.born, Time.unscaledTime - 0.15f); // a hit pops it bigger, but stacking slows the rise
                    p.label.text = "-" + Mathf.Max(1, Mathf.RoundToInt(p.total));
                    return;
                }
                else if (!p.live && open == null) open = p;
            // This line is reached only when no live pop for this target is under 0.35 s old.
            if (open == null) return;
            float head = d.kind == TargetKind.Tank ? 6f : 7f;
            open.target = d;
            open.total = amount;
            open.live = true;
            open.born = Time.unscaledTime;
            // The anchor is fixed in world space when the pop is claimed, so the pop stays where
            // the hit was even if the target moves on.
            open.anchor = d.transform.position + new Vector3(Random.Range(-4f, 4f), head + Random.Range(0f, 5f), Random.Range(-4f, 4f));
            open.drift = new Vector2(Random.Range(-30f, 30f), Random.Range(70f, 110f));
            open.label.text = "-" + Mathf.Max(1, Mathf.RoundToInt(amount));
            open.label.gameObject.SetActive(true);
        }

        // hidden over covering screens and whenever the match isn't being played
        static bool Hidden
        {
            get
            {
                return GameUI.ScreenCovered || MatchManager.I == null || MatchManager.I.State != MatchState.Playing;
            }
        }

        void LateUpdate()
        {
            // Toggles only when the state differs, hiding all pops together while Hidden is true.
            if (canvas != null && canvas.enabled == Hidden) canvas.enabled = !Hidden;
            var cam = Camera.main;
            float s = canvas != null ? canvas.scaleFactor : 1f;
            foreach (var p in pool)
            {
                if (!p.live) continue;
                float age = Time.unscaledTime - p.born;
                // Without a main camera every live pop is retired rather than left on screen.
                if (age > 1.1f || cam == null) { p.live = false; p.label.gameObject.SetActive(false); continue; }
                Vector3 sp = cam.WorldToScreenPoint(p.anchor);
                // A pop behind the camera is hidden but stays live, and reappears if the view
                // turns back within its lifetime.
                if (sp.z <= 0f) { p.label.gameObject.SetActive(false); continue; }
                p.label.gameObject.SetActive(true);
                float t = Mathf.Clamp01(age / 1.1f);
                // Scale grows from 0.6 to 1.25 over the first 0.12 s, then settles to 1 by 0.32 s.
                float pop = age < 0.12f ? Mathf.Lerp(0.6f, 1.25f, age / 0.12f) : Mathf.Lerp(1.25f, 1f, Mathf.Clamp01((age - 0.12f) / 0.2f));
                // The drift is in screen units scaled by canvas.scaleFactor and is covered fully
                // at t = 1; a drift of (0, 90) rises 90 × s pixels over 1.1 s.
                p.label.rectTransform.position = new Vector3(sp.x + p.drift.x * t * s, sp.y + p.drift.y * t * s, 0f);
                p.label.rectTransform.localScale = Vector3.one * pop;
                // Fully opaque until t = 0.6 (0.66 s), then fading linearly to clear at 1.1 s.
                var c = Blue; c.a = t < 0.6f ? 1f : Mathf.Lerp(1f, 0f, (t - 0.6f) / 0.4f);
                p.label.color = c;
            }
        }
    }
}
