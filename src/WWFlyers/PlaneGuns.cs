using UnityEngine;

namespace WWFlyers
{
    /// <summary>Pilot's twin guns: fire at <see cref="fireRate"/> while
    /// <see cref="firing"/> is held, alternating between the muzzles.</summary>
    public class PlaneGuns : MonoBehaviour
    {
        public float fireRate = 11f;
        public float spreadDeg = 0.7f;
        public float damage = 8f;
        public Vector3[] muzzles = { new Vector3(-0.5f, 0.3f, 2.2f), new Vector3(0.5f, 0.3f, 2.2f) };

        /// <summary>Set true by player input or AI while the trigger is held.</summary>
        public bool firing;

        public Damageable assistTarget;
        public float assist;

        Owner owner;
        PlaneController plane;
        Damageable dmg;
        float next;
        int alt;

        void Awake()
        {
            owner = GetComponent<Owner>();
            plane = GetComponent<PlaneController>();
            dmg = GetComponent<Damageable>();
        }

        void Update()
        {
            // next is only advanced when a shot fires, so pressing the trigger again after a pause
            // fires at once.
            if (!firing || Time.time < next || MatchManager.RoundOver) return;
            if (dmg != null && dmg.Dead) return;
            // At the default 11 shots per second the next shot is due about 0.091 s later. A
            // fireRate of zero makes this infinite, so no further shots fire.
            next = Time.time + 1f / fireRate;
            // Steps through the muzzles in turn. An empty muzzles array throws here.
            var muz = muzzles[alt % muzzles.Length];
            alt++;
            var from = transform.TransformPoint(muz);
            // Adds random pitch and yaw of up to ±spreadDeg, with no roll.
            var rot = transform.rotation * Quaternion.Euler(
                Random.Range(-spreadDeg, spreadDeg), Random.Range(-spreadDeg, spreadDeg), 0);

            // The plane's velocity is passed to the tracer so shots are not outrun by the firing
            // plane.
            if (Net.NetSession.IsClientMode)
                // Clients run no authoritative bullet physics: spawn the same visuals
                // for our own shots.
                Tracer.FireVisual(from, rot * Vector3.forward, 420f, 0.18f,
                    plane != null ? plane.Velocity : Vector3.zero, 1.4f);
            else Tracer.Fire(from, rot, owner, 420f, damage,
                plane != null ? plane.Velocity : Vector3.zero);
            if (FxLibrary.I != null) FxLibrary.Spawn(FxLibrary.I.muzzleFlash, from, 0.6f, 1f);
        }
    }
}
