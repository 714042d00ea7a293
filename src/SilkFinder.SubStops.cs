/*
 * Holds the submersible stop names SubLine uses, the menu row type, and the static flag the cursor
 * patch reads.
 */
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

public partial class SilkFinder : BaseUnityPlugin
{
    static Dictionary<string, string> SubStop;   // 場景 → 泅海號站名（房間跟站不同名）
    /// <summary>
    /// Fills SubStop once; keys are lower-case scene names, compared with the next scene on the
    /// route.
    /// </summary>
    static SilkFinder() {
        SubStop = new Dictionary<string, string> {
            {"bay_01","紡絡灣"},{"bay_armada","孵育崖"},{"bay_cave_01","溺亡海淵"},{"bay_fort_01","劫掠者堡壘"},
            {"bay_island","加莫加"},{"bay_island_clam","蛤咬灣"},{"bay_island_pillars","大石柱群"},
            {"bay_island_tavern","鹹殼酒館"},{"bay_island_test","尖灘礁"},{"bay_island_twins","雙子島"},
            {"bay_mansion","鹽沫莊園"},{"bay_raft","捕撈者木筏"},
        };
    }
    class Row { public string id, name, count, where; }   // count＝日誌打倒次數（魚是「釣魚」）
    /// <summary>
    /// Static because the Harmony prefix is static; ToggleMenu keeps it equal to menuOpen.
    /// </summary>
    static bool menuOpenNow;   // 游標搶回來（滑鼠修正）
}
