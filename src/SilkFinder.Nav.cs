/*
 * Guides the player toward one chosen journal enemy or fish. LoadData reads silkfinder_data.txt
 * into a scene graph (adj), save-file scene names, zone names, and per-enemy and per-fish place
 * lists. SetTarget sets targetId and creates a NavProxy that survives scene loads. UpdateNav runs
 * on each scan and uses save data and live objects to decide whether the target is in this room,
 * not yet spawned, gone, or elsewhere. It then routes breadth-first to the nearest room that still
 * has one, points the proxy at the next door, and writes navMsg with a direction arrow measured
 * from the hero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

// 「要找誰」：選一隻日誌還沒打滿的怪（或還沒釣到的魚），
// 就命令尋寶儀找它，並在右上角寫出怎麼走。
public partial class SilkFinder : BaseUnityPlugin
{
    /// <summary>
    /// GateTo reads this to match each door's destination scene.
    /// </summary>
    static readonly FieldInfo TargetSceneField = typeof(TransitionPoint).GetField("targetScene",
        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    /// <summary>
    /// Lets NearestEnemy skip inactive enemies whose HealthManager is already flagged dead.
    /// </summary>
    static readonly FieldInfo IsDeadField = typeof(HealthManager).GetField("isDead",
        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

    /// <summary>
    /// One spawn point or fishing spot from the data file.
    /// </summary>
    class Place {
        public string scene;   // 房間的內部名字
        public string obj;     // 那個東西在場景裡的物件名
        public bool once;      // true＝撿一次就不見了；false＝打倒之後那個地方還在
    }
    class Rec {
        public string id;      // 資料檔的怪 id（例：COLOSSEUM_JAILER_CUTSCENE_ENEMY）
        public string name;    // 名稱
        public List<Place> places = new List<Place>();
    }

    /// <summary>
    /// Keys are data-file scene names. Route and RemainingScenes compare them with the lower-cased
    /// active scene, so matches depend on the file using lower case.
    /// </summary>
    readonly Dictionary<string, string[]> adj = new Dictionary<string, string[]>();     // 場景圖：scene → 相鄰 scene
    readonly Dictionary<string, string> properName = new Dictionary<string, string>();   // scene → 存檔用的場景名
    readonly Dictionary<string, string> zoneOf = new Dictionary<string, string>();   // scene → 區域名
    readonly Dictionary<string, Rec> recs = new Dictionary<string, Rec>();               // 怪 id → 紀錄
    /// <summary>
    /// Overlay visibility, toggled by F8; the overlay starts shown.
    /// </summary>
    bool show = true;

    // 魚：同一份表，裡面已經有每一種的地點，選進來就當普通的目標使喚
    readonly Dictionary<string, Rec> fishRecs =
        new Dictionary<string, Rec>();
    // 這間釣點去過了就先不再帶去
    readonly HashSet<string> fishVisited =
        new HashSet<string>();
    /// <summary>
    /// Fish id → menu label, taken from an optional fifth F field with trailing 。 removed.
    /// </summary>
    readonly Dictionary<string, string> fishHint =
        new Dictionary<string, string>();

    /// <summary>
    /// Every line is split on | and typed by its first field: S|scene|saveName|zone|neighbours
    /// (comma list), R|id|name|places, or F|id|name|places[|hint]. Places are ;-separated
    /// scene:object:flag triples. Lines with too few fields and triples without exactly three parts
    /// are skipped. A later line with the same key overwrites an earlier one; for example
    /// R|X|Y|a:b:1;c:d:0 gives two places, only the first marked once.
    /// </summary>
    void LoadData() {
        try {
            string path = Path.Combine(Path.GetDirectoryName(Info.Location), "silkfinder_data.txt");
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8)) {
                var f = line.Split('|');
                if (f[0] == "S" && f.Length >= 5) {
                    // 最後一欄可能是空的（這個房間沒有門），要原樣保留
                    adj[f[1]] = f[4].Length == 0 ? new string[0] : f[4].Split(',');
                    properName[f[1]] = f[2]; zoneOf[f[1]] = f[3];
                } else if (f[0] == "R" && f.Length >= 4) {
                    var r = new Rec { id = f[1], name = f[2] };
                    foreach (var p in f[3].Split(';')) {
                        var q = p.Split(':');
                        // Only '1' sets once; any other flag means the place stays after the enemy
                        // is beaten.
                        if (q.Length == 3) r.places.Add(new Place { scene = q[0], obj = q[1], once = q[2] == "1" });
                    }
                    recs[r.id] = r;
                } else if (f[0] == "F" && f.Length >= 4) {
                    var r = new Rec { id = f[1], name = f[2] };
                    foreach (var p in f[3].Split(';')) {
                        var q = p.Split(':');
                        // The third part of a fish place is ignored; once is always false.
                        if (q.Length == 3) r.places.Add(new Place { scene = q[0], obj = q[1], once = false });
                    }
                    fishRecs[r.id] = r;
                    // 選單上給這條魚看的說明，沒有這一欄就不放
                    if (f.Length >= 5 && f[4].Length > 0) fishHint[r.id] = f[4].TrimEnd('。');
                }
            }
            Logger.LogInfo("帶路資料：" + adj.Count + " 個場景、" + recs.Count + " 種怪、" + fishRecs.Count + " 種魚");
        } catch (Exception e) { Logger.LogError("讀不到 silkfinder_data.txt：" + e.Message); }
    }

    // 這個物件還在嗎——用遊戲存檔裡記的來判斷
    static bool Gone(string properScene, Place p) {
        try {
            // A once place is gone when its persistent bool is set; any place is gone when its
            // persistent int is -1. Any exception counts as not gone.
            if (p.once && SceneData.instance.PersistentBools.GetValueOrDefault(properScene, p.obj)) return true;
            // -1＝這個物件已經沒了
            return SceneData.instance.PersistentInts.GetValueOrDefault(properScene, p.obj) == -1;
        } catch { return false; }
    }

    // 這隻怪還留在哪些房間（同名場景列一次）
    List<string> RemainingScenes(Rec r) {
        // Each scene appears once even when several places in it remain, in data-file order. The
        // save lookup uses the save-file name when known and the data name otherwise.
        var left = new List<string>();
        foreach (var p in r.places) {
            string proper; properName.TryGetValue(p.scene, out proper);
            if (Gone(proper ?? p.scene, p)) continue;
            if (!left.Contains(p.scene)) left.Add(p.scene);
        }
        return left;
    }

    // BFS：從目前場景到「最近的目標場景」的路（含起點與終點）
    List<string> Route(string from, List<string> goals) {
        // Breadth-first search over adj, so the first goal dequeued is the fewest doors away. prev
        // both marks visited scenes and stores the back-links.
        var prev = new Dictionary<string, string>();
        prev[from] = null; var q = new Queue<string>(); q.Enqueue(from);
        while (q.Count > 0) {
            string s = q.Dequeue();
            // Callers never pass the current room as a goal, so a path found here always has at
            // least two entries.
            if (goals.Contains(s)) {
                var path = new List<string>(); string c = s;
                // Walks the back-links to from, whose entry is null, inserting at the front: a→b→c
                // gives [a, b, c].
                while (c != null) { path.Insert(0, c); c = prev[c]; }
                return path;
            }
            string[] ns;
            // Scenes missing from the graph are treated as dead ends.
            if (!adj.TryGetValue(s, out ns)) continue;
            foreach (var n in ns) if (!prev.ContainsKey(n)) { prev[n] = s; q.Enqueue(n); }
        }
        return null;   // 走不到（要用快速移動）
    }

    // F9 選的那一個。null＝不帶路
    string targetId = null;
    string navMsg;       // OnGUI 顯示的、以及紀錄檔記的
    string lastNavLog;   // 跟上一次一樣就不再寫
    NavProxy proxy;      // 把目標塞給尋寶儀

    /// <summary>
    /// Switching to a different target forgets visited fishing rooms. The proxy object is created
    /// once and kept across scene loads; its target is cleared before UpdateNav recomputes it.
    /// Passing null stops guidance.
    /// </summary>
    void SetTarget(string id) {
        if (id != targetId) fishVisited.Clear();
        targetId = id;
        navMsg = null;
        if (proxy == null) {
            GameObject go = new GameObject("SilkFinderNav");
            DontDestroyOnLoad(go);
            proxy = go.AddComponent<NavProxy>();
        }
        proxy.target = null;
        UpdateNav();
    }

    void UpdateNav() {
        if (targetId == null) {
            navMsg = null;
            if (proxy != null) proxy.target = null;
            return;
        }
        if (targetId.StartsWith(FishPrefix)) { UpdateFishNav(); return; }
        try {
            // rec is the live journal record that holds the kill counts. r is the data-file
            // record, and it is null for enemies with no place data.
            EnemyJournalRecord rec = EnemyJournalManager.GetRecord(targetId);
            Rec r; recs.TryGetValue(targetId, out r);
            // Species not yet killed keep their name hidden as ？？？.
            string name = rec == null ? targetId : rec.KillCount == 0 ? "？？？" : rec.DisplayName.ToString();
            // A full journal ends guidance. targetId is cleared, and the completion message shows
            // until the next scan sets navMsg to null.
            if (rec != null && rec.KillCount >= rec.KillsRequired) {
                navMsg = "帶路：" + name + " 打滿了！";
                targetId = null; proxy.target = null;
                return;
            }
            List<string> left = r == null ? new List<string>() : RemainingScenes(r);
            string cur = scene.ToLowerInvariant();
            Transform target = null, hidden = null, spot = null;
            string msg, doneHere = null;
            // In a room that still has data places, a live enemy comes first, then an inactive one
            // that isn't dead, then the nearest data object. If none exists, the room is dropped
            // from left and routing moves on to the next room.
            if (left.Contains(cur)) {
                target = NearestEnemy(targetId, false);
                if (target == null) {
                    hidden = NearestEnemy(targetId, true);
                    if (hidden == null) spot = PlaceObject(r, cur);
                    if (hidden == null && spot == null) { left.Remove(cur); doneHere = "這個房間的已經打倒了"; }
                }
            }
            if (target != null) msg = "帶路：" + name + " 就在這個房間";
            else if (spot != null) {
                target = spot;
                // The Maggots id gets its own instructions.
                msg = targetId == "Maggots"
                    ? "帶路：" + name + " 在這個房間的髒水裡\n把爆彈囊丟進水裡炸（泥蛆會附在身上，不能直接打）"
                    : "帶路：" + name + " 在這個房間（尋寶儀指的地方）";
            } else if (hidden != null) {
                target = hidden;
                msg = "帶路：" + name + " 在這個房間，但還沒出來\n（可能要走近、觸發機關，或劇情還沒到）";
            } else if (left.Count == 0) {
                msg = "帶路：" + name + "\n" + (doneHere ?? "") + (doneHere != null ? "\n" : "") + "其他地方沒有已知的位置了";
            } else {
                List<string> path = Route(cur, left);
                if (path == null) msg = "帶路：" + name + "\u3000從這裡找不到路（可能要先用快速移動）";
                else {
                    // path[0] is this room, path[1] is the next room whose door GateTo looks for,
                    // and the last entry is the nearest goal. path.Count - 1 is the number of
                    // doors: [a, b, c] reports 2 rooms.
                    string next = path[1], goal = path[path.Count - 1];
                    string goalZone, curZone;
                    zoneOf.TryGetValue(goal, out goalZone);
                    target = GateTo(next);
                    zoneOf.TryGetValue(cur, out curZone);
                    // {ARROW} marks where the arrow goes on the first line. The zone line says 'in
                    // zone' when start and goal share a non-empty zone; otherwise it reads 'from →
                    // to', using the goal scene name when the goal has no zone.
                    msg = "帶路：" + name + "{ARROW}\n" + (doneHere != null ? doneHere + "，帶你去下一個\n" : "")
                        + (!string.IsNullOrEmpty(curZone) && curZone == goalZone
                            ? "就在" + goalZone + "裡"
                            : (string.IsNullOrEmpty(curZone) ? "這裡" : curZone) + " → " + (string.IsNullOrEmpty(goalZone) ? goal : goalZone))
                        + "\n還有 " + (path.Count - 1) + " 個房間" + SubLine(cur, next, target) + AlongTheWay(path);
                }
            }
            proxy.target = target;
            // Set only when pointing at an enemy that has not appeared yet.
            proxy.allowInactive = hidden != null;
            if (target != null && HeroController.instance != null) {
                Vector2 dir = (Vector2)target.position - (Vector2)HeroController.instance.transform.position;
                // The arrow follows the larger axis of the hero-to-target vector, and ties go
                // horizontal: (−3, 5) gives ↑ and (4, −4) gives →.
                string arrow = "\u3000" + (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y) ? (dir.x < 0f ? "←" : "→") : (dir.y < 0f ? "↓" : "↑"));
                // Messages without the placeholder get the arrow at the very end.
                msg = msg.Contains("{ARROW}") ? msg.Replace("{ARROW}", arrow) : msg + arrow;
            }
            // Register is called on every update, whether or not a target was found.
            proxy.Register();
            string text = msg.Replace("{ARROW}", "");
            // The log key is the scene plus the first two message lines, so changes further down,
            // such as the list along the way, are not logged again. A new arrow direction on those
            // lines is.
            string key = scene + "|" + text.Split('\n')[0] + (text.Contains("\n") ? text.Split('\n')[1] : "");
            if (key != lastNavLog) {
                lastNavLog = key;
                Logger.LogInfo("  帶路 [" + scene + "] " + text.Replace("\n", "／"));
            }
            navMsg = text;
        } catch (Exception e) { Logger.LogError(e); }
    }

    // 魚：帶去還沒去過的釣點，到了就指水面
    void UpdateFishNav() {
        try {
            // Strips the fish: prefix to get the data id.
            string id = targetId.Substring(FishPrefix.Length);
            Rec r; fishRecs.TryGetValue(id, out r);
            string cur = scene.ToLowerInvariant();
            // A fish that is held or deposited ends guidance the same way a full journal does, and
            // resets the visited rooms.
            if (FishDeposited(id) || FishHeld(id) > 0) {
                navMsg = "帶路：釣到了！" + (r != null ? r.name : "") + "\n記得拿去給斯克拉奇";
                targetId = null; proxy.target = null; fishVisited.Clear();
                return;
            }
            var goals = new List<string>();
            bool here = false;
            // Goals are this fish's rooms other than the current one that have not been visited
            // yet. Standing in any listed room counts as a visit.
            if (r != null)
                foreach (Place p in r.places) {
                    if (p.scene == cur) here = true;
                    else if (!fishVisited.Contains(p.scene) && !goals.Contains(p.scene)) goals.Add(p.scene);
                }
            Transform target = null;
            string msg;
            if (here) {
                fishVisited.Add(cur);
                target = PlaceObject(r, cur);
                msg = "帶路：" + FishLabel(id) + "\n這個房間的水裡可以釣\n尋寶儀指的是釣點的水面\n沒釣到的話離開這間，會帶你去下一個釣點";
            } else if (goals.Count == 0) {
                // Once every room has been visited the set is cleared, so the next scan routes
                // through all of them again.
                msg = "帶路：" + FishLabel(id) + "\n釣點都帶你去過了，再從頭帶一次";
                fishVisited.Clear();
            } else {
                List<string> path = Route(cur, goals);
                if (path == null) msg = "帶路：" + FishLabel(id) + "\n從這裡找不到路（可能要先用快速移動）";
                else {
                    string next = path[1], goal = path[path.Count - 1];
                    string goalZone, curZone;
                    zoneOf.TryGetValue(goal, out goalZone);
                    zoneOf.TryGetValue(cur, out curZone);
                    target = GateTo(next);
                    msg = "帶路：" + FishLabel(id) + "{ARROW}\n"
                        + (!string.IsNullOrEmpty(curZone) && curZone == goalZone
                            ? "就在" + goalZone + "裡"
                            : (string.IsNullOrEmpty(curZone) ? "這裡" : curZone) + " → " + (string.IsNullOrEmpty(goalZone) ? goal : goalZone))
                        + "\n還有 " + (path.Count - 1) + " 個房間" + SubLine(cur, next, target);
                }
            }
            proxy.target = target;
            // Fishing spots are never hidden objects, so inactive ones are not allowed.
            proxy.allowInactive = false;
            if (target != null && HeroController.instance != null) {
                Vector2 dir = (Vector2)target.position - (Vector2)HeroController.instance.transform.position;
                string arrow = "\u3000" + (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y) ? (dir.x < 0f ? "←" : "→") : (dir.y < 0f ? "↓" : "↑"));
                // Without a placeholder the arrow goes at the end of the first line instead of
                // after the whole message: 'A\nB' becomes 'A' + arrow + '\nB'.
                int nl = msg.IndexOf('\n');
                msg = msg.Contains("{ARROW}") ? msg.Replace("{ARROW}", arrow)
                    : nl < 0 ? msg + arrow : msg.Substring(0, nl) + arrow + msg.Substring(nl);
            }
            msg = msg.Replace("{ARROW}", "");
            proxy.Register();
            // Only the first line is used in the log key here.
            string key = scene + "|" + msg.Split('\n')[0];
            if (key != lastNavLog) {
                lastNavLog = key;
                Logger.LogInfo("  帶路 [" + scene + "] " + msg.Replace("\n", "／"));
            }
            navMsg = msg;
        } catch (Exception e) { Logger.LogError(e); }
    }

    // 路上經過的房間裡，還有哪些沒打滿的怪（最多四個）
    string AlongTheWay(List<string> path) {
        // For each required enemy other than the target that is not full and has place data, finds
        // the first room along the path where it remains, from index 1 so the current room is
        // skipped. The room is labelled with its index, so path[2] is room 2. Matching uses the
        // record's asset name as the data id.
        var found = new List<string>();
        try {
            foreach (EnemyJournalRecord rec in EnemyJournalManager.GetRequiredEnemies()) {
                if (rec == null || rec.name == targetId || rec.KillCount >= rec.KillsRequired) continue;
                Rec r;
                if (!recs.TryGetValue(rec.name, out r)) continue;
                List<string> left = RemainingScenes(r);
                for (int i = 1; i < path.Count; i++)
                    if (left.Contains(path[i])) {
                        found.Add((rec.KillCount == 0 ? "？？？" : rec.DisplayName.ToString()) + "（第 " + i + " 個房間）");
                        break;
                    }
                // The check follows the add, so the list never grows past four.
                if (found.Count >= 4) break;
            }
        } catch (Exception e) { Logger.LogWarning("路上順便算不出來：" + e.Message); }
        return found.Count == 0 ? "" : "\n沿途可以找到：\n\u3000" + string.Join("\n\u3000", found.ToArray());
    }

    // 這個房間裡、資料上記的物件中離大黃蜂最近的那一個
    Transform PlaceObject(Rec rec, string cur) {
        // GameObject.Find only returns active objects, so disabled data objects are skipped. With
        // no hero every distance is 0 and the first match wins.
        if (rec == null) return null;
        HeroController hero = HeroController.instance;
        Transform best = null;
        float bestD = float.MaxValue;
        foreach (Place p in rec.places) {
            if (p.scene != cur) continue;
            GameObject go = GameObject.Find(p.obj);
            if (go == null) continue;
            float d = hero == null ? 0f : Vector2.Distance(go.transform.position, hero.transform.position);
            if (d < bestD) { bestD = d; best = go.transform; }
        }
        return best;
    }

    // 最近的那一隻；inactive＝找還沒出來（沒啟用、也沒死）的
    Transform NearestEnemy(string id, bool inactive) {
        Transform best = null;
        float bestD = float.MaxValue;
        HeroController hero = HeroController.instance;
        foreach (EnemyDeathEffects e in FindObjectsByType<EnemyDeathEffects>(
                inactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            if (e.gameObject.scene.name == null || !e.gameObject.scene.isLoaded) continue;   // 不在場景裡的（預製物）
            // The active search wants enabled components. The inactive search wants objects that
            // are inactive in the hierarchy and not flagged dead.
            if (!inactive && !e.isActiveAndEnabled) continue;
            if (inactive) {
                if (e.gameObject.activeInHierarchy) continue;
                HealthManager hm = e.GetComponent<HealthManager>();
                if (hm != null && IsDeadField != null && (bool)IsDeadField.GetValue(hm)) continue;
            }
            var rec = JournalField.GetValue(e) as EnemyJournalRecord;
            // Matches by the journal record's asset name, the same id used in the data file and on
            // the menu.
            if (rec == null || rec.name != id) continue;
            float d = hero == null ? 0f : Vector2.Distance(e.transform.position, hero.transform.position);
            if (d < bestD) { bestD = d; best = e.transform; }
        }
        return best;
    }

    // 泅海號要另外說：在船裡要選哪一站、或從這裡上船
    string SubLine(string cur, string next, Transform gate) {
        // Inside the submersible, the stop for the next room comes from SubStop, then from its
        // zone, then from the raw scene name. In the room leading to the submersible, the text
        // says to board there. Anywhere else it only warns when no exit door was found.
        if (cur == SubScene) {
            string stop;
            if (!SubStop.TryGetValue(next, out stop)) zoneOf.TryGetValue(next, out stop);
            return "\n在泅海號裡選「" + (string.IsNullOrEmpty(stop) ? next : stop) + "」";
        }
        if (next == SubScene) return "\n從這裡搭泅海號" + (gate == null ? "（找不到登船的地方）" : "");
        return gate == null ? "\n（這個房間找不到往下一個房間的出口）" : "";
    }

    // 往下一個房間的門
    Transform GateTo(string nextLower) {
        // Uses the first door whose destination matches, ignoring case. If none matches it returns
        // null, and the caller's message notes the missing exit.
        foreach (TransitionPoint tp in FindObjectsOfType<TransitionPoint>()) {
            string target = TargetSceneField == null ? null : TargetSceneField.GetValue(tp) as string;
            if (target != null && target.ToLowerInvariant() == nextLower) return tp.transform;
        }
        return null;
    }
}
