using UnityEngine;

namespace WWFlyers
{
    /// Smoke, then fire, as a plane's, tank's or gun's health falls; gone again when it is healed.
    /// Health is polled: a puppet's arrives from snapshots, with no Damaged event.
    public class DamageSmoke : MonoBehaviour
    {
        public TargetKind kind = TargetKind.Plane;
        Damageable dmg;
        GameObject smoke, fire;
        int level;          // 0 clean, 1 smoking, 2 burning
        bool dead;

        public static DamageSmoke AddTo(GameObject go, TargetKind kind)
        {
            var s = go.AddComponent<DamageSmoke>();
            s.kind = kind;
            return s;
        }

        void Update()
        {
            var fx = FxLibrary.I;
            if (fx == null || Application.isBatchMode) return;
            // The Damageable is looked up until found and then cached; with none, nothing is
            // shown.
            if (dmg == null && (dmg = GetComponent<Damageable>()) == null) return;
            // A dead tank or gun hides its renderers, ours among them: light a fresh fire.
            if (dmg.Dead && !dead) { dead = true; Clear(); }
            // Dead counts as zero health, which means burning. The maxHealth floor keeps the
            // division finite.
            float f = dmg.Dead ? 0f : dmg.Health / Mathf.Max(dmg.maxHealth, 0.01f);
            // At half health, f = 0.5 gives smoke. Below 0.3 it gives smoke and fire.
            int want = f < 0.3f ? 2 : f < 0.65f ? 1 : 0;
            // Effects are rebuilt only when the level changes.
            if (want == level) return;
            Clear();
            level = want;
            bool plane = kind == TargetKind.Plane;
            Vector3 at = Vector3.up * (plane ? 0.5f : 1.5f);
            if (want >= 1) smoke = FxLibrary.Attach(fx.smokeTrail, transform, at, plane ? 1f : 2f);
            if (want == 2) fire = FxLibrary.Attach(fx.fireLoop, transform, at, plane ? 1f : 2.5f);
        }

        void Clear()
        {
            if (smoke != null) Destroy(smoke);
            if (fire != null) Destroy(fire);
            // Resetting level makes the next Update re-attach whatever the health calls for.
            level = 0;
        }
    }
}
