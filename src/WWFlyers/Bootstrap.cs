/*
 * Builds the whole game world from code before the first scene loads. It makes a camera carrying
 * every camera behaviour, a sun, a terrain, and an inactive "Prefabs" root that holds all
 * placeholder art. Catalog components go onto an inactive "Catalogs" object and are filled with
 * prefabs made by Art and Part; the object is switched on afterwards, so each Awake sees its
 * fields already set. Every root survives scene loads. The spawner, match manager and UI come
 * last, once the catalogs exist.
 */
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// The start: builds in code what the main scene held (camera, sun, ground, catalogs, spawner, the
    /// match, the net session and the UI). Art is a plain primitive of the object's rough size.
    /// </summary>
    public static class Bootstrap
    {
        /// <summary>
        /// Transform of the inactive library root. Every Art call parents under it, so it must be
        /// assigned before the first Art call, and the art it holds stays hidden.
        /// </summary>
        static Transform lib;

        /// <summary>
        /// BeforeSceneLoad runs Boot once, ahead of any object in the first scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            var cam = Root("Main Camera");
            cam.tag = "MainCamera";
            // Starting view: 80 m up, 520 m behind the origin, pitched 12° down.
            cam.transform.SetPositionAndRotation(new Vector3(0f, 80f, -520f), Quaternion.Euler(12f, 0f, 0f));
            cam.AddComponent<Camera>().farClipPlane = 5000f;
            cam.AddComponent<AudioListener>();
            // The steering cameras start off; ChaseCamera returns early while any of the other
            // three is enabled.
            cam.AddComponent<SpectatorCam>().enabled = false;
            cam.AddComponent<GunnerCam>().enabled = false;
            cam.AddComponent<VictoryCam>().enabled = false;
            cam.AddComponent<ChaseCamera>().enabled = false;

            var sun = Root("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            RenderSettings.sun = sun;

            // An 8000 × 8000 m terrain with a 600 m height range; the -4000 offset centres it, so
            // x and z run from -4000 to 4000.
            var ground = Terrain.CreateTerrainGameObject(new TerrainData { size = new Vector3(8000f, 600f, 8000f) });
            ground.transform.position = new Vector3(-4000f, 0f, -4000f);
            Object.DontDestroyOnLoad(ground);
            Root("Nature"); Root("Trenches");

            var prefabs = Root("Prefabs");
            // Switched off before any art is added beneath it. A copy instantiated from a child
            // keeps the child's own active flag, so spawned copies can still be active.
            prefabs.SetActive(false);
            lib = prefabs.transform;

            Root("NetSession").AddComponent<NetSession>();

            // Catalog fields are the inspector values their Awake snapshots, so they are set while inactive.
            var cats = Root("Catalogs");
            cats.SetActive(false);
            // The catalog components live on the Catalogs object, but every prefab they point to
            // sits under the library.
            var bc = cats.AddComponent<BattleCatalog>();
            bc.alliesSoldier = Art("Allied Soldier", PrimitiveType.Capsule, 2.5f, 5.4f, 2.5f);
            bc.centralSoldier = Art("Central Soldier", PrimitiveType.Capsule, 2.5f, 5.4f, 2.5f);
            bc.alliesSoldier.AddComponent<Animator>(); bc.centralSoldier.AddComponent<Animator>();   // the soldiers' rig
            bc.alliesTank = Art("Allied Tank", PrimitiveType.Cube, 27f, 10f, 20f);
            bc.centralTank = Art("Central Tank", PrimitiveType.Cube, 27f, 10f, 20f);
            bc.artillery = Art("Artillery", PrimitiveType.Cube, 14f, 4f, 7f);
            var arm = new GameObject("Cannon Arm").transform;        // BarrelTilt pitches the barrel on this arm
            arm.SetParent(bc.artillery.transform, false);
            arm.localPosition = new Vector3(0f, 2.5f, 0f);
            // A Unity cylinder is 2 units tall, so a y scale of 6 gives a 12 m barrel. Rolling it
            // 90° about z lays it along x, and the -6 offset puts one end at the arm's pivot.
            var barrel = Part(arm, PrimitiveType.Cylinder, new Vector3(1f, 6f, 1f));
            barrel.localPosition = new Vector3(-6f, 0f, 0f); barrel.localRotation = Quaternion.Euler(0f, 0f, 90f);
            bc.alliesTransports = new[] { Art("Truck", PrimitiveType.Cube, 1.2f, 1.3f, 3f) };
            bc.centralTransports = new[] { Art("Halftrack", PrimitiveType.Cube, 1.2f, 1.2f, 3f) };
            bc.shellPrefab = Art("Shell", PrimitiveType.Sphere, 1f, 1f, 1f);
            bc.bombPrefab = Art("Bomb", PrimitiveType.Capsule, 0.5f, 1.2f, 0.5f);
            bc.rifle = Art("Rifle", PrimitiveType.Cube, 0.12f, 0.15f, 1.3f);

            var pc = cats.AddComponent<PlaneCatalog>();
            // All eight fighters share this one prefab and differ only in their numbers. Def takes
            // speed, agility, health and bombs in that order: the Camel gets 52, 1.3, 80 and 2.
            // Each list's last entry passes through Bomber.
            var fighter = Art("Fighter", PrimitiveType.Cube, 9f, 1.6f, 7f);
            pc.planes = new[] {
                Def("Sopwith Camel", Team.Allies, fighter, 52f, 1.3f, 80f, 2, "Twitchy and deadly in a turn."),
                Def("SPAD S.XIII", Team.Allies, fighter, 60f, 1f, 100f, 2, "Fast and sturdy: dive, shoot, climb away."),
                Def("Fokker Dr.I", Team.Central, fighter, 50f, 1.35f, 75f, 2, "The triplane climbs and turns like nothing else."),
                Def("Albatros D.V", Team.Central, fighter, 56f, 1f, 95f, 2, "A steady gun platform."),
                Bomber(Def("Bomber Airship", Team.Allies, Art("Airship", PrimitiveType.Sphere, 8f, 8f, 45f), 32f, 0.5f, 900f, 12, "Guard it to the city."), true) };
            // The second era's list; its bomber is built with airship false.
            pc.ww2Planes = new[] {
                Def("Spitfire Mk V", Team.Allies, fighter, 72f, 1.2f, 100f, 2, "Nimble, quick, a joy in a dogfight."),
                Def("P-38 Lightning", Team.Allies, fighter, 70f, 0.9f, 130f, 4, "Twin engines, heavy guns, a real bomb load."),
                Def("Bf 109 G", Team.Central, fighter, 72f, 1.15f, 95f, 2, "Fast climber with a punch."),
                Def("Fw 190 A", Team.Central, fighter, 70f, 1f, 120f, 4, "Rugged and heavily armed."),
                Bomber(Def("B-17 Flying Fortress", Team.Allies, Art("Heavy Bomber", PrimitiveType.Cube, 32f, 3f, 23f), 38f, 0.5f, 800f, 12, "Guard it to the city."), false) };
            var fx = cats.AddComponent<FxLibrary>();   // blank effects and silent clips
            fx.explosionBig = Art("Explosion Big"); fx.explosionNapalm = Art("Explosion Napalm"); fx.explosionNuke = Art("Explosion Nuke");
            fx.explosionSmall = Art("Explosion Small"); fx.muzzleFlash = Art("Muzzle Flash"); fx.hitSpark = Art("Hit Spark");
            fx.fireLoop = Art("Fire Loop"); fx.smokeTrail = Art("Smoke Trail");
            // Each clip is one second of silent mono at 44100 Hz.
            fx.notify = Clip("Notify"); fx.bombDrop = Clip("Bomb Drop"); fx.bombWhistle = Clip("Bomb Whistle"); fx.music = Clip("Music");
            var ec = cats.AddComponent<EscortCatalog>();   // the raid's city: 5 m ground tiles, buildings for its 28 m lots
            ec.road = Art("Road", PrimitiveType.Cube, 5f, 0.1f, 5f); ec.concrete = Art("Concrete", PrimitiveType.Cube, 5f, 0.1f, 5f);
            ec.footpath = Art("Footpath", PrimitiveType.Cube, 5f, 0.1f, 5f);
            ec.lightPost = Art("Light Post", PrimitiveType.Cylinder, 0.25f, 3f, 0.25f); ec.statue = Art("Statue", PrimitiveType.Cube, 1.5f, 3f, 1.5f);
            ec.flagPole = Art("Flag Pole", PrimitiveType.Cylinder, 0.1f, 2.5f, 0.1f); ec.flak = Art("Flak Emplacement", PrimitiveType.Cube, 2f, 1.2f, 3f);
            ec.searchlight = Art("Searchlight", PrimitiveType.Cylinder, 1f, 0.4f, 1f);
            ec.stateBuilding = Art("State Building", PrimitiveType.Cube, 11f, 12f, 11f);
            ec.townHouses = new[] { Art("Town House", PrimitiveType.Cube, 8f, 7f, 8f) };
            ec.towers = new[] { Art("Office Tower", PrimitiveType.Cube, 9.2f, 14f, 9.2f) };   // offices side by side leave alleys under 7 m
            ec.farmHouses = new[] { Art("Farm House", PrimitiveType.Cube, 6f, 4f, 6f) };
            ec.industrial = new[] { Art("Factory", PrimitiveType.Cube, 12f, 8f, 12f) };
            ec.vehicles = new[] { Art("Parked Car", PrimitiveType.Cube, 1f, 0.8f, 2f) };
            ec.clutter = new[] { Art("Crate_Pile_01", PrimitiveType.Cube, 3f, 1.2f, 1f), Art("Barrel_Pile_01", PrimitiveType.Cylinder, 3f, 0.6f, 1f) };
            ec.trees = new[] { Art("Tree", PrimitiveType.Capsule, 2f, 4f, 2f) };
            ec.rubble = new[] { Art("Rubble", PrimitiveType.Cube, 8f, 1.5f, 8f) };
            ec.bigFire = new[] { Art("Big Fire") }; ec.bigSmoke = Art("Big Smoke");
            cats.SetActive(true);

            Root("ArmySpawner").AddComponent<ArmySpawner>();
            Root("MatchManager").AddComponent<MatchManager>();
            Root("GameUI").AddComponent<GameUI>();   // after the catalogs: its Start reads BattleCatalog.I
        }

        /// <summary>
        /// Every top-level object goes through here, so none is lost when a scene loads.
        /// </summary>
        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            Object.DontDestroyOnLoad(go);
            return go;
        }

        /// A prefab under the inactive library: an empty root holding one primitive of the given size.
        static GameObject Art(string name, PrimitiveType shape, float x, float y, float z)
        {
            // The size lives only on the primitive child; the prefab root stays at unit scale.
            var root = Art(name);
            Part(root.transform, shape, new Vector3(x, y, z));
            return root;
        }

        /// A blank prefab under the library.
        static GameObject Art(string name)
        {
            // Passing false keeps the local pose at zero under the library.
            var go = new GameObject(name);
            go.transform.SetParent(lib, false);
            return go;
        }

        /// A silent clip of one second.
        static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        /// <summary>
        /// A cube primitive is 1 unit per side, so its size is in metres. Capsules and cylinders
        /// are 2 units tall, so their y gives half the height. CreatePrimitive also adds the
        /// shape's default collider and renderer.
        /// </summary>
        static Transform Part(Transform parent, PrimitiveType shape, Vector3 size)
        {
            var t = GameObject.CreatePrimitive(shape).transform;
            t.SetParent(parent, false);
            t.localScale = size;
            return t;
        }

        /// <summary>
        /// Fields not named here keep their defaults, so escortBomber, airship and disabled stay
        /// false.
        /// </summary>
        static PlaneDef Def(string name, Team team, GameObject art, float speed, float agility, float health, int bombs, string blurb)
        {
            return new PlaneDef { name = name, team = team, prefab = art, maxSpeed = speed, agility = agility,
                                  health = health, bombs = bombs, blurb = blurb };
        }

        /// The escort bomber of an era: flown by the mission, not offered in the plane list.
        static PlaneDef Bomber(PlaneDef d, bool airship)
        {
            // disabled is set alongside the flags. EscortDirector reads airship to fly three
            // airships abreast or six bombers in two vics.
            d.escortBomber = true; d.airship = airship; d.disabled = true;
            return d;
        }
    }
}
