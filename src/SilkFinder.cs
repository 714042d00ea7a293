/*
 * Runs the plugin's per-frame loop and its drawing. Awake loads the route data and the title icon,
 * then patches the game's cursor setter so an open menu keeps the cursor. Update toggles the
 * overlay (F8) and the menu (F9) and resets state at the main menu. In gameplay it runs Scan,
 * UpdateNav and UpdateGameLights every 2 seconds, or 1.5 seconds after a scene change; these fill
 * lines, navMsg and gameLights. OnGUI builds its styles on first use, draws the icon beside the
 * game's version number and draws the menu, then stacks those three texts in a box at the top
 * right.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

[BepInPlugin("valnevik.silkfinder", "SilkFinder", "0.4.2")]
public partial class SilkFinder : BaseUnityPlugin
{
    /// <summary>
    /// Marks menu row ids and targetId values that name a fish record instead of a journal enemy.
    /// UpdateNav branches on it, and UpdateFishNav strips it to look up fishRecs.
    /// </summary>
    private const string FishPrefix = "fish:";
    /// <summary>
    /// SubLine compares this with the lower-cased current scene and with route scene names, so it
    /// must stay lower case.
    /// </summary>
    private const string SubScene = "bay_submersible";   // 泅海號裡面的場景

    /// <summary>
    /// Unscaled time of the next Scan. It is pushed 1.5 s ahead on every scene change, so the first
    /// scan in a new room waits that long.
    /// </summary>
    float nextScan;
    /// <summary>
    /// Name of the last active scene Update saw, in the game's casing. The nav code lower-cases it
    /// before comparing it with route data keys.
    /// </summary>
    string scene = "";
    GUIStyle style, boxStyle, btnStyle, verStyle, rowStyle;
    Texture2D panelTex, selTex;

    /// <summary>
    /// Builds a 1×1 texture of one colour; a GUIStyle background stretches it over the whole rect.
    /// </summary>
    private static Texture2D Solid(Color c) { var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t; }

    void Awake() {
        LoadData();
        LoadIcon();

        // 裝上滑鼠修正：選單開著的時候，不讓遊戲把游標關掉
        try {
            // If the method lookup or the patch throws, the error is logged and the mod runs
            // without the patch. LateUpdate still reasserts the cursor every frame while the menu
            // is open.
            new Harmony("valnevik.silkfinder").Patch(
                original: AccessTools.Method(typeof(InputHandler), "SetCursorEnabled"),
                prefix: new HarmonyMethod(typeof(SilkFinder).GetMethod("CursorPrefix",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)));
        } catch (Exception e) { Logger.LogError("滑鼠修正裝不上：" + e.Message); }
    }

    // 選單開著的時候，游標一律歸選單
    static bool CursorPrefix() {
        // Menu closed: returning true lets the game's SetCursorEnabled run as usual.
        if (!menuOpenNow) return true;
        Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        // Returning false skips the original method, so the game cannot hide or lock the cursor
        // while menuOpenNow is set.
        return false;
    }

    // 圖示跟著遊戲的版本號一起顯示／隱藏
    float IconAlpha() {
        // 只在 Layout 那一次才重新問
        if (Event.current.type != EventType.Layout) return iconAlpha;
        // While the version object is missing, the FindObjectOfType search runs at most twice a
        // second, because it walks every loaded object.
        if (verObj == null && Time.unscaledTime >= verLook) {
            verLook = Time.unscaledTime + 0.5f;
            verObj = FindObjectOfType<SetVersionNumber>();
        }
        // 沒有版本號，或它的面板收起來了，圖示就一起收
        float a = 0f;
        // Alpha is the product of every CanvasGroup above the version object. Parents at 0.5 and
        // 0.8 give 0.4, so the icon fades along with the version text's panels.
        if (verObj != null && verObj.gameObject.activeInHierarchy) {
            a = 1f;
            foreach (var cg in verObj.GetComponentsInParent<CanvasGroup>()) a *= cg.alpha;
        }
        // Cached so that Repaint and the other events in the same frame reuse the value from
        // Layout.
        iconAlpha = a;
        return iconAlpha;
    }

    void LoadIcon() {
        try {
            string p = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.Location), "silkfinder_icon.png");
            if (!System.IO.File.Exists(p)) return;
            // LoadImage replaces the 2×2 placeholder size with the PNG's real dimensions.
            icon = new Texture2D(2, 2);
            ImageConversion.LoadImage(icon, System.IO.File.ReadAllBytes(p));
            icon.filterMode = FilterMode.Bilinear;   // 1440p 再縮才沒鋸齒
        } catch (Exception e) { Logger.LogWarning("圖示讀不到：" + e.Message); }
    }

    // 遊戲每一幀都可能改游標，選單開著時蓋掉它
    void LateUpdate() {
        if (!menuOpen) return;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // With no rows the keys are ignored, which also keeps menuRows[menuSel] from indexing an
        // empty list.
        if (menuRows.Count == 0) return;
        if (Input.GetKeyDown(KeyCode.DownArrow)) menuSel = Mathf.Min(menuSel + 1, menuRows.Count - 1);
        if (Input.GetKeyDown(KeyCode.UpArrow)) menuSel = Mathf.Max(menuSel - 1, 0);
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Pick(menuRows[menuSel].id);
        }
        // 捲動跟著選到的那一列走
        menuScroll.y = Mathf.Clamp(menuScroll.y, (menuSel + 1) * menuRowH - menuViewH, menuSel * menuRowH);
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.F8)) show = !show;
        if (Input.GetKeyDown(KeyCode.F9)) ToggleMenu();
        // Nothing is scanned outside gameplay; only the main-menu case clears state.
        if (!InGame()) {
            if (AtMainMenu()) {
                if (menuOpen) ToggleMenu();   // 選單還開著就關（別讓游標帶進遊戲）
                if (targetId != null) SetTarget(null);   // F9 選的那一個，只在這次遊戲裡有效
                lines.Clear(); navMsg = null; gameLights = null;   // 回到遊戲會重掃
            }
            return;
        }
        string cur = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        // A new scene clears the list so entries from the old room never show. It also sets
        // firstScanInRoom so Scan logs the room once, even when nothing is found.
        if (cur != scene) { scene = cur; nextScan = Time.unscaledTime + 1.5f; lines.Clear(); enteredAt = Time.unscaledTime; firstScanInRoom = true; }
        if (Time.unscaledTime >= nextScan) {
            nextScan = Time.unscaledTime + 2f;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // All three run once per interval. RefreshMenu runs after them so an open menu shows
            // the same kill counts and targets.
            Scan(); UpdateNav(); UpdateGameLights();
            if (menuOpen) RefreshMenu();   // 選單開著就跟著更新
            sw.Stop(); lastScanMs = sw.Elapsed.TotalMilliseconds;
            // Only scans slower than 5 ms are logged.
            if (lastScanMs > 5) Logger.LogInfo("  掃一次花了 " + lastScanMs.ToString("0.0") + " 毫秒");
        }
        // 進房間後十秒內特別慢的幀記下來
        float dt = Time.unscaledDeltaTime;
        // Frames over 80 ms within 10 s of entering a room are logged, together with the time
        // since entry.
        if (dt > 0.08f && Time.unscaledTime - enteredAt < 10f)
            Logger.LogInfo("  頓了一下：" + (dt * 1000).ToString("0") + " 毫秒，進房間後 " + (Time.unscaledTime - enteredAt).ToString("0.0") + " 秒");
    }

    void OnGUI() {
        // Styles are built inside OnGUI on the first call, because GUI.skin can only be used
        // there.
        if (style == null) {
            style = new GUIStyle(GUI.skin.label);
            // The OS font list is only a fallback; GameFont later swaps in the game's own font
            // once it has loaded.
            style.font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft JhengHei", "Microsoft YaHei", "Arial" }, 20);
            style.fontSize = 20;
            style.normal.textColor = new Color(0.93f, 0.91f, 0.86f);
            boxStyle = new GUIStyle(GUI.skin.box);
            btnStyle = new GUIStyle(GUI.skin.button);
            btnStyle.font = style.font;
            btnStyle.fontSize = 19;
            btnStyle.alignment = TextAnchor.MiddleLeft;
            btnStyle.padding = new RectOffset(12, 12, 4, 4);
            panelTex = Solid(new Color(0f, 0f, 0f, 0.78f));
            selTex = Solid(new Color(1f, 1f, 1f, 0.16f));
            rowStyle = new GUIStyle(btnStyle);
            rowStyle.normal.background = null;
            rowStyle.active.background = Solid(new Color(1f, 1f, 1f, 0.22f));
            rowStyle.hover.background = Solid(new Color(1f, 1f, 1f, 0.08f));
            rowStyle.focused.background = null;
            rowStyle.onNormal.background = null;
            rowStyle.border = new RectOffset(0, 0, 0, 0);
            rowStyle.normal.textColor = rowStyle.hover.textColor = rowStyle.active.textColor = new Color(0.93f, 0.91f, 0.86f);
        }
        // 圖示畫在遊戲版本號那一帶（照 2560×1440 的版面等比例），底下寫自己的版本
        if (icon != null && IconAlpha() > 0.01f) {
            // Positions scale from a 2560×1440 layout. At 1920×1080, x is 240.75, y is 977.25 and
            // the icon is 45 pixels tall, with its width following the image's aspect ratio.
            float x = Screen.width * 321f / 2560f, y = Screen.height * 1303f / 1440f;
            float h = Mathf.Round(Screen.height / 24f), w = h * icon.width / icon.height;
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.9f * iconAlpha);
            GUI.DrawTexture(new Rect(x - w / 2f, y, w, h), icon);
            GUI.color = old;
            if (verStyle == null) { verStyle = new GUIStyle(style); verStyle.alignment = TextAnchor.UpperCenter; }
            verStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f, 0.9f * iconAlpha);
            // The font copy is tried once, and only after verObj has been found.
            if (!verFontSet && verObj != null) {
                verFontSet = true;
                var txt = verObj.GetComponentInChildren<UnityEngine.UI.Text>(true);
                if (txt != null && txt.font != null) verStyle.font = txt.font;
                else Logger.LogInfo("版本號不是 UI.Text（可能是 TextMeshPro），字型照舊");
            }
            // At a height of 1080 this gives a 17-point font.
            verStyle.fontSize = Mathf.RoundToInt(Screen.height / 62f);
            GUI.Label(new Rect(x - 150f, y + h + 2f, 300f, verStyle.fontSize * 1.6f), "SilkFinder " + Info.Metadata.Version, verStyle);
        }
        GameFont();
        if (menuOpen && InGame()) DrawMenu();
        // The box is skipped when F8 has hidden it, when there is nothing to show, or outside
        // gameplay.
        if (!show || (lines.Count == 0 && navMsg == null && gameLights == null) || !InGame()) return;
        var parts = new List<string>();
        if (navMsg != null) parts.Add(navMsg);
        if (lines.Count > 0) parts.Add("這裡還缺：\n" + string.Join("\n", lines.ToArray()));
        if (gameLights != null) parts.Add(gameLights);
        string text = string.Join("\n\n", parts.ToArray());
        style.wordWrap = false;
        // Word wrap is off, so CalcSize measures the longest line. The box is then placed near the
        // right edge with 12 pixels of padding on each side.
        Vector2 size = style.CalcSize(new GUIContent(text));
        size.x += 4f;
        Rect box = new Rect(Screen.width - size.x - 40f, 30f, size.x + 24f, size.y + 16f);
        GUI.Box(box, GUIContent.none, boxStyle);
        GUI.Label(new Rect(box.x + 12f, box.y + 8f, size.x, size.y), text, style);
    }
}
