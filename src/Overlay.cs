/*
 * Builds a screen-space overlay canvas with a centered 640x480 panel and drives a small set of
 * widgets that are polled rather than event-driven. EnsureBuilt must succeed before any Add*
 * helper runs, because the helpers parent their objects under Panel. Each widget keeps panel-local
 * coordinates and Get/Set delegates, and Frame must be called every frame to recompute the panel's
 * screen offset, refresh visuals from the delegates and hit-test KeyInput mouse state against each
 * widget's Bounds. Rebuild tears the panel's children down and empties the widget list so a layout
 * can be built again.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using Il2CppTMPro;

namespace GBCouchTest
{
    public static class Overlay
    {
        /// <summary>
        /// Used both as the panel's sizeDelta and in Frame's centering formula, so the two stay in
        /// agreement.
        /// </summary>
        public const float PanelWidth = 640, PanelHeight = 480;
        public static Canvas Canvas;
        public static RectTransform Panel;
        /// <summary>
        /// Screen offset of the panel's corner, recomputed in Frame and added by ScreenRect; both
        /// are zero until Frame first runs.
        /// </summary>
        public static float PanelX, PanelY;

        /// <summary>
        /// Returns the object's RectTransform, adding one if absent; gives null for a null object
        /// or when adding throws, logging the failure instead of propagating it.
        /// </summary>
        private static RectTransform GetRT(GameObject go)
        {
            if (go == null) return null;
            var rt = go.GetComponent<RectTransform>();
            if (rt != null) return rt;
            try { return go.AddComponent<RectTransform>(); }
            catch (Exception ex)
            {
                MelonLogger.Error($"GetRT failed on '{go.name}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds at most once: it returns early while both Canvas and Panel exist, and on any
        /// exception it nulls both so BuiltOk reads false and a later call retries.
        /// </summary>
        public static void EnsureBuilt()
        {
            if (Canvas != null && Panel != null) return;
            try
            {
                MelonLogger.Msg("UI step: canvas go");
                var cgo = new GameObject("GBCouch_Canvas");
                // Keeps the canvas alive across scene loads, so one build serves the session.
                UnityEngine.Object.DontDestroyOnLoad(cgo);
                Canvas = cgo.AddComponent<Canvas>();
                Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order draws this canvas above overlay canvases with lower orders.
                Canvas.sortingOrder = 999;
                var crt = GetRT(cgo);
                if (crt == null) throw new Exception("canvas RectTransform cast failed");
                // Sized to the current screen here; Frame reapplies it each frame to follow
                // resolution changes.
                crt.sizeDelta = new Vector2(Screen.width, Screen.height);

                MelonLogger.Msg("UI step: panel go");
                var pgo = new GameObject("GBCouch_Panel");
                pgo.transform.SetParent(crt, false);
                Panel = GetRT(pgo);
                if (Panel == null) throw new Exception("panel RectTransform cast failed");
                // Center anchor and pivot with zero offset put the panel's middle at the screen's
                // middle, the same spot PanelX/PanelY compute.
                Panel.anchorMin = new Vector2(0.5f, 0.5f);
                Panel.anchorMax = new Vector2(0.5f, 0.5f);
                Panel.pivot = new Vector2(0.5f, 0.5f);
                Panel.sizeDelta = new Vector2(PanelWidth, PanelHeight);
                Panel.anchoredPosition = Vector2.zero;
                var bg = pgo.AddComponent<Image>();
                bg.color = new Color(0, 0, 0, 0.88f);
                // Raycasts are off because clicks are found by widget bounds tests on KeyInput,
                // not by UI events.
                bg.raycastTarget = false;
                MelonLogger.Msg("UI step: font");
                // Font is resolved after the panel exists; the chosen mode is recorded in
                // BuildNote.
                ResolveFont();
                BuildNote = "canvas ok, text=" + _textMode.ToString();
                MelonLogger.Msg("UI built: " + BuildNote);
            }
            catch (Exception ex)
            {
                // Reset so a half-built canvas is not treated as usable.
                BuildNote = "BUILD FAILED: " + ex.Message;
                MelonLogger.Error("UI build failed: " + ex);
                Canvas = null;
                Panel = null;
            }
        }

        /// <summary>
        /// Decides which text component CreateLabel adds; None means labels get no text component
        /// at all.
        /// </summary>
        private enum TextMode { None, TMP, Legacy }
        private static TextMode _textMode = TextMode.None;
        private static TMP_FontAsset _tmpFont;
        private static Font _legacyFont;
        /// <summary>
        /// Set on the first attempt, so a retried EnsureBuilt does not rescan for fonts.
        /// </summary>
        private static bool _fontTried = false;

        // Borrow the game's own TMP font. Then load the stock one from Resources.
        private static void ResolveFont()
        {
            if (_fontTried) return;
            _fontTried = true;
            try
            {
                // Takes the font of the first scene TextMeshProUGUI that has one; failures in the
                // scan are swallowed and fall through to Resources.
                var tmps = GameObject.FindObjectsOfType<TextMeshProUGUI>();
                foreach (var t in tmps)
                    if (t.font != null) { _tmpFont = t.font; break; }
            }
            catch { }
            if (_tmpFont == null)
            {
                // Two Resources paths are tried in turn, each guarded so a throw just leaves the
                // font null.
                try { _tmpFont = Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF"); } catch { }
                if (_tmpFont == null) try { _tmpFont = Resources.Load<TMP_FontAsset>("LiberationSans SDF"); } catch { }
            }
            // TMP wins whenever any TMP font was found; the OS font is only tried otherwise.
            if (_tmpFont != null) { _textMode = TextMode.TMP; return; }
            // fallback to legacy
            try { _legacyFont = Font.CreateDynamicFontFromOSFont(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStringArray(new[] { "Arial", "Segoe UI", "Calibri", "Tahoma" }), 16); }
            catch { }
            // If neither path produced a font, _textMode stays None.
            if (_legacyFont != null) _textMode = TextMode.Legacy;
        }

        /// <summary>
        /// Human-readable build status, "BUILD FAILED: ..." after an exception.
        /// </summary>
        public static string BuildNote = "";

        /// <summary>
        /// Hides only the panel; Frame does not check whether the panel is active.
        /// </summary>
        public static void SetVisible(bool visible)
        {
            if (Panel != null) Panel.gameObject.SetActive(visible);
        }

        public static bool BuiltOk => Canvas != null && Panel != null;

        /// <summary>
        /// Every widget Frame polls; Rebuild empties it.
        /// </summary>
        public static readonly List<Widget> Widgets = new List<Widget>();

        // destroy all children of the panel, clear the list.
        public static void Rebuild()
        {
            // Children are walked from the end so indices stay valid as each is handled.
            if (Panel == null) return;
            for (int i = Panel.childCount - 1; i >= 0; i--)
            {
                var c = Panel.GetChild(i);
                if (c == null) continue;
                // Destroy takes effect at the end of the frame, so deactivating first hides the
                // child immediately.
                c.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(c.gameObject);
            }
            // Cleared so no widget keeps driving destroyed images or labels.
            Widgets.Clear();
        }

        public static void Frame()
        {
            if (Canvas == null || Panel == null) return;
            // On 1920x1080 this gives PanelX = (1920-640)/2 = 640 and PanelY = (1080-480)/2 = 300.
            PanelX = (Screen.width - PanelWidth) / 2f;
            PanelY = (Screen.height - PanelHeight) / 2f;
            var crt = Canvas.GetComponent<RectTransform>();
            crt.sizeDelta = new Vector2(Screen.width, Screen.height);
            // Iterates a snapshot because a click callback may call Rebuild or an Add* helper, and
            // changing the list mid-foreach would throw.
            foreach (var w in Widgets.ToArray())
                w.Frame();
        }

        // position a child inside the panel, top-left anchored
        public static RectTransform Place(GameObject go, float x, float y, float w, float h)
        {
            if (go == null) { MelonLogger.Error("Place: null GameObject"); return null; }
            var rt = GetRT(go);
            if (rt == null) { MelonLogger.Error($"Place: no RectTransform on {go.name}"); return null; }
            if (Panel == null) { MelonLogger.Error("Place: Panel is null"); return null; }
            rt.SetParent(Panel, false);
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            // y is negated so larger y moves the child down from the panel's top edge.
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>
        /// Converts panel-local coordinates to screen ones; with PanelX 640, PanelY 300, (20, 40)
        /// becomes (660, 340).
        /// </summary>
        public static Rect ScreenRect(float x, float y, float w, float h)
            => new Rect(PanelX + x, PanelY + y, w, h);

        /// <summary>
        /// Creates and places a panel child, optionally with a non-raycast Image tinted c.
        /// </summary>
        public static GameObject NewChild(string name, bool image, float x, float y, float w, float h, Color c)
        {
            var go = new GameObject(name);
            Place(go, x, y, w, h);
            if (image) { var img = go.AddComponent<Image>(); img.color = c; img.raycastTarget = false; }
            return go;
        }

        /// <summary>
        /// Wraps whichever text component was created; with both null, setting Text or color does
        /// nothing. Text is write-only and turns null into an empty string.
        /// </summary>
        public class Label
        {
            public TextMeshProUGUI Tmp;
            public Text Legacy;
            public string Text { set { if (Tmp != null) Tmp.text = value ?? ""; else if (Legacy != null) Legacy.text = value ?? ""; } }
            public void SetColor(Color c) { if (Tmp != null) Tmp.color = c; else if (Legacy != null) Legacy.color = c; }
        }

        /// <summary>
        /// Positions by hand rather than through Place, so the label can sit inside any parent such
        /// as a button, top-left anchored within it.
        /// </summary>
        public static Label CreateLabel(GameObject parent, float x, float y, float w, float h, string text, int size, Color c, bool center)
        {
            var go = new GameObject("lbl");
            var rt = GetRT(go);
            rt.SetParent(GetRT(parent), false);
            rt.anchorMin = new Vector2(0, 1); rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1); rt.anchoredPosition = new Vector2(x, -y); rt.sizeDelta = new Vector2(w, h);
            var l = new Label();
            if (_textMode == TextMode.TMP)
            {
                var t = go.AddComponent<TextMeshProUGUI>();
                t.text = text; t.fontSize = size; t.color = c; t.font = _tmpFont;
                t.alignment = center ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
                // No wrapping and overflow allowed, so long text spills past the label's box
                // instead of being cut.
                t.enableWordWrapping = false;
                t.overflowMode = TextOverflowModes.Overflow;
                t.raycastTarget = false;
                l.Tmp = t;
            }
            else if (_textMode == TextMode.Legacy)
            {
                var t = go.AddComponent<Text>();
                t.text = text; t.fontSize = size; t.color = c; t.font = _legacyFont;
                t.alignment = center ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
                t.horizontalOverflow = HorizontalWrapMode.Overflow;
                t.verticalOverflow = VerticalWrapMode.Overflow;
                t.raycastTarget = false;
                l.Legacy = t;
            }
            return l;
        }

        /// <summary>
        /// Left/Top/Width/Height are panel-local; Bounds turns them into the screen rect used for
        /// hit tests.
        /// </summary>
        public abstract class Widget
        {
            public float Left, Top, Width, Height;
            public abstract void Frame();
            public Rect Bounds => ScreenRect(Left, Top, Width, Height);
        }

        /// <summary>
        /// Lightens while hovered and calls OnClick on a click inside its bounds.
        /// </summary>
        public class WButton : Widget
        {
            public Image Img;
            public Label Caption;
            public string Text;
            public Color Base = new Color(0.28f, 0.28f, 0.33f);
            public Action OnClick;
            public override void Frame()
            {
                if (Img != null) Img.color = Bounds.Contains(KeyInput.MousePos) ? new Color(0.45f, 0.45f, 0.55f) : Base;
                // Clearing MouseClicked consumes the click, so widgets later in the list with
                // overlapping bounds see no click that frame.
                if (KeyInput.MouseClicked && Bounds.Contains(KeyInput.MousePos)) { KeyInput.MouseClicked = false; OnClick?.Invoke(); }
            }
        }

        /// <summary>
        /// Reads state from Get every frame, so the caption and box color follow changes made
        /// elsewhere.
        /// </summary>
        public class WToggle : Widget
        {
            public Image Box;
            public Label Caption;
            public string Text;
            public Func<bool> Get;
            public Action<bool> Set;
            public override void Frame()
            {
                bool v = Get != null && Get();
                if (Box != null) Box.color = v ? new Color(0.3f, 0.8f, 0.3f) : new Color(0.55f, 0.2f, 0.2f);
                if (Caption != null) Caption.Text = Text + (v ? "  [ON]" : "  [OFF]");
                // Passes the inverse of the value read this frame and consumes the click.
                if (KeyInput.MouseClicked && Bounds.Contains(KeyInput.MousePos)) { KeyInput.MouseClicked = false; Set?.Invoke(!v); }
            }
        }

        /// <summary>
        /// Drag state lives in the static _active shared by all sliders and holds the Id of the one
        /// being dragged, so Ids must differ between sliders.
        /// </summary>
        public class WSlider : Widget
        {
            public Image Fill, Handle;
            public Label Caption, Val;
            public RectTransform RtFill, RtHandle;
            public float TrackW;
            public string Text;
            public float Min, Max;
            public int Id;
            private static int _active = -1;
            public Func<float> Get;
            public Action<float> Set;
            public override void Frame()
            {
                float v = Get != null ? Get() : Min;
                if (Caption != null) Caption.Text = Text;
                if (Val != null) Val.Text = v.ToString("0.0");
                // With Min 0, Max 10, v 2.5 and TrackW 380, frac is 0.25, so the fill is 95 wide
                // and the handle sits at 95.
                float frac = Mathf.Clamp01((v - Min) / (Max - Min));
                if (RtFill != null) RtFill.sizeDelta = new Vector2(TrackW * frac, 8f);
                if (RtHandle != null) RtHandle.anchoredPosition = new Vector2(TrackW * frac, 0f);
                // The click is not consumed, so other widgets may still react to it.
                if (KeyInput.MouseClicked && Bounds.Contains(KeyInput.MousePos)) _active = Id;
                // Dragging continues only while the button is held; releasing ends it on the next
                // Frame.
                if (!KeyInput.MouseHeld) _active = -1;
                if (_active == Id && Set != null)
                {
                    // Mouse x is mapped across the track, inset 10 on each side; with Bounds.x
                    // 660, Width 400 and mouse x 765, f = (765-670)/380 = 0.25.
                    float f = Mathf.Clamp01((KeyInput.MousePos.x - (Bounds.x + 10f)) / (Width - 20f));
                    Set(Min + f * (Max - Min));
                }
            }
        }

        /// <summary>
        /// Handles no clicks itself; the arrow buttons built in AddCycle call Step.
        /// </summary>
        public class WCycle : Widget
        {
            public Label Caption, Val;
            public string Text;
            public string[] Options;
            public Func<int> Get;
            public Action<int> Set;
            public override void Frame()
            {
                if (Caption != null) Caption.Text = Text;
                int i = Get != null ? Get() : 0;
                if (Val != null) Val.Text = "[" + Options[i] + "]";
            }
            public void Step(int d)
            {
                int i = Get != null ? Get() : 0;
                // Wraps both ways: with 3 options, index 0 and d = -1 gives (0-1+3)%3 = 2.
                if (Set != null) Set((i + d + Options.Length) % Options.Length);
            }
        }

        /// <summary>
        /// Like WToggle but shows a [PASS] marker in front of the text.
        /// </summary>
        public class WCheck : Widget
        {
            public Image Box;
            public Label Caption;
            public string Text;
            public Func<bool> Get;
            public Action<bool> Set;
            public override void Frame()
            {
                bool v = Get != null && Get();
                if (Box != null) Box.color = v ? new Color(0.3f, 0.8f, 0.3f) : new Color(0.25f, 0.25f, 0.28f);
                if (Caption != null) Caption.Text = (v ? "[PASS] " : "[    ] ") + Text;
                if (KeyInput.MouseClicked && Bounds.Contains(KeyInput.MousePos)) { KeyInput.MouseClicked = false; Set?.Invoke(!v); }
            }
        }

        /// <summary>
        /// The caption is a child of the button, filling it and centered.
        /// </summary>
        public static WButton AddButton(float x, float y, float w, float h, string text, Action onClick)
        {
            var go = NewChild("btn", true, x, y, w, h, new Color(0.28f, 0.28f, 0.33f));
            var wb = new WButton { Left = x, Top = y, Width = w, Height = h, Img = go.GetComponent<Image>(), Text = text, OnClick = onClick };
            wb.Caption = CreateLabel(go, 0, 0, w, h, text, 14, Color.white, true);
            Widgets.Add(wb);
            return wb;
        }

        /// <summary>
        /// Label and box go on the panel; the box starts 300 to the right, and the hit area is
        /// fixed at 370 wide so it covers both.
        /// </summary>
        public static WToggle AddToggle(float x, float y, float w, float h, string text, Func<bool> get, Action<bool> set)
        {
            NewChild("tlbl", false, x, y, 0, 0, Color.white);
            var box = NewChild("tbox", true, x + 300f, y + 3f, 60f, h - 6f, Color.white);
            var lab = CreateLabel(Panel.gameObject, x, y, 290, h, text, 14, Color.white, false);
            var wt = new WToggle { Left = x, Top = y, Width = 370, Height = h, Box = box.GetComponent<Image>(), Caption = lab, Text = text, Get = get, Set = set };
            Widgets.Add(wt);
            return wt;
        }

        /// <summary>
        /// Reparents a child under another object with a chosen anchor and pivot.
        /// </summary>
        private static RectTransform AnchorChild(GameObject go, GameObject parent, float ax, float ay, float px, float py, Vector2 pos, Vector2 size)
        {
            var rt = GetRT(go);
            rt.SetParent(GetRT(parent), false);
            rt.anchorMin = new Vector2(ax, ay); rt.anchorMax = new Vector2(ax, ay);
            rt.pivot = new Vector2(px, py); rt.anchoredPosition = pos; rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// Track is inset 10 on each side; the hit area is 40 high, covering the caption row and
        /// the track at y+25.
        /// </summary>
        public static WSlider AddSlider(float x, float y, float w, float h, string text, float min, float max, int id, Func<float> get, Action<float> set)
        {
            float trackW = w - 20;
            var lab = CreateLabel(Panel.gameObject, x, y, 300, 22, text, 14, Color.white, false);
            var val = CreateLabel(Panel.gameObject, x + w - 90f, y, 90, 22, "", 14, Color.white, false);
            var track = NewChild("strack", true, x + 10f, y + 25f, trackW, 8f, new Color(0.2f, 0.2f, 0.22f));
            // NewChild first places these on the panel; AnchorChild then moves them under the
            // track.
            var fill = NewChild("sfill", true, 0, 0, 0, 8f, new Color(0.4f, 0.6f, 0.9f));
            var handle = NewChild("shandle", true, 0, 0, 12f, 20f, new Color(0.9f, 0.9f, 0.95f));
            // The fill is pinned to the track's left middle with a left pivot so it grows
            // rightward; the handle's centered pivot puts its middle at TrackW*frac.
            var rtFill = AnchorChild(fill, track, 0f, .5f, 0f, .5f, Vector2.zero, new Vector2(0f, 8f));
            var rtHandle = AnchorChild(handle, track, 0f, .5f, .5f, .5f, Vector2.zero, new Vector2(12f, 20f));
            var ws = new WSlider
            {
                Left = x, Top = y, Width = w, Height = 40, Fill = fill.GetComponent<Image>(), Handle = handle.GetComponent<Image>(), RtFill = rtFill, RtHandle = rtHandle, TrackW = trackW,
                Caption = lab, Val = val, Text = text, Min = min, Max = max, Id = id, Get = get, Set = set
            };
            Widgets.Add(ws);
            return ws;
        }

        /// <summary>
        /// The arrow buttons enter Widgets before the cycle itself; their lambdas capture wc, which
        /// is set before any click can occur.
        /// </summary>
        public static WCycle AddCycle(float x, float y, float w, float h, string text, string[] options, Func<int> get, Action<int> set)
        {
            var lab = CreateLabel(Panel.gameObject, x, y, 150, h, text, 14, Color.white, false);
            var val = CreateLabel(Panel.gameObject, x + 170f, y, 220, h, "", 14, Color.white, true);
            var wc = new WCycle { Left = x, Top = y, Width = w, Height = h, Caption = lab, Val = val, Text = text, Options = options, Get = get, Set = set };
            AddButton(x + 400f, y, 34, h, "<", () => wc.Step(-1));
            AddButton(x + 440f, y, 34, h, ">", () => wc.Step(1));
            Widgets.Add(wc);
            return wc;
        }

        /// <summary>
        /// The box sits at the left and the label 28 to its right; the hit area spans the whole
        /// row.
        /// </summary>
        public static WCheck AddCheck(float x, float y, float w, float h, string text, Func<bool> get, Action<bool> set)
        {
            var box = NewChild("cbox", true, x, y + 2f, 20f, 20f, Color.white);
            var lab = CreateLabel(Panel.gameObject, x + 28f, y, w - 28f, h, text, 14, Color.white, false);
            var wc = new WCheck { Left = x, Top = y, Width = w, Height = h, Box = box.GetComponent<Image>(), Caption = lab, Text = text, Get = get, Set = set };
            Widgets.Add(wc);
            return wc;
        }

        // label helper for the panel
        public static Label AddLabel(float x, float y, float w, float h, string text, int size, Color c, bool center = false)
            => CreateLabel(Panel.gameObject, x, y, w, h, text, size, c, center);
        /// <summary>
        /// Shortcut for a white label at the given size.
        /// </summary>
        public static Label AddLabel(float x, float y, float w, float h, string text, int size = 14)
            => AddLabel(x, y, w, h, text, size, Color.white);
    }
}
