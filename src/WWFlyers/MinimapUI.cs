/*
 * Draws a square corner radar for the match HUD. Build creates the panel, trench lines, their
 * tags, the player marker and the legend once. While a match is playing or has ended, LateUpdate
 * then recomputes the map extents each frame, places the trench lines, roads and escort city, and
 * lays out a blip for every live Damageable that is not a structure. World positions go through
 * ToMap, which scales x and z onto the panel and mirrors both axes when the viewing team is
 * Central. Blips and road segments are reused from lists whose use counters reset each frame, and
 * any entries left over are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WWFlyers
{
    // Corner radar: each frame it walks every live Damageable and drops a dot.
    public class MinimapUI : MonoBehaviour
    {
        /// <summary>
        /// Side of the square panel in UI units. ToMap turns the clamped range -1..1 into ±Size/2,
        /// so a point at the extent edge lands 170 units from the centre, on the border.
        /// </summary>
        const float Size = 340f;

        /// <summary>
        /// Builds the whole hierarchy under parent and returns the component. LateUpdate uses
        /// panel, legend, the lines, the tags and playerDot without null checks, so they must be
        /// assigned here first.
        /// </summary>
        public static MinimapUI Build(Transform parent)
        {
            var root = WWTheme.Fill(parent, "Minimap");
            var map = root.gameObject.AddComponent<MinimapUI>();

            map.panel = WWTheme.Box(root.transform, "Panel",
                new Vector2(1f, 0f), new Vector2(-30f, 56f), new Vector2(Size, Size));
            WWTheme.Backing(map.panel, new Color(0.07f, 0.10f, 0.13f, 0.86f));

            // Brass rule around the map.
            var pframe = map.panel.gameObject.AddComponent<Outline>();
            pframe.effectColor = WWTheme.Brass;
            pframe.effectDistance = new Vector2(3f, -3f);
            // Clips children to the panel rect, so rotated blips and overlong road segments near
            // the edge do not spill outside.
            map.panel.gameObject.AddComponent<RectMask2D>();

            var bc = BattleCatalog.I;
            // Slightly beyond the playable field so the trench lines sit inside the map.
            map.extX = bc.fieldHalfWidth + 110f;
            // Starting extents only: LateUpdate recomputes extX and extZ every frame, with this
            // formula or the fixed escort values.
            map.extZ = bc.fieldHalfLength + 150f;

            map.lineSouth = TrenchLine(map.panel, "TrenchS");
            map.lineNorth = TrenchLine(map.panel, "TrenchN");

            map.lblSouth = Tag(map.panel, "YOUR LINES", WWTheme.Friend);
            map.lblNorth = Tag(map.panel, "ENEMY LINES", WWTheme.Foe);

            // Not pooled, so the per-frame pool reset never recolours or hides it. LateUpdate
            // handles its visibility separately.
            map.playerDot = map.MakeDot("You", new Color(1f, 0.95f, 0.4f), 13f, pooled: false)
                              .rectTransform;
            // A forward nose on the player dot tells which way we are facing.
            var nose = WWTheme.Img(map.playerDot, "Nose", Color.white).rectTransform;
            // Anchored at the dot's top centre and pushed 5 units up, so it marks the dot's local
            // up. LateUpdate rotates the dot by the heading, so the nose follows it.
            nose.anchorMin = nose.anchorMax = new Vector2(0.5f, 1f);
            nose.sizeDelta = new Vector2(5, 11);
            nose.anchoredPosition = new Vector2(0, 5);

            var legend = WWTheme.Box(root.transform, "Legend",
                new Vector2(1f, 0f), new Vector2(-30f, 28f), new Vector2(Size, 26f));
            // The hex colours for the player and bomber glyphs match the colours passed to MakeDot
            // and Take. If either set changes, the other must change with it.
            map.legend = WWTheme.Label(legend,
                "<color=#FFF266>▲</color> you  <color=#FFB826>■</color> bombers  <color=#5CA8FF>■</color> friends  " +
                "<color=#FF4D42>■</color> enemies  <color=#E6D07A>♦</color> vehicles", 15f,
                WWTheme.ParchmentDark, TextAlignmentOptions.Center);
            return map;
        }

        static RectTransform TrenchLine(RectTransform panel, string name)
        {
            var line = WWTheme.Img(panel, name, new Color(0.62f, 0.48f, 0.3f, 0.9f)).rectTransform;
            line.anchorMin = line.anchorMax = new Vector2(0.5f, 0.5f);
            // Fixed width in panel units, not derived from extX, so it stays the same when the
            // extents change.
            line.sizeDelta = new Vector2(292.4f, 3f);
            return line;
        }

        /// <summary>
        /// Returns the label, but the label sits inside a centre-anchored 200x22 box. LateUpdate
        /// moves and toggles that parent box, not the label itself.
        /// </summary>
        static TextMeshProUGUI Tag(RectTransform panel, string text, Color c)
        {
            var box = WWTheme.Box(panel, "Tag", new Vector2(0.5f, 0.5f), Vector2.zero,
                new Vector2(200f, 22f));
            return WWTheme.Label(box, text, 17f, c, TextAlignmentOptions.Center, FontStyles.Bold);
        }

        RectTransform panel;
        RectTransform playerDot;
        TextMeshProUGUI lblSouth, lblNorth, legend;
        RectTransform lineSouth, lineNorth;
        readonly List<Image> pool = new List<Image>();
        float extX, extZ;

        /// <summary>
        /// Pooled dots are appended to pool so that Take can index them by the running used
        /// counter.
        /// </summary>
        Image MakeDot(string name, Color c, float size, bool pooled)
        {
            var img = WWTheme.Img(panel, name, c);
            var rt = img.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            if (pooled) pool.Add(img);
            return img;
        }

        /// <summary>
        /// Example: with extX 610, world x 305 gives 305/610*0.5 = 0.25, which is 85 units right of
        /// centre. Anything past the extent clamps to ±170. World y is ignored, and flip negates
        /// both axes, which turns the map by 180 degrees.
        /// </summary>
        Vector2 ToMap(Vector3 w, bool flip)
        {
            float nx = Mathf.Clamp(w.x / extX, -1f, 1f) * 0.5f;
            float nz = Mathf.Clamp(w.z / extZ, -1f, 1f) * 0.5f;
            if (flip) { nx = -nx; nz = -nz; }
            return new Vector2(nx * Size, nz * Size);
        }

        int used;
        RectTransform cityRect;
        readonly List<Image> roadSegs = new List<Image>();
        int roadsUsed;

        /// <summary>
        /// Samples each road every 28 world units along z. Each pair of neighbouring samples
        /// becomes one thin Image, centred at their midpoint and rotated along the step between
        /// them. Segments come from roadSegs, counted by roadsUsed.
        /// </summary>
        void DrawRoads(bool flip, bool esc)
        {
            roadsUsed = 0;
            if (esc)
            {
                foreach (var r in roadSegs) r.gameObject.SetActive(false);
                return;   // escort maps show no roads
            }
            // Sampling stops 55 units short of the field's half length at both ends.
            float maxZ = BattleCatalog.I.fieldHalfLength - 55f;
            for (int road = 0; road < BattleRoad.Count; road++)
            {
                Vector2 prev = Vector2.zero; bool have = false;
                // The 0.1 tolerance keeps the last sample near maxZ even after float drift from
                // repeatedly adding 28.
                for (float z = -maxZ; z <= maxZ + 0.1f; z += 28f)
                {
                    var p = ToMap(new Vector3(BattleRoad.X(road, z), 0f, z), flip);
                    if (have)
                    {
                        Vector2 d = p - prev;
                        // The extra 1.2 units make neighbouring segments overlap, so angled joints
                        // show no gap.
                        float len = d.magnitude + 1.2f;
                        Image seg;
                        if (roadsUsed < roadSegs.Count) seg = roadSegs[roadsUsed];
                        else
                        {
                            seg = WWTheme.Img(panel, "Road", new Color(0.6f, 0.52f, 0.36f, 0.75f));
                            seg.raycastTarget = false;
                            seg.rectTransform.anchorMin = seg.rectTransform.anchorMax =
                                new Vector2(0.5f, 0.5f);
                            // Placed first among the panel's children, so roads draw beneath lines
                            // and blips.
                            seg.transform.SetAsFirstSibling();
                            roadSegs.Add(seg);
                        }
                        roadsUsed++;
                        seg.gameObject.SetActive(true);
                        var srt = seg.rectTransform;
                        srt.sizeDelta = new Vector2(len, 3f);
                        srt.anchoredPosition = (p + prev) * 0.5f;
                        // The segment is turned to the step direction. For example, d = (0, 10)
                        // gives 90 degrees, a vertical bar.
                        srt.localRotation = Quaternion.Euler(0, 0,
                            Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
                    }
                    prev = p; have = true;
                }
            }
            // Hides segments from earlier frames that this frame did not need.
            for (int i = roadsUsed; i < roadSegs.Count; i++) roadSegs[i].gameObject.SetActive(false);
        }

        // Reuse a pooled dot, growing the pool only when a wave is larger than ever before.
        Image Take(Color c, float size, float rot, Vector2 pos)
        {
            // MakeDot appends exactly one image, so pool[used] always exists after this line. Its
            // creation colour and size are overwritten below anyway.
            if (used >= pool.Count) MakeDot("Blip", c, size, pooled: true);
            var img = pool[used++];
            img.gameObject.SetActive(true);
            img.color = c;
            var rt = img.rectTransform;
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = pos;
            rt.localRotation = Quaternion.Euler(0, 0, rot);
            return img;
        }

        /// <summary>
        /// The steps run in this order: toggle visibility, reset the blip counter, work out the
        /// view and extents, place the decor and roads, lay out the blips, hide unused blips, then
        /// place the player dot.
        /// </summary>
        void LateUpdate()
        {
            var mm = MatchManager.I;
            // Outside Playing and Ended, the panel and legend are hidden and nothing else is
            // updated.
            bool live = mm != null && (mm.State == MatchState.Playing || mm.State == MatchState.Ended);
            panel.gameObject.SetActive(live);
            legend.transform.parent.gameObject.SetActive(live);
            if (!live) return;

            used = 0;
            Team view = mm.ViewTeam;
            bool flip = view == Team.Central;
            // The player is their plane if they have one, otherwise the local gun's object. With
            // neither, mp stays at the origin and no YOU dot is drawn.
            var me = mm.PlayerPlane != null ? mm.PlayerPlane
                   : (PlayerGun.Local != null ? PlayerGun.Local.gameObject : null);
            Vector3 mp = me != null ? me.transform.position : Vector3.zero;
            var bc = BattleCatalog.I;
            // Escort uses fixed extents of 1250 and 1790 in place of ones derived from the field,
            // and it hides the trench lines and their tags.
            bool esc = MatchRules.Mode == GameMode.Escort && EscortDirector.Info.active;
            extX = esc ? 1250f : bc.fieldHalfWidth + 110f;
            extZ = esc ? 1790f : bc.fieldHalfLength + 150f;
            lineSouth.gameObject.SetActive(!esc);
            lineNorth.gameObject.SetActive(!esc);
            lblSouth.transform.parent.gameObject.SetActive(!esc);
            lblNorth.transform.parent.gameObject.SetActive(!esc);

            // Escort maps show the target city as a translucent block.
            if (cityRect == null)
            {
                // Created lazily once and moved to the back so blips draw over it. After that it
                // is only toggled.
                cityRect = WWTheme.Img(panel, "City", new Color(0.62f, 0.5f, 0.38f, 0.55f)).rectTransform;
                cityRect.anchorMin = cityRect.anchorMax = new Vector2(0.5f, 0.5f);
                cityRect.transform.SetAsFirstSibling();
            }
            cityRect.gameObject.SetActive(esc);
            if (esc)
            {
                // Always placed unflipped at world z 1065, whatever the viewing team.
                cityRect.anchoredPosition = ToMap(new Vector3(0, 0, 1065f), false);
                // Treats 1184 and 456 as half-extents at ToMap's scale of Size/(2*ext). With the
                // escort extents this gives about 322 by 87 units.
                cityRect.sizeDelta = new Vector2(1184f * 2f / (2f * extX) * Size,
                                                 456f * 2f / (2f * extZ) * Size);
            }

            // Spectators (Team.None) see the map from the Allied side.
            var mine = view == Team.None ? Team.Allies : view;
            var theirs = TeamInfo.Opposite(mine);
            if (!esc)
            {
                // The tags sit 14 units below the own line and 14 above the opposing one.
                lineSouth.anchoredPosition = ToMap(new Vector3(0, 0, bc.TrenchZ(mine)), flip);
                lineNorth.anchoredPosition = ToMap(new Vector3(0, 0, bc.TrenchZ(theirs)), flip);
                ((RectTransform)lblSouth.transform.parent).anchoredPosition =
                    lineSouth.anchoredPosition + new Vector2(0, -14f);
                ((RectTransform)lblNorth.transform.parent).anchoredPosition =
                    lineNorth.anchoredPosition + new Vector2(0, 14f);
            }
            lblSouth.text = view == Team.None ? "ALLIED LINES" : "YOUR LINES";
            lblNorth.text = view == Team.None ? "CENTRAL LINES" : "ENEMY LINES";
            lblSouth.color = WWTheme.Rel(mine, view);
            lblNorth.color = WWTheme.Rel(theirs, view);

            DrawRoads(flip, esc);

            // Each blip branch calls Take once, so used ends up equal to the number of drawn
            // blips.
            foreach (var d in Damageable.All)
            {
                // Dead, destroyed and structure entries get no blip.
                if (d == null || d.Dead || d.kind == TargetKind.Structure) continue;
                if (me != null && d.gameObject == me) continue;   // drawn as the YOU dot
                var c = WWTheme.Rel(d.team, view);
                var p = ToMap(d.transform.position, flip);

                if (d.kind == TargetKind.Plane)
                {
                    // 180 degrees is added when flipped, because the map is turned half a
                    // revolution. The UI rotation is negated because UI z-rotation runs opposite
                    // to yaw seen from above.
                    float pr = d.transform.eulerAngles.y + (flip ? 180f : 0f);
                    bool foe = view != Team.None && d.team != view;
                    // A squared distance under 160000 means an enemy plane within 400 world units
                    // of the player. This is only checked when the viewer has a team.
                    bool close = foe && me != null && (d.transform.position - mp).sqrMagnitude < 160f * 1000f;
                    // Pulses between 0 and 1 about twice a second (period π/7 ≈ 0.45 s).
                    float blink = Mathf.Abs(Mathf.Sin(Time.time * 7f));
                    // Bombers always get the fixed amber marker, whatever their team or distance.
                    if (EscortDirector.IsBomberPlane(d))
                    {
                        // Bombers get an amber marker so a bomb runner stands out among fighters.
                        Take(new Color(1f, 0.72f, 0.15f), 17f, -pr + 45f, p);
                        continue;
                    }
                    // A close foe flashes toward white by up to 55% and grows from 12 up to 16.8
                    // units. Other planes keep the team colour at 12 (foe) or 10.
                    Take(close ? Color.Lerp(c, Color.white, 0.55f * blink) : c,
                         (foe ? 12f : 10f) * (close ? 1f + 0.4f * blink : 1f), -pr + 45f, p);
                }
                else if (d.kind == TargetKind.Soldier)
                {
                    // Soldiers are small 3.2-unit dots, slightly darkened.
                    Take(c * 0.9f, 3.2f, 0f, p);
                }
                else if (d.kind == TargetKind.Tank)
                {
                    // Tanks carrying TransportMark become small diamonds tinted toward pale gold.
                    // Other tanks are plain 8-unit squares.
                    if (d.GetComponent<TransportMark>() != null)
                        Take(Color.Lerp(c, new Color(0.95f, 0.85f, 0.45f), 0.45f), 6f, 45f, p);
                    else Take(c, 8f, 0f, p);
                }
                else
                {
                    // Any other kind becomes a 7-unit diamond lightened toward white.
                    Take(Color.Lerp(c, Color.white, 0.4f), 7f, 45f, p);
                }
            }

            // Hides pooled blips that were not claimed this frame.
            for (int i = used; i < pool.Count; i++) pool[i].gameObject.SetActive(false);

            if (me != null)
            {
                playerDot.gameObject.SetActive(true);
                playerDot.anchoredPosition = ToMap(mp, flip);
                float rot = me.transform.eulerAngles.y + (flip ? 180f : 0f);
                playerDot.localRotation = Quaternion.Euler(0, 0, -rot);
                // Moved last so the YOU marker draws above every blip.
                playerDot.SetAsLastSibling();
            }
            else playerDot.gameObject.SetActive(false);
        }
    }
}
