/*
 * Holds the game-state checks, the KeepOpen setting and the menu actions. Pick sets the target and
 * may close the menu, RefreshMenu rebuilds rows and keeps the selection, and ToggleMenu opens or
 * closes the menu, saving the cursor state on open and restoring it on close.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class SilkFinder : BaseUnityPlugin
{
    private Texture2D icon;               // 標題畫面上的圖示（silkfinder_icon.png）
    private SetVersionNumber verObj;      // 遊戲的版本號物件（跟它一起淡入淡出）
    private float verLook;                // 多久找一次
    private float iconAlpha;              // 只在 Layout 那一次更新
    private bool verFontSet;              // 版本號的字型只試一次
    /// <summary>
    /// Index of the highlighted row in menuRows.
    /// </summary>
    private int menuSel;
    private float enteredAt;        // 進這個房間的時間（掉幀那行算的是「進房間之後幾秒」）

    // 進房間後第一次掃描一定寫記錄檔
    bool firstScanInRoom;
    double lastScanMs;   // 上一次掃描花了幾毫秒

    // 現在是不是在主選單
    static bool AtMainMenu()
    {
        try
        {
            GameManager gm = GameManager.instance;
            // Any exception reads as not at the main menu.
            return gm != null && gm.IsMenuScene();
        }
        catch { return false; }
    }

    // 在遊戲裡、而且大黃蜂已經在場
    static bool InGame()
    {
        try
        {
            GameManager gm = GameManager.instance;
            // Also needs a hero instance; any exception reads as not in game.
            return gm != null && gm.IsGameplayScene() && HeroController.instance != null;
        }
        catch { return false; }
    }

    private BepInEx.Configuration.ConfigEntry<bool> KeepOpen
    {
        get
        {
            // Bound on first access. The default of false closes the menu after a pick.
            if (keepOpen == null)
                keepOpen = Config.Bind("選單", "選完不要關", false,
                    "true＝在 F9 選單選了要找的怪之後，選單繼續開著（換房間、坐椅子也不會關）；false＝選完就關");
            return keepOpen;
        }
    }

    void Pick(string id)
    {
        SetTarget(id);
        if (!KeepOpen.Value) ToggleMenu();
    }

    // 重建選單，選到的那一列盡量留在原地
    void RefreshMenu()
    {
        // Remembers the selected id so the highlight stays on the same row after the rebuild. If
        // that row is gone, the old index is clamped into range: index 7 in a 5-row list becomes
        // 4.
        string selId = menuSel >= 0 && menuSel < menuRows.Count ? menuRows[menuSel].id : null;
        BuildMenu();
        int idx = selId == null ? -1 : menuRows.FindIndex(r => r.id == selId);
        menuSel = idx >= 0 ? idx : Mathf.Clamp(menuSel, 0, Mathf.Max(0, menuRows.Count - 1));
    }

    void ToggleMenu()
    {
        menuOpen = !menuOpen;
        // Mirrored into the static flag that the cursor patch reads.
        menuOpenNow = menuOpen;
        if (menuOpen)
        {
            // Cursor state is saved here and restored when the menu closes.
            cursorWas = Cursor.visible;
            lockWas = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            BuildMenu();
            menuSel = 0;
        }
        else
        {
            Cursor.visible = cursorWas;
            Cursor.lockState = lockWas;
        }
    }
}
