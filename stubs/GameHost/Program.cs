// GameHost: the console stand-in for the game and the loader. It loads GBCouchTest.dll from its own
// folder the way the loader does (through the MelonInfo attribute), then reads commands from
// standard input, one a line, and runs frames: each frame advances Time.time by 1/60 s and calls
// the mod's OnUpdate once. Input goes through the user32 stand-in, which the mod polls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

static class GameHost
{
    [DllImport("user32.dll")]
    static extern void SetKey(int vk, int down);
    [DllImport("user32.dll")]
    static extern void SetCursorPos(int x, int y);

    const int LeftButton = 0x01;
    static readonly Dictionary<string, int> Keys = new Dictionary<string, int>
    {
        { "F2", 0x71 }, { "ESCAPE", 0x1B }, { "TAB", 0x09 }, { "RETURN", 0x0D },
        { "LEFT", 0x25 }, { "UP", 0x26 }, { "RIGHT", 0x27 }, { "DOWN", 0x28 }
    };

    static MelonMod _mod;

    static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Screen.width = 1920;
        Screen.height = 1080;
        Resources.Register("Fonts & Materials/LiberationSans SDF", new TMP_FontAsset { name = "LiberationSans SDF" });

        Assembly asm = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "GBCouchTest.dll"));
        MelonInfoAttribute info = asm.GetCustomAttribute<MelonInfoAttribute>();
        _mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        _mod.OnInitializeMelon();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length > 0 && !line.StartsWith("#")) Run(line);
        }
    }

    static void Run(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (a[0])
        {
            case "spawn": Spawn(a); break;
            case "key":
                if (a.Length < 2 || !Keys.TryGetValue(a[1].ToUpperInvariant(), out int vk)) goto default;
                Step(vk, true);
                Step(vk, false);
                break;
            case "click":
                MouseDown(a, 1);
                Step(LeftButton, false);
                break;
            case "drag":
                MouseDown(a, 1);
                MouseDown(a, 3);
                Step(LeftButton, false);
                break;
            case "wait":
                for (int i = (int)Math.Round(float.Parse(a[1]) * 60f); i > 0; i--) Frame();
                break;
            case "screen":
                foreach (Canvas c in UnityEngine.Object.FindObjectsOfType<Canvas>())
                    PrintUi(c.GetComponent<RectTransform>(), 0f, 0f, Screen.width, Screen.height);
                break;
            case "scene": PrintScene(); break;
            default: Console.WriteLine("error: unknown command: " + line); break;
        }
    }

    static void Frame()
    {
        Time.time += 1f / 60f;
        _mod.OnUpdate();
    }

    static void Step(int vk, bool down)
    {
        SetKey(vk, down ? 1 : 0);
        Frame();
    }

    static void MouseDown(string[] a, int i)
    {
        SetCursorPos(int.Parse(a[i]), int.Parse(a[i + 1]));
        Step(LeftButton, true);
    }

    /// <summary>
    /// spawn NAME [R G B]: the last three words are the colour when all three are numbers.
    /// </summary>
    static void Spawn(string[] a)
    {
        int n = a.Length;
        float r = 0, g = 0, b = 0;
        bool coloured = n > 4 && float.TryParse(a[n - 3], out r) && float.TryParse(a[n - 2], out g) && float.TryParse(a[n - 1], out b);
        var go = new GameObject(string.Join(" ", a, 1, coloured ? n - 4 : n - 1));
        go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>();
        go.AddComponent<Collider>().material = new PhysicMaterial();
        if (coloured) go.AddComponent<Renderer>().material = new Material { color = new Color(r, g, b) };
    }

    /// <summary>
    /// Prints the visible children of rt, whose rectangle is (px, py, pw, ph) with y up from the
    /// bottom of the screen, as the anchors measure it. The mod's anchors are points (min = max).
    /// </summary>
    static void PrintUi(RectTransform rt, float px, float py, float pw, float ph)
    {
        for (int i = 0; i < rt.childCount; i++)
        {
            var c = (RectTransform)rt.GetChild(i);
            if (!c.gameObject.activeSelf) continue;
            float w = c.sizeDelta.x, h = c.sizeDelta.y;
            float x = px + c.anchorMin.x * pw + c.anchoredPosition.x - c.pivot.x * w;
            float y = py + c.anchorMin.y * ph + c.anchoredPosition.y - c.pivot.y * h;
            var tmp = c.GetComponent<TextMeshProUGUI>();
            var text = c.GetComponent<Text>();
            var image = c.GetComponent<Image>();
            string what = tmp != null ? "text \"" + tmp.text + "\" " + tmp.color
                : text != null ? "text \"" + text.text + "\" " + text.color
                : image != null ? "image " + image.color : "";
            Console.WriteLine($"{x:0} {Screen.height - y - h:0} {w:0} {h:0} {what}".TrimEnd());
            PrintUi(c, x, y, w, h);
        }
    }

    /// <summary>
    /// Every object outside the overlay's canvas, with its bodies, animator, friction and colour.
    /// </summary>
    static void PrintScene()
    {
        foreach (GameObject go in GameObject.All)
        {
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            if (root.GetComponent<Canvas>() != null) continue;
            string s = $"{go.name} active={go.activeInHierarchy} pos={go.transform.position} scale={go.transform.localScale}";
            foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>())
                s += $" kinematic={rb.isKinematic} mass={rb.mass:0.##} velocity={rb.velocity}";
            foreach (Animator an in go.GetComponentsInChildren<Animator>())
                s += $" animator={an.speed:0.##}";
            var col = go.GetComponent<Collider>();
            if (col != null) s += $" friction={col.material.dynamicFriction:0.##}/{col.material.staticFriction:0.##}";
            var rend = go.GetComponent<Renderer>();
            if (rend != null) s += " color=" + rend.material.color;
            Console.WriteLine(s);
        }
    }
}
