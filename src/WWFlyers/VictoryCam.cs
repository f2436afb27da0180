/*
 * Runs the end-of-match camera tour: every frame LateUpdate turns elapsed time into a reel row,
 * and when the row changes or the framed body dies it calls PickShot. PickShot uses BodyOf to find
 * the row's pilot's live body, or MakeStandIn to build a figure for them. LateUpdate then flies
 * the camera with one of three moves: a sway behind a soldier, an orbit around any other target,
 * or a wide idle circle when nothing is framed. OnGUI reads the same cur, curD and Featured state
 * to draw the pilot's name above the target. The static Featured exposes the current pilot to
 * other code while the tour runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    // The match-over tour: the camera presents each of the top pilots (by score) in turn, a few
    // seconds apiece, orbiting the body they are in. A pilot without a live body gets a stand-in:
    // their plane's art if they last flew, else a soldier in their team's kit.
    public class VictoryCam : MonoBehaviour
    {
        /// <summary>
        /// Counted only in TourSeconds; the row clock in LateUpdate starts at enable time without
        /// it.
        /// </summary>
        public const float LeadIn = 2.5f;
        public const float ShotSeconds = 4f; // per pilot
        public const int MaxRows = 8;
        public const int OnlineRows = 3;
        public static PilotRecord Featured { get; private set; }

        static bool Online => NetSession.I != null && NetSession.I.Mode != NetMode.Offline;
        /// <summary>
        /// Row count is clamped to at least one, so zero records still gives one shot; online play
        /// caps it at three, offline at eight.
        /// </summary>
        public static int Rows(int records) => Mathf.Clamp(records, 1, Online ? OnlineRows : MaxRows);
        /// <summary>
        /// Five records offline give 2.5 + 5 * 4 = 22.5 seconds; online the same five are capped to
        /// three rows, giving 14.5.
        /// </summary>
        public static float TourSeconds(int records) => LeadIn + Rows(records) * ShotSeconds;

        Camera cam;
        float startAt, retryAt;
        Transform cur;
        Damageable curD;
        GameObject standIn;
        bool standPlane;
        float shotUntil;
        float orbit, orbitSpeed;
        int side;
        Vector3 camPos, lookPt, v1, v2;
        GUIStyle tag;
        readonly List<Damageable> pool = new List<Damageable>();
        /// <summary>
        /// Row currently shown; -1 never equals a computed row, so it forces a fresh pick.
        /// </summary>
        int featuredIx = -1;

        void OnEnable()
        {
            startAt = Time.time;
            featuredIx = -1;
            retryAt = 0f;
            cam = GetComponent<Camera>();
            // Seeding the damped position and look point from the camera's current pose makes the
            // first shot glide in from where the camera already was.
            camPos = transform.position;
            lookPt = transform.position + transform.forward * 40f;
            v1 = v2 = Vector3.zero;
            cur = null; curD = null; shotUntil = 0f;
        }

        void OnDisable()
        {
            if (cam != null) cam.fieldOfView = 60f;
            // Clearing the static here stops other readers from seeing a pilot after the tour
            // ends.
            Featured = null;
            featuredIx = -1;
            ClearStandIn();
        }

        // A bodiless shot's stand-in -- the pilot's plane art or a soldier figure, stripped of
        // colliders -- destroyed when the shot moves on or the tour ends.
        void ClearStandIn()
        {
            if (standIn != null) Destroy(standIn);
            standIn = null; standPlane = false;
        }

        GameObject MakeStandIn(PilotRecord r, int rank)
        {
            BattleCatalog catalog = BattleCatalog.I;
            if (catalog == null || r == null) return null;
            float dir = r.team == Team.Allies ? 1f : -1f;
            // Ranks spread 30 units apart around the centre of eight slots: rank 0 sits at x = (0
            // - 3.5) * 30 = -105 and rank 7 at +105. They stand 40 units from the team's trench,
            // toward +z for the Allies and -z otherwise.
            float rx = (rank - (MaxRows - 1) / 2f) * 30f, rz = catalog.TrenchZ(r.team) + dir * 40f;
            Vector3 at = new Vector3(rx, BattleCatalog.TerrainHeight(rx, rz), rz);
            Quaternion face = Quaternion.LookRotation(new Vector3(0f, 0f, dir));
            PlaneCatalog deck = PlaneCatalog.I;
            if (r.lastBody == 0 && deck != null && r.planeDef >= 0 && r.planeDef < deck.planes.Length)
            {
                GameObject art = PlaneFactory.BuildArt(deck.planes[r.planeDef], r.planeSkin);
                foreach (Collider c in art.GetComponentsInChildren<Collider>()) Destroy(c);
                art.transform.rotation = face;
                // Bounds are gathered after the rotation, so the lift below is the pivot's height
                // above the art's lowest point, which sets the underside on the terrain. Art with
                // no renderers is simply raised 2 units.
                Bounds b = default; bool first = true;
                foreach (Renderer m in art.GetComponentsInChildren<Renderer>())
                { if (first) { b = m.bounds; first = false; } else b.Encapsulate(m.bounds); }
                art.transform.position = at + Vector3.up
                    * (first ? 2f : art.transform.position.y - b.min.y);
                standPlane = true;
                return art;
            }
            // A foot class is passed on only if the pilot last fought on foot (lastBody 1); -1 is
            // passed otherwise.
            int footClass = r.lastBody == 1 ? r.footClass : -1;
            GameObject man = SoldierClasses.MakeBot(r.team, footClass, r.name + " (stand-in)",
                at, face);
            foreach (Collider c in man.GetComponentsInChildren<Collider>()) Destroy(c);
            if (catalog.rifle != null) man.AddComponent<SoldierAnim>().rifle = catalog.rifle;
            return man;
        }

        // The next pilot up the reel: the featured record's live body, else a stand-in for them,
        // else any live soldier on their team (or the winners' when nobody is featured).
        void PickShot(int row)
        {
            pool.Clear();
            ClearStandIn();
            var mm = MatchManager.I;
            Team winner = mm != null ? mm.Winner : Team.None;
            Featured = null; curD = null; cur = null;
            if (mm != null)
            {
                // Records are ranked by descending score and cut to the row count; the row is
                // wrapped by modulo, so it stays in range even if records shrank.
                var top = mm.Records.OrderByDescending(x => x.score).Take(Rows(mm.Records.Count)).ToList();
                featuredIx = row;
                if (top.Count > 0)
                {
                    Featured = top[row % top.Count];
                    curD = BodyOf(Featured);
                    if (curD != null) cur = curD.transform;
                    else
                    {
                        standIn = MakeStandIn(Featured, featuredIx);
                        if (standIn != null) cur = standIn.transform;
                    }
                }
            }
            Team want = Featured != null ? Featured.team : winner;
            if (cur == null)
            {
                // Fallback pool: live soldiers on the wanted team, or on any team when neither a
                // featured pilot nor a winner exists.
                foreach (Damageable d in Damageable.All)
                    if (d != null && !d.Dead && d.kind == TargetKind.Soldier
                        && (want == Team.None || d.team == want)) pool.Add(d);
                if (pool.Count > 0) { curD = pool[UnityEngine.Random.Range(0, pool.Count)]; cur = curD.transform; }
            }
            if (curD != null && curD.kind == TargetKind.Soldier)
            {
                // A soldier shot snaps the camera 30 units behind and 8 up, with zeroed velocity,
                // so the damped move does not sweep across the map from the previous shot.
                camPos = cur.position - cur.forward * 30f + Vector3.up * 8f;
                v1 = Vector3.zero;
            }
            // If nothing could be framed, LateUpdate tries again once this second has passed.
            retryAt = Time.time + 1f;
            orbit = UnityEngine.Random.Range(0f, 360f);
            side = UnityEngine.Random.value < 0.5f ? 1 : -1;
            orbitSpeed = UnityEngine.Random.Range(7f, 14f);
        }

        // The live body a pilot is in right now: one they own or one tagged with their record id.
        // Structures, tanks and empty planes don't count. Null if they hold none.
        static Damageable BodyOf(PilotRecord r)
        {
            if (r == null) return null;
            foreach (Damageable d in Damageable.All)
            {
                if (d == null || d.Dead || d.kind == TargetKind.Structure || d.kind == TargetKind.Tank) continue;
                if (d.GetComponent<EmptyPlane>() != null) continue;
                Owner o = d.GetComponent<Owner>();
                // The first match wins, whether through an Owner pointing at this exact record or
                // a body tagged with the record's id; only positive ids are matched by tag.
                if ((o != null && o.rec == r) || (r.id > 0 && d.recId == r.id)) return d;
            }
            return null;
        }

        void LateUpdate()
        {
            float sdt = Time.unscaledDeltaTime; // the end screen's dt, for damping
            var mm = MatchManager.I;
            int rows = Rows(mm != null ? mm.Records.Count : 1);
            // Nine seconds after enabling gives row floor(9 / 4) = 2.
            int row = Mathf.Max(0, Mathf.FloorToInt((Time.time - startAt) / ShotSeconds));
            // While the next battle is counting down, the reel holds on its last row instead of wrapping.
            row = mm != null && mm.NextBattleIn >= 0f ? Mathf.Min(row, rows - 1) : row % rows;
            // Re-pick when the reel row changes, when the framed body dies, or when nothing is
            // framed and the retry time has passed.
            if (row != featuredIx || (curD != null && curD.Dead)
                || (cur == null && Time.time > retryAt))
                PickShot(row);
            if (cur != null && curD != null && curD.kind == TargetKind.Soldier)
            {
                // Pilot on foot: sway slowly behind them, looking just ahead of where they face.
                orbit += side * orbitSpeed * 0.5f * sdt;
                Vector3 aim = cur.position + cur.forward * 6f;
                Vector3 dir = Vector3.ProjectOnPlane(-cur.forward, Vector3.up);
                // Falls back to a fixed direction when the target faces nearly straight up or down
                // and its flattened forward vector vanishes.
                if (dir.sqrMagnitude < 0.01f) dir = -Vector3.forward;
                dir.Normalize();
                Vector3 want = cur.position
                    + Quaternion.Euler(0f, Mathf.Sin(orbit * Mathf.Deg2Rad) * 35f, 0f) * dir * 24f
                    + Vector3.up * 7f;
                float floor2 = BattleCatalog.TerrainHeight(want.x, want.z) + 3f;
                if (want.y < floor2) want.y = floor2;
                // 1 - exp(-k * dt) keeps the easing independent of frame rate: at k = 5 and 60 fps
                // each frame closes about 8% of the gap.
                camPos = Vector3.Lerp(camPos, want, 1f - Mathf.Exp(-5f * sdt));
                // SmoothDamp velocities are zeroed so a later switch to the orbit branch starts
                // from rest.
                v1 = Vector3.zero;
                lookPt = Vector3.Lerp(lookPt, aim, 1f - Mathf.Exp(-10f * sdt));
                v2 = Vector3.zero;
                transform.position = camPos;
                Vector3 d2 = lookPt - camPos;
                if (d2.sqrMagnitude > 0.01f)
                    transform.rotation = Quaternion.LookRotation(d2, Vector3.up);
                if (cam != null) cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 55f, 1f - Mathf.Exp(-4f * sdt));
                return;
            }
            if (cur != null)
            {
                float dist = standPlane ? 26f
                    : curD != null && curD.kind == TargetKind.Gun ? 24f : 15f;
                orbit += side * orbitSpeed * sdt;
                Vector3 aim = cur.position + Vector3.up * 2.4f;
                Vector3 want = aim + Quaternion.Euler(0f, orbit, 0f) * Vector3.forward * dist
                    + Vector3.up * (dist > 15f ? 4f : 0.4f);
                // Keep the camera above the terrain under its orbit.
                float floor = BattleCatalog.TerrainHeight(want.x, want.z) + 1.6f;
                if (want.y < floor) want.y = floor;
                camPos = Vector3.SmoothDamp(camPos, want, ref v1, 1.4f);
                lookPt = Vector3.SmoothDamp(lookPt, aim, ref v2, 0.7f);
                transform.position = camPos;
                Vector3 d = lookPt - camPos;
                if (d.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(d, Vector3.up);
                if (cam != null) cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 50f, 1f - Mathf.Exp(-4f * sdt));
                return;
            }
            // With nothing to frame, the camera slowly circles the map origin 140 units out and 55
            // up.
            orbit += 4f * sdt;
            Vector3 idle = new Vector3(0f, BattleCatalog.TerrainHeight(0f, 0f) + 6f, 0f);
            Vector3 pos = idle + Quaternion.Euler(0f, orbit, 0f) * Vector3.forward * 140f + Vector3.up * 55f;
            float floor0 = BattleCatalog.TerrainHeight(pos.x, pos.z) + 1.6f;
            if (pos.y < floor0) pos.y = floor0;
            camPos = Vector3.SmoothDamp(camPos, pos, ref v1, 1.4f);
            lookPt = Vector3.SmoothDamp(lookPt, idle, ref v2, 0.7f);
            transform.position = camPos;
            Vector3 d0 = lookPt - camPos;
            if (d0.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(d0, Vector3.up);
            if (cam != null) cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 50f, 1f - Mathf.Exp(-4f * sdt));
        }

        void OnGUI()
        {
            if (cur == null || Featured == null || cam == null) return;
            float head = standPlane ? 7f
                : curD != null && curD.kind == TargetKind.Soldier ? 4f
                : curD != null && curD.kind == TargetKind.Gun ? 8f : 6f;
            Vector3 sp = cam.WorldToScreenPoint(cur.position + Vector3.up * head);
            // A point behind the camera projects with z at or below zero and would draw in
            // mirrored screen space.
            if (sp.z <= 0f) return;
            if (tag == null) tag = new GUIStyle(GUI.skin.label)
            { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold,
                wordWrap = false, clipping = TextClipping.Overflow };
            // At 1080 pixels high the font is 32 pixels.
            tag.fontSize = Mathf.RoundToInt(Screen.height * 0.030f);
            Color c = WWTheme.TeamColor(Featured.team);
            // GUI space puts y at the top, so the screen y is flipped; the 600-wide box is centred
            // on the point and sits one and a half font heights above it.
            Rect r = new Rect(sp.x - 300f, Screen.height - sp.y - tag.fontSize * 1.5f, 600f, tag.fontSize * 1.6f);
            Color was = tag.normal.textColor;
            tag.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
            // A dark copy offset by 2 pixels gives the name a shadow before the team-coloured
            // text, tinted 35% toward white, is drawn on top.
            GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), Featured.name, tag);
            tag.normal.textColor = Color.Lerp(c, Color.white, 0.35f);
            GUI.Label(r, Featured.name, tag);
            // The shared style's colour is put back so the next frame starts from the original
            // value.
            tag.normal.textColor = was;
        }
    }
}
