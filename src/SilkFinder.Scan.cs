/*
 * Lists what the current room still has to offer and reads the game's treasure tracker. Scan walks
 * enemies whose journal records are below their kill target and item pickups whose sprite is still
 * lit. It attaches a FinderTarget to each through Mark, and removes the marker from pickups that
 * went dark. The readable list goes into lines and is logged only when it changes or on a room's
 * first scan. UpdateGameLights groups the tracker's own entries, skipping the mod's FinderTarget
 * and NavProxy objects, into gameLights for the overlay. LogTrackerItems and LogDistances write
 * diagnostic lines.
 */
using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

public partial class SilkFinder
{
    readonly List<string> lines = new List<string>();

    /// <summary>
    /// Looked up once by reflection; Scan skips every enemy while this is null.
    /// </summary>
    static readonly FieldInfo JournalField = typeof(EnemyDeathEffects).GetField("journalRecord",
        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    /// <summary>
    /// When this is null, pickups count as not yet taken and markers get no sprite.
    /// </summary>
    static readonly FieldInfo SpriteField = typeof(CollectableItemPickup).GetField("spriteRenderer",
        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

    // 尋寶儀自己的清單：靜態欄位，用欄位的名字撈
    static readonly FieldInfo ActiveItemsField = typeof(TreasureTracker).GetField("_activeItems",
        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

    // 遊戲物件的內部名字 → 看得懂的名稱（常見的，其他照原名顯示）
    static readonly Dictionary<string, string> LightNames =
        new Dictionary<string, string> {
            {"Large Cocoon", "嗜絲蟲的繭"},
            {"pearl_clam_break_large", "裝滿珍珠的大蚌（像寶箱，打 4 下）"},
            {"Hornet Cocoon Corpse(Clone)", "你的繭（死掉時留下的，打破拿回念珠）"},
        };
    /// <summary>
    /// Overlay section built by UpdateGameLights. It is null when the tracker holds no active game
    /// entries or could not be read.
    /// </summary>
    string gameLights;
    bool loggedTracker;  // 尋寶儀的距離設定只記一次

    // 問遊戲自己的尋寶儀：現在場景裡有幾個它還沒找到——就是遊戲送你「找」的東西
    void UpdateGameLights() {
        // Cleared first so a failed read or an empty list hides the section instead of leaving old
        // text.
        gameLights = null;
        try {
            IList items = ActiveItemsField == null ? null : ActiveItemsField.GetValue(null) as IList;
            if (items == null) return;
            Dictionary<string, int> counts = new Dictionary<string, int>();
            List<string> order = new List<string>();
            foreach (object o in items) {
                // 自己標的不是遊戲的東西，不能算進去
                if (o is FinderTarget || o is NavProxy) continue;
                ITreasureTrackerItem ti = o as ITreasureTrackerItem;
                UnityEngine.Component c = o as UnityEngine.Component;
                if (ti == null || !ti.IsTrackingActive) continue;
                // 原名是 "Large Cocoon (1)" 這種編號，先去掉
                string raw = c != null ? BaseName(c.gameObject.name) : o.GetType().Name;
                string label;
                // Names missing from LightNames fall back to the hidden-room label when the object
                // has a Remasker component. Otherwise the raw name is shown in brackets.
                if (!LightNames.TryGetValue(raw, out label))
                    label = c != null && c.GetComponent("Remasker") != null
                        ? "還沒發現的密室（找找假牆、能打破的牆）"
                        : "還不知道是什麼（" + raw + "）";
                // order keeps first-seen order, because Dictionary does not promise one. Two Large
                // Cocoons and one clam give the cocoon line with ×2, then the clam line.
                if (!counts.ContainsKey(label)) { counts[label] = 0; order.Add(label); }
                counts[label]++;
            }
            if (order.Count == 0) return;
            List<string> show = new List<string>();
            foreach (string s in order) show.Add("\u3000" + s + (counts[s] > 1 ? " ×" + counts[s] : ""));
            gameLights = "尋寶儀其他的光（遊戲本來的）：\n" + string.Join("\n", show.ToArray());
        } catch (Exception e) { Logger.LogWarning("讀不到尋寶儀清單：" + e.Message); }
    }

    // 尋寶儀現在登記了哪些——在記錄檔對過，就知道遊戲是指著哪一個叫它「找」的
    void LogTrackerItems() {
        try {
            IList items = ActiveItemsField == null ? null : ActiveItemsField.GetValue(null) as IList;
            if (items == null) return;
            HeroController hero = HeroController.instance;
            List<string> lst = new List<string>();
            foreach (object o in items) {
                ITreasureTrackerItem ti = o as ITreasureTrackerItem;
                UnityEngine.Component c = o as UnityEngine.Component;
                // Tags each entry as the mod's marker, the mod's nav proxy or a game object, so
                // the log shows whose light the tracker holds.
                string who = o is FinderTarget ? "mod：" : o is NavProxy ? "mod 帶路：" : "遊戲：";
                string nm = c != null ? c.gameObject.name : o.GetType().Name;
                // -1 is logged when there is no hero or the entry is not an ITreasureTrackerItem.
                float dist = hero != null && ti != null
                    ? UnityEngine.Vector2.Distance(ti.TrackingPosition, hero.transform.position) : -1f;
                lst.Add(who + nm + "（" + dist.ToString("0") +
                    (ti == null || !ti.IsTrackingActive ? "，沒啟用" : "") + "）");
            }
            Logger.LogInfo("  尋寶儀登記了 " + items.Count + " 個：" + string.Join("、", lst.ToArray()));
        } catch (Exception e) { Logger.LogWarning("讀不到尋寶儀清單：" + e.Message); }
    }

    void Scan()
    {
        List<string> found = new List<string>();

        // Records already listed in this scan. Every matching enemy is still marked, but each
        // species is listed once, so three of one species give three marks and one line.
        var seenRec = new HashSet<EnemyJournalRecord>();
        try {
            // 日誌還沒滿的敵人：身上有「死亡反應」而且沒打滿＝該打
            foreach (var e in FindObjectsOfType<EnemyDeathEffects>()) {
                if (!e.isActiveAndEnabled || JournalField == null) continue;
                var rec = JournalField.GetValue(e) as EnemyJournalRecord;
                if (rec == null) continue;
                int need = rec.KillsRequired, have = rec.KillCount;
                if (have >= need) continue;    // 這隻怪打滿了，不用找、不用標
                Mark(e.gameObject);
                // 同一場景多隻是同一種怪——日誌也是以種類算
                if (!seenRec.Add(rec)) continue;
                string disp = rec.DisplayName.ToString();
                // A species never killed shows as unseen; otherwise progress is shown, for example
                // 2／5.
                found.Add(have == 0 ? "【沒見過】" + disp : disp + "（日誌 " + have + "／" + need + "）");
            }
            // 掉在地上的拾取物——撿過就留 spriteRenderer 暗著，所以要看亮不亮
            foreach (var p in FindObjectsOfType<CollectableItemPickup>()) {
                if (!p.isActiveAndEnabled) continue;
                var sr = SpriteField == null ? null : SpriteField.GetValue(p) as UnityEngine.SpriteRenderer;
                // A dark sprite means the pickup was taken, so any earlier marker is removed. A
                // missing sprite field counts as still lit.
                if (sr != null && !sr.enabled) { Unmark(p.gameObject); continue; }   // 撿過了＝暗了
                string nm = "（沒有名字的東西）";
                try {
                    // The item field is looked up on every pickup. If that fails, only the name is
                    // lost and the placeholder stays.
                    FieldInfo itemField = typeof(CollectableItemPickup).GetField("item",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    var savedItem = itemField == null ? null : itemField.GetValue(p) as SavedItem;
                    if (savedItem != null) {
                        string popupName = savedItem.GetPopupName();
                        // The popup name is used, falling back to the asset name when the popup
                        // name is empty.
                        nm = string.IsNullOrEmpty(popupName) ? savedItem.name : popupName;
                    }
                } catch (Exception ex) { Logger.LogWarning("拾取物名字讀不到：" + ex.Message); }
                found.Add("可以撿：" + nm);
                Mark(p.gameObject);
            }
        } catch (Exception e) { Logger.LogError(e); }

        // Joining with | compares the two lists by content and order. lines is replaced and the
        // logs are written only when they differ or on the room's first scan, so a room that
        // doesn't change is logged once.
        if (firstScanInRoom || string.Join("|", found.ToArray()) != string.Join("|", lines.ToArray())) {
            firstScanInRoom = false;
            lines.Clear(); lines.AddRange(found);
            Logger.LogInfo("[" + scene + "] " + (found.Count == 0 ? "這裡沒有缺的" : string.Join("、", found.ToArray())));
            LogTrackerItems();
            LogDistances();
        }
    }

    // 離標記多遠——尋寶儀上看到的箭頭方向，跟這些數字一起看就知道它在「找」什麼
    void LogDistances() {
        try {
            HeroController hero = HeroController.instance;
            if (hero == null) return;
            UnityEngine.Vector2 hp = hero.transform.position;
            // The tracker's distance settings are logged once per plugin lifetime, as soon as a
            // TreasureTracker exists.
            if (!loggedTracker) {
                TreasureTracker tt = FindObjectOfType<TreasureTracker>();
                if (tt != null) {
                    loggedTracker = true;
                    BindingFlags fl = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                    Logger.LogInfo("尋寶儀距離設定：min=" + typeof(TreasureTracker).GetField("minDistance", fl).GetValue(tt) +
                        " target=" + typeof(TreasureTracker).GetField("targetDistance", fl).GetValue(tt) +
                        " max=" + typeof(TreasureTracker).GetField("maxDistance", fl).GetValue(tt));
                }
            }
            foreach (FinderTarget t in FindObjectsOfType<FinderTarget>())
                Logger.LogInfo("  目標 " + t.gameObject.name + " 位置" + t.TrackingPosition +
                    " 離大黃蜂 " + UnityEngine.Vector2.Distance(hp, t.TrackingPosition).ToString("0.0") +
                    " 啟用=" + t.IsTrackingActive);
        } catch (Exception e) { Logger.LogWarning("距離紀錄失敗：" + e.Message); }
    }

    static void Mark(UnityEngine.GameObject go)
    {
        // Objects that are already marked are left alone, so repeated scans never stack
        // FinderTargets.
        if (go.GetComponent<FinderTarget>() != null) return;
        FinderTarget t = go.AddComponent<FinderTarget>();
        // 拾取物有自己的渲染器，一起交給標記
        var pk = go.GetComponent<CollectableItemPickup>();
        // Pickups hand their own SpriteRenderer to the marker; enemies leave sprite unset.
        if (pk != null && SpriteField != null) t.sprite = SpriteField.GetValue(pk) as UnityEngine.SpriteRenderer;
    }

    static void Unmark(UnityEngine.GameObject go)
    {
        FinderTarget t = go.GetComponent<FinderTarget>();
        // Unity removes the component at the end of the frame, not at once.
        if (t != null) Destroy(t);
    }

    static string BaseName(string n) {
        // 'Large Cocoon (1)' becomes 'Large Cocoon', and 'Foe 12' becomes 'Foe'. Both passes run,
        // so 'Thing 2 (3)' becomes 'Thing'.
        n = Regex.Replace(n, @"\s*\(\d+\)$", "");   // 生成出來的會加 (1) (2)
        return Regex.Replace(n, @"\s+\d+$", "");    // 尾巴的編號也去掉
    }
}
