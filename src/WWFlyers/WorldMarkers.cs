using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// Floating markers for planes AND targets, with the same enemy/friendly colours as the hex on
    /// the plane HUD. Also handles clicking a marker to spectate that player.
    public class WorldMarkers : MonoBehaviour
    {
        // Player-name labels on by default.
        public static bool ShowNames
        {
            // Any stored value other than 1 reads as off; a key that was never set reads as on.
            get => PlayerPrefs.GetInt("ww_show_names", 1) == 1;
            set { PlayerPrefs.SetInt("ww_show_names", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        public static WorldMarkers Build(Transform parent)
        {
            var rt = WWTheme.Fill(parent, "WorldMarkers");
            return rt.gameObject.AddComponent<WorldMarkers>();
        }

        class Tag
        {
            public RectTransform rt;
            public Image dot;
            public TextMeshProUGUI label;
            public Damageable target;
        }

        readonly List<Tag> tags = new();
        int used;

        /// <summary>
        /// Tags are pooled and never destroyed. `used` counts the tags handed out this frame, and a
        /// new tag is built only when every pooled one is taken.
        /// </summary>
        Tag Take()
        {
            if (used >= tags.Count)
            {
                var g = WWTheme.Rect(transform, "Tag", new Vector2(0, 0), new Vector2(0, 0), Vector2.zero, Vector2.zero);
                g.sizeDelta = new Vector2(220, 60);
                g.pivot = new Vector2(0.5f, 0.5f);
                var dot = WWTheme.Img(g, "Dot", Color.white);
                dot.rectTransform.anchorMin = dot.rectTransform.anchorMax = new Vector2(0.5f, 1);
                dot.rectTransform.pivot = new Vector2(0.5f, 1);
                dot.rectTransform.sizeDelta = new Vector2(18, 18);
                dot.rectTransform.anchoredPosition = Vector2.zero;
                // Turning the square 45 degrees draws it as a diamond.
                dot.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
                var lrt = WWTheme.Rect(g, "Lbl", new Vector2(0, 0), new Vector2(1, 0), Vector2.zero, new Vector2(0, 30));
                lrt.pivot = new Vector2(0.5f, 0);
                var label = lrt.gameObject.AddComponent<TextMeshProUGUI>();
                label.fontSize = 22;
                label.alignment = TextAlignmentOptions.Center;
                label.fontStyle = FontStyles.Bold;
                label.raycastTarget = false;
                label.enableWordWrapping = false;
                tags.Add(new Tag { rt = g, dot = dot, label = label });
            }
            var t = tags[used++];
            t.rt.gameObject.SetActive(true);
            return t;
        }

        void LateUpdate()
        {
            // The pool restarts every frame. When no match is playing or there is no camera,
            // `used` stays 0 and the loop at the end hides every tag.
            used = 0;
            var mm = MatchManager.I;
            var cam = Camera.main;
            if (mm != null && cam != null && mm.State == MatchState.Playing)
            {
                var me     = mm.ViewTeam;
                // A view team of None means spectating. In that case `foe` is never true below.
                bool spect = me == Team.None;
                var myPlane = mm.PlayerPlane;
                var foot   = mm.OnFoot ? mm.Local.foot : null;
                // Spectator: EVERY plane is a marker, coloured by side, so the whole picture reads at
                // a glance. A named player keeps their label when close to hand.
                foreach (var d in Damageable.All)
                {
                    if (d == null || d.Dead) continue;
                    if (myPlane != null && d.gameObject == myPlane) continue;   // never on your own plane
                    if (foot != null && d.gameObject == foot) continue;
                    // Soldiers and guns are marked only while on foot, and only for the enemy
                    // side. Neutral and immune targets are left out.
                    if (foot != null && (d.kind == TargetKind.Soldier || d.kind == TargetKind.Gun))
                    {
                        // Enemy infantry get a red marker so you can see who you're about to shoot (and
                        // who's about to shoot you) without squinting at the sky.
                        if (d.team == me || d.team == Team.None || d.Immune) continue;
                        var sp0 = cam.WorldToScreenPoint(d.transform.position
                            + Vector3.up * (d.kind == TargetKind.Soldier ? 5.6f : 7f));
                        // A z at or below zero is behind the camera. z is the depth along the
                        // view, so beyond 420 the infantry marker is dropped.
                        if (sp0.z <= 0 || sp0.z > 420f) continue;
                        var mark = Take();
                        mark.target = d;
                        var rc = WWTheme.Rel(d.team, me);
                        mark.dot.color = rc; mark.label.color = rc;
                        mark.rt.position = new Vector3(sp0.x, sp0.y + 4, 0);
                        mark.label.text = d.kind == TargetKind.Gun && sp0.z < 250f ? "GUN" : "";
                        mark.dot.rectTransform.sizeDelta =
                            new Vector2(10f, 10f)
                            * (sp0.z < 120f ? 1.2f : 1f);
                        continue;
                    }
                    if (d.kind != TargetKind.Plane && d.kind != TargetKind.Tank) continue;
                    // Crew plane wrecks belong to the bomber cinematic, not the map.
                    if (EscortDirector.IsBomberPlane(d)) continue;
                    // While spectating nothing counts as a foe, so tanks are never marked and
                    // every plane is kept.
                    bool foe = !spect && d.team != me;
                    // Aim point: engine nozzles on a plane, turret height above a tank's hull pivot.
                    var p = d.transform.position + Vector3.up * (d.kind == TargetKind.Plane ? 7f : 9f);
                    var sp = cam.WorldToScreenPoint(p);
                    if (sp.z <= 0) continue;
                    float z = sp.z;
                    if (d.kind == TargetKind.Tank)
                    {
                        // Only enemy armour is marked, and only within 650 m.
                        if (!foe || z > 650f) continue;
                    }
                    else
                    {
                        // Friendly planes are dropped beyond 700. Enemy planes are marked at any
                        // distance.
                        if (!spect && !foe && z > 700f) continue;
                    }

                    var tag = Take();
                    tag.target = d;
                    var c = WWTheme.Rel(d.team, me);
                    tag.dot.color = c;
                    tag.label.color = c;
                    tag.rt.position = new Vector3(sp.x, sp.y + 4, 0);
                    // Vehicles get a type string instead of a name.
                    string nm = d.kind == TargetKind.Tank
                        ? (d.GetComponent<TransportMark>() != null ? "VEHICLE" : "TANK")
                        : (spect && d.displayName.Length > 0 ? d.displayName : "");
                    // Past 400 the label is blanked, but the dot still shows.
                    bool tiny = z > 400f;
                    // A tank at z 312.4 with names on gives "TANK  312m". The same tank with names
                    // off gives "312m".
                    tag.label.text = tiny ? "" : (ShowNames && nm.Length > 0 ? nm + "  " : "") + Mathf.RoundToInt(z) + "m";
                    // Foe dots are 18 × 1.15 = 20.7 px and all others 18 × 0.9 = 16.2 px.
                    float big = foe ? 1.15f : 0.9f;
                    tag.dot.rectTransform.sizeDelta =
                        new Vector2(18f, 18f) * big;
                }
            }
            // These tags were not claimed this frame, so they are hidden and stay in the pool for
            // reuse.
            for (int i = used; i < tags.Count; i++)
                tags[i].rt.gameObject.SetActive(false);
        }

        /// <summary>
        /// This works on the tags placed by the last LateUpdate, whose positions are already in
        /// screen pixels.
        /// </summary>
        void HandleClick(Camera cam)
        {
            var mouse = Mouse.current;
            if (mouse == null) return;
            var spectator = cam.GetComponent<SpectatorCam>();
            if (spectator == null || !spectator.enabled) return;        // only meaningful while spectating
            // Modal screens (crew menu etc.) own the mouse: the marker layer is a full-screen Overlay
            // raycaster that ignores child blockers, so an open menu used to let a world click slip
            // through and switch the player's view out from under them.
            if (GameUI.UiBlocking) return;
            if (!mouse.leftButton.wasPressedThisFrame || GameUI.PointerOverUI) return;
            var pos = mouse.position.ReadValue();

            // Only planes are followable — never a tank, soldier or gun (those keep their markers).
            Tag best = null; float bestD = 70f * 70f;
            for (int i = 0; i < used; i++)
            {
                var t = tags[i];
                if (t.target == null || t.target.kind != TargetKind.Plane) continue;
                float d = ((Vector2)t.rt.position - pos).sqrMagnitude;
                if (d < bestD) { bestD = d; best = t; }
            }

            // When no plane marker lies within 70 px, the click does nothing.
            if (best != null) spectator.Follow(best.target);
        }
    }
}
