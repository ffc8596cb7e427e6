/*
 * Drives a toggleable in-game test menu from the mod's per-frame update. Each frame KeyInput polls
 * a fixed set of keys and the left mouse button through the Win32 GetAsyncKeyState call, so
 * presses can be detected as edges. The mod then ticks Trolls and toggles the menu on an F2 press.
 * While the menu is open it handles Esc and Tab, redraws the overlay widgets and keeps the player
 * frozen; while it is closed it releases the freeze. MenuGui keeps the menu's settings in static
 * fields that widget getter and setter delegates read and write, and Refresh rebuilds the whole
 * widget set whenever the menu opens or the tab changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

[assembly: MelonLoader.MelonInfo(typeof(GBCouchTest.GBCouchTestMod), "GBCouchTest", "1.0.0", "GBCouchTest")]

namespace GBCouchTest
{
    public class GBCouchTestMod : MelonLoader.MelonMod
    {
        /// <summary>
        /// Set in OnInitializeMelon to the running mod instance.
        /// </summary>
        internal static GBCouchTestMod Instance;

        public override void OnInitializeMelon()
        {
            Instance = this;
            MelonLoader.MelonLogger.Msg("[GBCouchTest] ready. Press F2 to open the test menu.");
        }

        /// <summary>
        /// Order matters here: KeyInput.Update must run before any WasPressed check in the same
        /// frame, because edges compare this frame's poll with the previous one. Trolls.Tick runs
        /// every frame whether the menu is open or not.
        /// </summary>
        public override void OnUpdate()
        {
            KeyInput.Update();
            Trolls.Tick();

            // WasPressed is true only on the frame F2 goes from up to down, so holding the key
            // toggles the menu once.
            if (KeyInput.WasPressed(KeyInput.VK_F2))
            {
                MenuGui.Toggle();
            }

            if (MenuGui.Open)
            {
                MenuGui.HandleKeys();
                MenuGui.Frame();
                FreezeController.TickWhileOpen();
            }
            else
            {
                // Runs every frame the menu is closed; it does nothing unless a freeze is engaged.
                FreezeController.OnMenuClosed();
            }
        }
    }

    // Raw GetAsyncKeyState polling + cursor read for the widget system.
    // Edge detection, key-repeat off by construction (polled once per frame).
    public static class KeyInput
    {
        /// <summary>
        /// Matches the Win32 POINT layout of two 32-bit ints, which GetCursorPos fills.
        /// </summary>
        struct POINT { public int X; public int Y; }

        /// <summary>
        /// The high bit (0x8000) of the result is set while the key is down at the moment of the
        /// call; Update and Poll test only that bit.
        /// </summary>
        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int vKey);
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Windows virtual-key codes. Only the codes polled in Update get state, and WasPressed on
        /// any other code returns false.
        /// </summary>
        public const int VK_ESCAPE = 0x1B;
        public const int VK_TAB = 0x09;
        public const int VK_RETURN = 0x0D;
        public const int VK_LEFT = 0x25;
        public const int VK_UP = 0x26;
        public const int VK_RIGHT = 0x27;
        public const int VK_DOWN = 0x28;
        public const int VK_F2 = 0x71;

        /// <summary>
        /// _down holds this frame's state and _prev the previous frame's, both keyed by virtual-key
        /// code; a code gets entries only once Poll has seen it.
        /// </summary>
        static readonly Dictionary<int, bool> _down = new Dictionary<int, bool>();
        static readonly Dictionary<int, bool> _prev = new Dictionary<int, bool>();

        // Mouse follows the same edge-detected polling model as the keys.
        public static Vector2 MousePos;
        /// <summary>
        /// MouseHeld tracks the left button (virtual-key 0x01), and MouseClicked is true only on
        /// the frame it goes down.
        /// </summary>
        public static bool MouseHeld;
        public static bool MouseClicked;
        static bool _prevMouseHeld;

        public static void Update()
        {
            Poll(VK_F2);
            Poll(VK_ESCAPE);
            Poll(VK_TAB);
            Poll(VK_RETURN);
            Poll(VK_LEFT);
            Poll(VK_UP);
            Poll(VK_RIGHT);
            Poll(VK_DOWN);

            POINT p;
            // Screen coordinates in pixels; the call's return value is not checked.
            GetCursorPos(out p);
            MousePos = new Vector2(p.X, p.Y);
            bool held = (GetAsyncKeyState(0x01) & 0x8000) != 0;
            // Example: held over three frames as false, true, true gives MouseClicked false, true,
            // false.
            MouseClicked = held && !_prevMouseHeld;
            MouseHeld = held;
            _prevMouseHeld = held;
        }

        static void Poll(int vk)
        {
            bool now = (GetAsyncKeyState(vk) & 0x8000) != 0;
            // The old state is copied into _prev before _down is overwritten. On a key's first
            // poll ContainsKey is false, so _prev starts as up and a key already held at startup
            // counts as a press on the first frame.
            _prev[vk] = _down.ContainsKey(vk) && _down[vk];
            _down[vk] = now;
        }

        public static bool IsDown(int vk) { return _down.ContainsKey(vk) && _down[vk]; }
        /// <summary>
        /// IsDown is checked first, so _prev is only read for codes that Poll has already added.
        /// </summary>
        public static bool WasPressed(int vk) { return IsDown(vk) && !_prev[vk]; }
    }

    public static class MenuGui
    {
        /// <summary>
        /// Widget getter and setter delegates read and write these static fields; the
        /// dictionary-free values persist across rebuilds.
        /// </summary>
        public static bool Open;
        public static bool ToggleA;
        public static bool ToggleB;
        public static int ModeIndex;
        public static float SliderA = 1f, SliderB = 50f;   // 0..10 throw strength, 0..100 chaos
        public static readonly string[] Modes = { "Off", "Chaos", "Surgical", "Drama" };

        /// <summary>
        /// Index into Tabs. Refresh builds Controls for 0, Trolls for 1, Players for 2 and Verify
        /// for any other value.
        /// </summary>
        static int _tab;
        static readonly string[] Tabs = { "Controls", "Trolls", "Players", "Verify" };
        /// <summary>
        /// These label references are kept so Frame can rewrite their text every frame without a
        /// rebuild.
        /// </summary>
        static Overlay.Label _statusLabel;

        static Overlay.Label _trollTargetLabel;
        static Overlay.Label _trollStatusLabel;

        /// <summary>
        /// Called from F2 in OnUpdate and from Esc in HandleKeys; an exception is logged here
        /// rather than passed on into OnUpdate.
        /// </summary>
        public static void Toggle()
        {
            try
            {
                ToggleInner();
            }
            catch (Exception e)
            {
                MelonLoader.MelonLogger.Error("[GBCouchTest] Toggle failed: " + e);
            }
        }

        static void ToggleInner()
        {
            // Open flips before the build because Refresh returns early while Open is false.
            Open = !Open;
            if (Open)
            {
                Overlay.EnsureBuilt();
                if (!Overlay.BuiltOk)
                {
                    Open = false;  // F2 must never crash the game
                    MelonLoader.MelonLogger.Error("menu open aborted: UI build failed (" +
                                                  Overlay.BuildNote + ")");
                    return;
                }
                // NotifyMenuOpened restarts the 5 second window in which FreezeController looks
                // for the player.
                Refresh();
                FreezeController.NotifyMenuOpened();
                VerifyPanel.Mark("open_close", true, "opened");
            }
            else
            {
                // OnUpdate's closed branch calls OnMenuClosed again afterwards, but by then
                // nothing is engaged and it does nothing.
                FreezeController.OnMenuClosed();
                Overlay.SetVisible(false);
                VerifyPanel.Mark("open_close", true, "closed");
            }
        }

        /// <summary>
        /// Rebuild clears the overlay, then the header and one tab's widgets are added again.
        /// Content starts at y=70, just below the tab row at y=36 with height 26.
        /// </summary>
        public static void Refresh()
        {
            if (!Open) return;
            Overlay.Rebuild();
            BuildHeader();
            float y = 70;
            if (_tab == 0) BuildControls(y);
            else if (_tab == 1) BuildTrolls(y);
            else if (_tab == 2) TargetManager.BuildPlayersWidgets(y);
            else VerifyPanel.BuildWidgets(y);
            Overlay.SetVisible(true);
        }

        static void BuildHeader()
        {
            Overlay.AddLabel(12, 5, 250, 20, "GBCOUCHPLUS v1.0.0", 12);
            _statusLabel = Overlay.AddLabel(260, 6, 368, 18, Overlay.BuildNote, 11,
                                       new Color(0.7f, 0.7f, 0.6f));
            // Tab buttons are 116 wide on a 124 stride, so x is 12, 136, 260 and 384; the selected
            // tab's caption is wrapped in brackets.
            for (int i = 0; i < Tabs.Length; i++)
            {
                // A per-iteration copy, so each delegate captures its own index instead of the
                // shared loop variable.
                int idx = i;
                Overlay.AddButton(12 + i * 124, 36, 116, 26,
                             (_tab == idx ? "[ " : "") + Tabs[idx] + (_tab == idx ? " ]" : ""),
                             delegate { _tab = idx; Refresh(); });
            }
        }

        /// <summary>
        /// y moves down by each widget's height plus spacing: the toggles land at 70 and 102, the
        /// sliders at 138 and 186, the cycle at 234, and the labels at 278 and 300.
        /// </summary>
        static void BuildControls(float y)
        {
            Overlay.AddToggle(20, y, 400, 26, "Toggle A (announce on flip)",
                         delegate { return ToggleA; },
                         delegate(bool v) { ToggleA = v; VerifyPanel.Mark("toggle", true, "A=" + v); });
            y += 32;
            Overlay.AddToggle(20, y, 400, 26, "Toggle B (dummy)",
                         delegate { return ToggleB; },
                         delegate(bool v) { ToggleB = v; VerifyPanel.Mark("toggle", true, "B=" + v); });
            y += 36;
            // Range 0 to 10; the setter also reports the new value to VerifyPanel with one
            // decimal.
            Overlay.AddSlider(20, y, 560, 26, "Throw strength", 0f, 10f, 1,
                         delegate { return SliderA; },
                         delegate(float v) { SliderA = v; VerifyPanel.Mark("slider", true, "A=" + v.ToString("0.0")); });
            y += 48;
            Overlay.AddSlider(20, y, 560, 26, "Chaos", 0f, 100f, 2,
                         delegate { return SliderB; },
                         delegate(float v) { SliderB = v; VerifyPanel.Mark("slider", true, "B=" + v.ToString("0")); });
            y += 48;
            // The setter uses the index it receives directly into Modes for the verify note.
            Overlay.AddCycle(20, y, 560, 26, "Mode", Modes,
                        delegate { return ModeIndex; },
                        delegate(int v) { ModeIndex = v; VerifyPanel.Mark("dropdown", true, Modes[v]); });
            y += 44;
            Overlay.AddLabel(20, y, 600, 22, "F2 close | Esc close | Tab cycle target | controllers never touched");
            y += 22;
            Overlay.AddLabel(20, y, 600, 22, "Your character freezes while this menu is open (best effort, 5s give-up).");
        }

        /// <summary>
        /// Both labels are created empty; Frame fills the target name and Trolls.Status every
        /// frame.
        /// </summary>
        static void BuildTrolls(float y)
        {
            _trollTargetLabel = Overlay.AddLabel(20, y, 600, 22, "", 14, new Color(1.0f, 0.85f, 0.4f));
            y += 30;
            Overlay.AddToggle(20, y, 400, 26, "Freeze target",
                delegate { return Trolls.FreezeTarget; },
                delegate(bool v) { Trolls.FreezeTarget = v; VerifyPanel.Mark("toggle", true, "freezeT=" + v); });
            y += 30;
            Overlay.AddToggle(20, y, 400, 26, "Slippery (zero friction)",
                delegate { return Trolls.Slippery; },
                delegate(bool v) { Trolls.Slippery = v; });
            y += 30;
            Overlay.AddToggle(20, y, 400, 26, "Heavy (x5 mass)",
                delegate { return Trolls.Heavy; },
                delegate(bool v) { Trolls.Heavy = v; });
            y += 38;
            Overlay.AddSlider(20, y, 560, 40, "Target scale", 0.5f, 2f, 10,
                delegate { return Trolls.Scale; }, delegate(float v) { Trolls.Scale = v; });
            y += 48;
            Overlay.AddSlider(20, y, 560, 40, "Yeet power", 5f, 60f, 11,
                delegate { return Trolls.YeetPower; }, delegate(float v) { Trolls.YeetPower = v; });
            y += 46;
            // The four action buttons share one row at x 20, 150, 280 and 410.
            Overlay.AddButton(20, y, 120, 30, "YEET", delegate { Trolls.Yeet(); });
            Overlay.AddButton(150, y, 120, 30, "Drop rocks", delegate { Trolls.DropRocks(4); });
            Overlay.AddButton(280, y, 120, 30, "TRUCK", delegate { Trolls.SummonTruck(); });
            Overlay.AddButton(410, y, 150, 30, "Asgore soul", delegate { Trolls.SummonSoul(); });
            y += 40;
            _trollStatusLabel = Overlay.AddLabel(20, y, 600, 22, "", 12, new Color(0.7f, 0.9f, 0.7f));
            y += 26;
            Overlay.AddLabel(20, y, 600, 22, "KO / Revive need the recon pass (game internals) - coming later.", 11, new Color(0.6f, 0.6f, 0.6f));
        }

        /// <summary>
        /// Runs only while the menu is open, so Esc always closes it through Toggle.
        /// </summary>
        public static void HandleKeys()
        {
            if (KeyInput.WasPressed(KeyInput.VK_ESCAPE)) Toggle();
            if (KeyInput.WasPressed(KeyInput.VK_TAB))
            {
                TargetManager.CycleTarget();
                VerifyPanel.Mark("color_row", true, "cycled via Tab");
            }
        }

        /// <summary>
        /// Runs after HandleKeys in the same frame; if Esc has just closed the menu, Open is false
        /// and nothing is drawn.
        /// </summary>
        public static void Frame()
        {
            if (!Open) return;
            Overlay.Frame();
            VerifyPanel.FrameNotes();
            TargetManager.FrameWidgets();
            if (_statusLabel != null) _statusLabel.Text = Overlay.BuildNote;
            Candidate cur = TargetManager.CurrentTarget();
            if (_trollTargetLabel != null)
                _trollTargetLabel.Text = "Target: " + (cur != null ? cur.Name : "(none - Rescan in Players)");
            if (_trollStatusLabel != null)
                _trollStatusLabel.Text = Trolls.Status;
        }
    }
}
