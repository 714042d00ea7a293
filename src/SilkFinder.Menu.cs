/*
 * Builds and draws the F9 'who to find' menu. BuildMenu makes one row for each required journal
 * enemy not yet full and one for each fish neither held nor deposited, with progress and up to
 * four zones. DrawMenu, called from OnGUI, lays the rows out in three measured columns scaled to
 * 1440p, adds a cancel row while a target is set, and ends with a toggle for KeepOpen. Mouse
 * movement and LateUpdate's arrow keys both set menuSel, and choosing a row calls Pick. Fish
 * progress comes from PlayerData through ListData and DataField.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

// 「要找誰」選單：一種怪一列、一種魚一列
public partial class SilkFinder : BaseUnityPlugin
{
    /// <summary>
    /// Rows in display order. menuSel indexes into this list, and RefreshMenu rebuilds it while the
    /// menu is open.
    /// </summary>
    readonly List<Row> menuRows = new List<Row>();

    // 要找誰：F9 開關；選了誰就命令尋寶儀找他（只到這次遊戲結束為止）
    bool menuOpen = false;
    Vector2 menuScroll;
    bool cursorWas;            // 開選單前的游標，關掉時還回去
    CursorLockMode lockWas;
    /// <summary>
    /// Row height in pixels. DrawMenu recomputes it from the screen height each frame, and
    /// LateUpdate uses it with menuViewH to scroll.
    /// </summary>
    float menuRowH = 38f;
    float menuViewH = 400f;

    /// <summary>
    /// Created on first use by the KeepOpen property.
    /// </summary>
    BepInEx.Configuration.ConfigEntry<bool> keepOpen;

    // --- 字型與畫框 ---
    Font gameFont;      // 遊戲自己的繁中字型
    float fontLook;     // 多久問一次——OnGUI 每一幀都會呼叫
    /// <summary>
    /// Counts font searches. GameFont stops once the count passes 120, which is about two minutes
    /// at one try per second.
    /// </summary>
    int fontTries;
    Texture2D fleurTop, fleurBot;   // 上下線框各畫一張
    Texture2D softTex;              // 底下那塊柔光：中間暗、邊緣融進去
    GUIStyle colStyle, hintStyle;
    Vector2 lastMouse;

    /// <summary>
    /// Fish without a hint are shown as unknown.
    /// </summary>
    string FishLabel(string id) {
        string s;
        return fishHint.TryGetValue(id, out s) ? s : "？？？（魚）";
    }

    // PlayerData 裡某個清單欄位的 GetData(name)
    static object ListData(string field, string name) {
        PlayerData pd = PlayerData.instance;
        if (pd == null) return null;
        FieldInfo fi = typeof(PlayerData).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        object list = fi == null ? null : fi.GetValue(pd);
        if (list == null) return null;
        MethodInfo get = list.GetType().GetMethod("GetData");
        return get == null ? null : get.Invoke(list, new object[] { name });
    }

    static T DataField<T>(object data, string field) {
        if (data == null) return default(T);
        FieldInfo fi = data.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        // A missing field gives default(T). A field of another type throws from the cast, which
        // FishDeposited and FishHeld catch.
        return fi == null ? default(T) : (T)fi.GetValue(data);
    }

    /// <summary>
    /// Any failure counts as not deposited, just as FishHeld returns 0 on failure.
    /// </summary>
    static bool FishDeposited(string id) {
        try { return DataField<bool>(ListData("ReelbugsDeposited", id), "IsDeposited"); } catch { return false; }
    }

    static int FishHeld(string id) {
        try { return DataField<int>(ListData("Collectables", id), "Amount"); } catch { return 0; }
    }

    void BuildMenu() {
        menuRows.Clear();
        try {
            foreach (EnemyJournalRecord rec in EnemyJournalManager.GetRequiredEnemies()) {
                // Full records are left out. rec.name is the id shared by recs, targetId and the
                // rows.
                if (rec == null || rec.KillCount >= rec.KillsRequired) continue;
                Rec r; recs.TryGetValue(rec.name, out r);
                var zones = new List<string>();
                if (r != null)
                    foreach (string s in RemainingScenes(r)) {
                        string z; zoneOf.TryGetValue(s, out z);
                        // Zones are kept unique in first-seen order, and empty zone names are
                        // dropped.
                        if (!string.IsNullOrEmpty(z) && !zones.Contains(z)) zones.Add(z);
                    }
                string name = rec.KillCount == 0 ? "？？？（沒見過）" : rec.DisplayName.ToString();
                // Six zones show the first four plus a count of six. 'No place data' and 'all
                // beaten' are kept as separate notes.
                string where = r == null || r.places.Count == 0 ? "地點資料沒有"
                    : zones.Count == 0 ? "都打倒過了"
                    : zones.Count > 4 ? string.Join("、", zones.GetRange(0, 4).ToArray()) + "⋯等 " + zones.Count + " 區"
                    : string.Join("、", zones.ToArray());
                menuRows.Add(new Row { id = rec.name, name = name, count = rec.KillCount + "／" + rec.KillsRequired, where = where });
            }
            foreach (Rec r in fishRecs.Values) {
                // Caught fish are left out. A fish's zones come from every listed place, with no
                // Gone check.
                if (FishDeposited(r.id) || FishHeld(r.id) > 0) continue;
                var zones = new List<string>();
                foreach (Place p in r.places) {
                    string z; zoneOf.TryGetValue(p.scene, out z);
                    if (!string.IsNullOrEmpty(z) && !zones.Contains(z)) zones.Add(z);
                }
                string where = zones.Count == 0 ? "地點沒有區域名"
                    : zones.Count > 4 ? string.Join("、", zones.GetRange(0, 4).ToArray()) + "⋯等 " + zones.Count + " 區"
                    : string.Join("、", zones.ToArray());
                // Fish rows carry the fish: prefix, so Pick and UpdateNav send them to fish
                // guidance.
                menuRows.Add(new Row { id = FishPrefix + r.id, name = FishLabel(r.id), count = "釣魚", where = where });
            }
        } catch (Exception e) { Logger.LogError(e); }
    }

    // 字換成遊戲自己的繁中字型（字型還沒載入就隔一秒再問）
    void GameFont() {
        // Runs only during Layout events and at most once a second, until a font is found.
        if (gameFont != null || style == null || Event.current.type != EventType.Layout) return;
        if (Time.unscaledTime < fontLook || fontTries > 120) return;
        fontLook = Time.unscaledTime + 1f; fontTries++;
        Font f = null;
        foreach (Font x in Resources.FindObjectsOfTypeAll<Font>()) {
            if (x == null) continue;
            // An exact name match wins at once. Otherwise the first font whose name contains TC is
            // kept while the loop keeps looking for the exact one.
            if (x.name == "NotoSerifTC-Medium") { f = x; break; }
            if (f == null && x.name.Contains("TC")) f = x;
        }
        if (f == null) {
            if (fontTries == 1 || fontTries == 30) {   // 只在第一次跟第 30 次列出來，記錄檔不會被洗掉
                var seen = new List<string>();
                foreach (Font x in Resources.FindObjectsOfTypeAll<Font>()) if (x != null) seen.Add(x.name);
                Logger.LogInfo("還沒找到繁中字型，現在有的字型：" + string.Join("、", seen.ToArray()));
            }
            return;
        }
        // All three shared styles switch together, so the overlay, the buttons and the menu rows
        // match.
        gameFont = f; style.font = f; btnStyle.font = f;
        if (rowStyle != null) rowStyle.font = f;
        Logger.LogInfo("字型換成遊戲的：" + f.name);
    }

    Texture2D LoadPng(string file) {
        try {
            string path = Path.Combine(Path.GetDirectoryName(Info.Location), file);
            if (!File.Exists(path)) { Logger.LogWarning("找不到 " + file); return null; }
            Texture2D t = new Texture2D(2, 2);
            ImageConversion.LoadImage(t, File.ReadAllBytes(path));
            t.filterMode = FilterMode.Bilinear;
            return t;
        } catch (Exception e) { Logger.LogWarning(file + " 讀不到：" + e.Message); return null; }
    }

    // 選單底下那塊柔光：中間最暗、邊緣透明
    static Texture2D SoftDark() {
        // Pixel centres map to −1..1 on both axes, so d is the elliptical distance from the
        // middle. Alpha stays 0.86 up to d = 0.62, fades smoothly to 0 at d = 1, and stays 0 in
        // the corners; the centre pixel has d ≈ 0.009 and alpha 0.86.
        int W = 256, H = 128;
        var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
        for (int j = 0; j < H; j++)
            for (int i = 0; i < W; i++) {
                float u = (i + 0.5f) / W * 2 - 1, v = (j + 0.5f) / H * 2 - 1;
                float d = Mathf.Sqrt(u * u + v * v);   // 拉到整張圖的橢圓
                float a = 0.86f * (1f - Mathf.SmoothStep(0.62f, 1f, d));
                t.SetPixel(i, j, new Color(0f, 0f, 0f, a));
            }
        // Clamp keeps bilinear sampling at one edge from pulling in pixels from the opposite edge.
        t.wrapMode = TextureWrapMode.Clamp; t.Apply();
        return t;
    }

    // 亮著的字：先在周圍八個方向畫一圈淡淡的光，再畫字
    void Glow(Rect r, string s, GUIStyle st, Color c, bool glow) {
        // The glow draws the text eight times, 1.6 pixels out at every 45°, in a faint warm
        // colour. The main text is drawn last in c, and the style's colour is restored each time
        // because the styles are shared.
        if (glow) {
            var c0 = st.normal.textColor;
            st.normal.textColor = new Color(1f, 0.92f, 0.75f, 0.16f);
            for (int i = 0; i < 8; i++) {
                float a = i * Mathf.PI / 4f;
                GUI.Label(new Rect(r.x + Mathf.Cos(a) * 1.6f, r.y + Mathf.Sin(a) * 1.6f, r.width, r.height), s, st);
            }
            st.normal.textColor = c0;
        }
        var old = st.normal.textColor; st.normal.textColor = c; GUI.Label(r, s, st); st.normal.textColor = old;
    }

    void DrawMenu() {
        if (softTex == null) {
            softTex = SoftDark();
            fleurTop = LoadPng("silkfinder_fleur_top.png");
            fleurBot = LoadPng("silkfinder_fleur_bottom.png");
        }
        if (colStyle == null) {
            colStyle = new GUIStyle(style);
            colStyle.wordWrap = false;
            colStyle.alignment = TextAnchor.MiddleLeft;
            colStyle.padding = new RectOffset(0, 0, 0, 0);
            hintStyle = new GUIStyle(colStyle);
            hintStyle.alignment = TextAnchor.MiddleCenter;
            hintStyle.fontSize = 16;
        }
        colStyle.font = style.font;
        hintStyle.font = style.font;
        // Scale factor relative to 1440p, never below 0.75: 1080p gives 0.75 and 2160p gives 1.5.
        float k = Mathf.Max(0.75f, Screen.height / 1440f);   // 以 1440p 為準放大縮小
        colStyle.fontSize = Mathf.RoundToInt(21f * k);
        hintStyle.fontSize = Mathf.RoundToInt(16f * k);
        menuRowH = Mathf.Round(40f * k);
        float gap = 56f * k;

        // 各欄的寬度：看最寬的那一列
        float nameW = 0f, countW = 0f, whereW = 0f;
        // Each column is as wide as its widest entry, and the where column includes the 'guiding'
        // tag.
        foreach (Row row in menuRows) {
            nameW = Mathf.Max(nameW, colStyle.CalcSize(new GUIContent(row.name)).x);
            countW = Mathf.Max(countW, colStyle.CalcSize(new GUIContent(row.count)).x);
            whereW = Mathf.Max(whereW, colStyle.CalcSize(new GUIContent(row.where + (row.id == targetId ? "\u3000帶路中" : ""))).x);
        }
        // The total width is capped at 160 pixels less than the screen width.
        float w = Mathf.Min(nameW + gap + countW + gap + whereW, Screen.width - 160f);
        float topH = fleurTop != null ? fleurTop.height * 0.8f * k : 0f;
        float botH = fleurBot != null ? fleurBot.height * 0.8f * k : 0f;
        float titleH = 44f * k;
        float hintH = 34f * k * 2f;
        float cancelH = targetId != null ? menuRowH : 0f;
        // The list shows every row when they fit, otherwise whatever height is left after the
        // decorations, the margin and the cancel row; the rest scrolls.
        menuViewH = Mathf.Min(menuRows.Count * menuRowH, Screen.height - 200f * k - topH - botH - titleH - hintH - cancelH);
        float totalH = topH + titleH + cancelH + menuViewH + 10f * k + botH + hintH;
        float cx = Screen.width / 2f;
        float y = (Screen.height - totalH) / 2f;
        float x = cx - w / 2f;

        // The soft shadow reaches 200·k past each side and 110·k above and below the menu.
        GUI.DrawTexture(new Rect(x - 200f * k, y - 110f * k, w + 400f * k, totalH + 220f * k), softTex);
        if (fleurTop != null) {
            float fw = fleurTop.width * 0.8f * k;
            GUI.DrawTexture(new Rect(cx - fw / 2f, y, fw, topH), fleurTop);
        }
        y += topH;
        Glow(new Rect(x, y, w, titleH), "要找誰？", hintStyle, new Color(0.93f, 0.89f, 0.8f, 1f), false);
        y += titleH;
        if (targetId != null) {
            Rect cancel = new Rect(x, y, w, menuRowH);
            bool hot = cancel.Contains(Event.current.mousePosition);
            Glow(cancel, "取消帶路", hintStyle, new Color(0.93f, 0.91f, 0.86f, hot ? 1f : 0.55f), hot);
            // Cancel clears the target, then closes the menu unless KeepOpen is set. The return
            // stops drawing for this frame once the menu is closed.
            if (GUI.Button(cancel, GUIContent.none, GUIStyle.none)) {
                SetTarget(null);
                if (!KeepOpen.Value) { ToggleMenu(); return; }
            }
            y += menuRowH;
        }

        // 滑鼠真的有動，才讓它改選到的那一列（不然上下鍵選的會被停著的游標搶走）
        Vector2 mouse = Input.mousePosition;
        // A move of more than one pixel counts. lastMouse only updates on Repaint, so every event
        // in a frame sees the same result.
        bool moved = (mouse - lastMouse).sqrMagnitude > 1f;
        if (Event.current.type == EventType.Repaint) lastMouse = mouse;

        Rect content = new Rect(0f, 0f, w, menuRows.Count * menuRowH);
        // Only a mouse over the part of the list that is in view may select a row.
        Rect view = new Rect(x, y, w, menuViewH);
        bool inView = view.Contains(Event.current.mousePosition);
        menuScroll = GUI.BeginScrollView(view, menuScroll, content, false, false, GUIStyle.none, GUIStyle.none);
        for (int i = 0; i < menuRows.Count; i++) {
            Row row = menuRows[i];
            Rect rr = new Rect(0f, i * menuRowH, w, menuRowH);
            // Inside the scroll view, Event.current.mousePosition is in content coordinates, the
            // same space as rr.
            if (moved && inView && rr.Contains(Event.current.mousePosition)) menuSel = i;
            bool sel = i == menuSel;
            Color col = sel ? new Color(1f, 0.98f, 0.93f, 1f) : new Color(0.93f, 0.91f, 0.86f, 0.5f);
            Glow(new Rect(0f, rr.y, nameW, menuRowH), row.name, colStyle, col, sel);
            Glow(new Rect(nameW + gap, rr.y, countW, menuRowH), row.count, colStyle, col, sel);
            Glow(new Rect(nameW + gap + countW + gap, rr.y, w - nameW - countW - gap * 2f, menuRowH),
                row.where + (row.id == targetId ? "\u3000帶路中" : ""), colStyle, col, sel);
            // Each row is an invisible button over its drawn text. The loop breaks because Pick
            // may have closed the menu.
            if (GUI.Button(rr, GUIContent.none, GUIStyle.none)) { Pick(row.id); break; }
        }
        GUI.EndScrollView();
        y += menuViewH + 10f * k;

        if (fleurBot != null) {
            float fw = fleurBot.width * 0.8f * k;
            GUI.DrawTexture(new Rect(cx - fw / 2f, y, fw, botH), fleurBot);
        }
        y += botH;
        Glow(new Rect(x, y, w, hintH / 2f), "滑鼠點選，或 ↑↓＋Enter\u3000｜\u3000F9 關掉", hintStyle, new Color(0.85f, 0.83f, 0.78f, 0.6f), false);
        Rect toggle = new Rect(x, y + hintH / 2f, w, hintH / 2f);
        bool over = toggle.Contains(Event.current.mousePosition);
        Glow(toggle, "選完之後：" + (KeepOpen.Value ? "選單保持開著" : "選單自動關掉") + "（點這裡切換）", hintStyle,
            new Color(0.93f, 0.89f, 0.8f, over ? 1f : 0.6f), over);
        // Clicking flips KeepOpen's config value.
        if (GUI.Button(toggle, GUIContent.none, GUIStyle.none)) KeepOpen.Value = !KeepOpen.Value;
    }
}
