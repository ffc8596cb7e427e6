/*
 * Finds likely character objects in the scene by their names, chooses a target and a guessed self,
 * and freezes that self while the test menu is open. TargetManager.Rescan fills the shared
 * Candidates list, sorted, with a sampled or placeholder color for each entry. IdentifySelf and
 * CurrentTarget read from that list, and the Players tab buttons set an index into it.
 * FreezeController takes the result of IdentifySelf, makes its rigidbodies kinematic and stops its
 * animators, and retries each frame for 5 seconds after the menu opens. Release restores the saved
 * kinematic flags and sets animator speed back to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GBCouchTest
{
    // ColorUtil: try the renderer material first, fall back to stable
    // placeholders so rows still label distinctly.
    public static class ColorUtil
    {
        /// <summary>
        /// Tries mat.color, then _Color, then _BaseColor, each inside its own try, and returns true
        /// on the first that succeeds; whenever it returns false, c is white.
        /// </summary>
        public static bool TrySample(Renderer rend, out Color c)
        {
            c = Color.white;
            if (rend == null) return false;
            try
            {
                Material mat = rend.material;
                if (mat == null) return false;

                // The plain color property may not be supported by the
                // shader; try it first and fall back to named properties.
                try
                {
                    c = mat.color;
                    return true;
                }
                catch
                {
                }

                if (mat.HasProperty("_Color"))
                {
                    try { c = mat.GetColor("_Color"); return true; }
                    catch { }
                }
                if (mat.HasProperty("_BaseColor"))
                {
                    try { c = mat.GetColor("_BaseColor"); return true; }
                    catch { }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Picks by i % 4: 0 is red, 1 blue, 2 yellow, 3 green. For example, i=5 gives blue.
        /// </summary>
        public static Color Placeholder(int i)
        {
            switch (i % 4)
            {
                case 0: return Color.red;
                case 1: return Color.blue;
                case 2: return Color.yellow;
                default: return Color.green;
            }
        }
    }

    // ---------------------------------------------------------------
    // FreezeController: zero ALL Rigidbodies on the identified self + pin
    // its Animator at speed 0, every frame while the menu is open.
    // ---------------------------------------------------------------
    public static class FreezeController
    {
        /// <summary>
        /// The bodies and animators now pinned. _kinematic keeps each body's isKinematic value from
        /// before the engage so Release can put it back.
        /// </summary>
        static List<Rigidbody> _rbs = new List<Rigidbody>();
        static List<Animator> _anims = new List<Animator>();
        static readonly Dictionary<Rigidbody, bool> _kinematic =
            new Dictionary<Rigidbody, bool>();
        /// <summary>
        /// True from a successful TryEngageSample until Release. _openTime and _gaveUp limit the
        /// retries after the menu opens.
        /// </summary>
        static bool _engaged;
        static float _openTime;
        static bool _gaveUp;

        // Opening the menu arms a 5s window to find the self; on give-up
        // the freeze verify row is marked as failed.
        public static void NotifyMenuOpened()
        {
            _openTime = Time.time;
            _gaveUp = false;
        }

        /// <summary>
        /// Before engaging, it retries TryEngageSample every frame until it succeeds or 5 seconds
        /// pass; after giving up it does nothing until the next NotifyMenuOpened. Once engaged, it
        /// sets velocities and animator speed to zero again every frame.
        /// </summary>
        public static void TickWhileOpen()
        {
            if (!_engaged)
            {
                if (_gaveUp) return;
                // Example: opened at Time.time 12.0, it keeps retrying up to 17.0 and gives up on
                // the first frame past 17.0.
                if (Time.time - _openTime > 5f)
                {
                    _gaveUp = true;
                    VerifyPanel.Mark("freeze", false, "no self found in 5s (expected pre-recon)");
                    return;
                }
                TryEngageSample();
                return;
            }
            // Every frame: zero velocities of the pinned bodies.
            foreach (Rigidbody rb in _rbs)
            {
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            foreach (Animator a in _anims)
            {
                if (a != null) a.speed = 0f;
            }
        }

        // Returns false if no candidate (yet). Exposed for TestRunner.
        public static bool TryEngageSample()
        {
            // IdentifySelf may rescan, which rebuilds Candidates and can clamp TargetIndex.
            Candidate sel = TargetManager.IdentifySelf();
            if (sel == null) return false;
            // An engage already in place is released first, so the flags recorded below are the
            // bodies' own and not the ones this freeze forced.
            if (_engaged) Release();
            _rbs.Clear();
            _anims.Clear();
            _kinematic.Clear();
            try
            {
                // Covers the object itself and its children; by default Unity's
                // GetComponentsInChildren skips inactive children.
                Rigidbody[] rbs = sel.Go.GetComponentsInChildren<Rigidbody>();
                if (rbs != null)
                {
                    foreach (Rigidbody rb in rbs)
                    {
                        if (rb == null) continue;
                        _rbs.Add(rb);
                        // The body's own flag is recorded before it is forced to kinematic.
                        _kinematic[rb] = rb.isKinematic;
                        rb.isKinematic = true;
                    }
                }
                Animator[] anims = sel.Go.GetComponentsInChildren<Animator>();
                if (anims != null)
                {
                    _anims.AddRange(anims);
                }
            }
            catch
            {
                return false;
            }
            // An object with neither rigidbodies nor animators does not count as engaged.
            if (_rbs.Count == 0 && _anims.Count == 0) return false;
            _engaged = true;
            return true;
        }

        /// <summary>
        /// Flags are restored from _kinematic, which holds every body whose flag was changed.
        /// Animators go back to speed 1 whatever their earlier speed was.
        /// </summary>
        public static void Release()
        {
            foreach (Animator a in _anims)
            {
                if (a != null) a.speed = 1f;
            }
            foreach (var kv in _kinematic)
            {
                // Unity's overloaded equality makes destroyed components compare equal to null, so
                // they are skipped.
                if (kv.Key != null) kv.Key.isKinematic = kv.Value;
            }
            _rbs.Clear();
            _anims.Clear();
            _kinematic.Clear();
            _engaged = false;
        }

        /// <summary>
        /// Besides releasing, it marks the unfreeze verify row, but only when a freeze was actually
        /// engaged.
        /// </summary>
        public static void OnMenuClosed()
        {
            if (_engaged)
            {
                Release();
                VerifyPanel.Mark("unfreeze", true, "released on close");
            }
        }
    }

    // ---------------------------------------------------------------
    // TargetManager: scan, list, select. Candidates are matched on
    // object name text only.
    // ---------------------------------------------------------------
    public class Candidate
    {
        public GameObject Go;
        public string Name;
        public Color Color;
        /// <summary>
        /// False means Color holds a placeholder and not a material color.
        /// </summary>
        public bool ColorSampled;
    }

    public static class TargetManager
    {
        public static List<Candidate> Candidates = new List<Candidate>();
        /// <summary>
        /// -1 means no target; CurrentTarget returns null for any value out of range.
        /// </summary>
        public static int TargetIndex = -1;

        static Overlay.Label _countLabel;
        /// <summary>
        /// Button i belongs to Candidates[i] because BuildPlayersWidgets adds them in list order
        /// from 0; FrameWidgets relies on this to highlight the target.
        /// </summary>
        static readonly List<Overlay.WButton> _selectButtons = new List<Overlay.WButton>();

        // Scan whole scene for likely player/character objects by name:
        // actors named "Actor [...]" and generic player/beast/character names.
        public static int Rescan()
        {
            // Cleared first, so a scan that throws leaves only the objects added before the error.
            Candidates.Clear();
            try
            {
                GameObject[] all = UnityEngine.Object.FindObjectsOfType<GameObject>();
                int placeholderIndex = 0;
                foreach (GameObject go in all)
                {
                    if (go == null || !go.activeInHierarchy) continue;
                    string nm = go.name ?? "";
                    // Matching is on lowercase substrings, so any name that contains one of these
                    // words anywhere matches, such as "PlayerSpawn".
                    string low = nm.ToLowerInvariant();
                    bool match = low.Contains("actor [") ||
                                 low.Contains("player") ||
                                 low.Contains("beast") ||
                                 low.Contains("character") ||
                                 low.Contains("guy") ||
                                 low.Contains("fighter");
                    if (!match) continue;

                    Candidate c = new Candidate();
                    c.Go = go;
                    c.Name = nm;
                    // The object's own renderer, otherwise the first renderer among it and its
                    // children.
                    Renderer rend = go.GetComponent<Renderer>();
                    if (rend == null)
                    {
                        Renderer[] rends = go.GetComponentsInChildren<Renderer>();
                        if (rends != null && rends.Length > 0) rend = rends[0];
                    }
                    Color sampled;
                    if (rend != null && ColorUtil.TrySample(rend, out sampled))
                    {
                        c.Color = sampled;
                        c.ColorSampled = true;
                    }
                    if (!c.ColorSampled) c.Color = ColorUtil.Placeholder(placeholderIndex);
                    Candidates.Add(c);
                    // Counts every added candidate, sampled or not, so a placeholder follows scan
                    // position: the third added candidate with no sample gets yellow.
                    placeholderIndex++;
                }
            }
            catch (Exception e)
            {
                MelonLoader.MelonLogger.Error("[GBCouchTest] scan failed: " + e.Message);
            }
            // Sort: "Actor [" names first, then by parsed id.
            Candidates.Sort((a, b) =>
            {
                int aId = ParseId(a.Name), bId = ParseId(b.Name);
                // This check is case-sensitive, unlike the lowercase match used for the scan.
                bool aIsActor = a.Name.StartsWith("Actor [");
                bool bIsActor = b.Name.StartsWith("Actor [");
                if (aIsActor != bIsActor) return aIsActor ? -1 : 1;
                // Example: "Actor [PlayerID:0, GangID:0]" sorts before "Actor [PlayerID:1,
                // GangID:0]", and both sort before any non-Actor name. Names without an id parse
                // to 999 and end up last in their group.
                return aId.CompareTo(bId);
            });
            // Only clamps the index, which keeps pointing at a position, not at the same object
            // after the re-sort. An empty list gives -1.
            if (TargetIndex >= Candidates.Count) TargetIndex = Candidates.Count - 1;
            return Candidates.Count;
        }

        // Extract 0 from 'Actor [PlayerID:0, GangID:0]' etc.
        static int ParseId(string name)
        {
            try
            {
                // Example: for "Actor [PlayerID:0, GangID:0]" the scan skips to the first digit
                // after "PlayerID:" and reads "0". With no id label, no digits after it, or digits
                // too long for an int, the result is 999.
                int i = name.IndexOf("PlayerID:");
                if (i < 0) i = name.IndexOf("GangID:");
                if (i < 0) return 999;
                int s = i;
                while (s < name.Length && (name[s] < '0' || name[s] > '9')) s++;
                int e = s;
                while (e < name.Length && name[e] >= '0' && name[e] <= '9') e++;
                return int.Parse(name.Substring(s, e - s));
            }
            catch { return 999; }
        }

        public static Candidate CurrentTarget()
        {
            if (TargetIndex < 0 || TargetIndex >= Candidates.Count) return null;
            return Candidates[TargetIndex];
        }

        public static void CycleTarget()
        {
            // Wraps from the last candidate to 0, and steps from -1 to 0.
            if (Candidates.Count == 0) { TargetIndex = -1; return; }
            TargetIndex++;
            if (TargetIndex >= Candidates.Count) TargetIndex = 0;
        }

        // Keyboard/player 1 name cues, else the first candidate.
        // Never claims ground truth.
        public static Candidate IdentifySelf()
        {
            // Rescans when the list is empty or holds a destroyed object. The cues are substring
            // checks, and with no hit the first candidate after sorting is used.
            if (Candidates.Count == 0 || Candidates.Exists(c => c.Go == null)) Rescan();
            foreach (Candidate c in Candidates)
            {
                string low = c.Name.ToLowerInvariant();
                // Substring cues take the first hit in sorted order; "p1" also matches inside
                // longer names, such as one containing "p10".
                if (low.Contains("p1") || low.Contains("player1") ||
                    low.Contains("player 1") || low.Contains("keyboard"))
                    return c;
            }
            if (Candidates.Count > 0) return Candidates[0];
            return null;
        }

        // --- menu-side helpers called by MenuGui ---

        public static void BuildPlayersWidgets(float y)
        {
            // Cleared because Refresh has just rebuilt the overlay, so the old buttons no longer
            // exist.
            _selectButtons.Clear();
            Overlay.AddButton(20, y, 100, 26, "Rescan", delegate
            {
                Rescan();
                // Refresh redraws the tab so the rows show the new list.
                MenuGui.Refresh();
            });
            _countLabel = Overlay.AddLabel(130, y, 480, 26, "", 14, Color.white);
            y += 36;
            int shown = 0;
            // Shows at most 12 rows, each 30 lower than the one before; i and shown always advance
            // together.
            for (int i = 0; i < Candidates.Count && shown < 12; i++, shown++)
            {
                // Per-iteration copies, so each select delegate captures its own row.
                int idx = i;
                Candidate cand = Candidates[i];
                Overlay.NewChild("swatch", true, 20, y + 1, 24, 24, cand.Color);
                Overlay.AddLabel(52, y, 330, 26,
                    cand.Name + (cand.ColorSampled ? "" : " (placeholder)"), 14);
                Overlay.WButton b = Overlay.AddButton(400, y, 120, 26, "select", delegate
                {
                    // Sets the index directly; a later Tab press continues cycling from this row.
                    TargetIndex = idx;
                    VerifyPanel.Mark("color_row", true, cand.Name);
                });
                _selectButtons.Add(b);
                y += 30;
            }
        }

        public static void FrameWidgets()
        {
            if (_countLabel != null)
                _countLabel.Text = Candidates.Count + " candidates | TAB cycles target";
            // Runs every frame: the current target's button turns orange and the rest grey.
            for (int i = 0; i < _selectButtons.Count; i++)
            {
                // highlight current target button
                _selectButtons[i].Base = (TargetIndex == i)
                    ? new Color(0.8f, 0.6f, 0.2f)
                    : new Color(0.28f, 0.28f, 0.33f);
            }
        }
    }
}
