/*
 * The example host: does the part of the game and its loader. It loads the SilkFinder plug-in
 * from its dll onto a GameObject kept across scene loads, as BepInEx does, creates what the game
 * always has (GameManager, InputHandler, one TreasureTracker), then reads commands one a line
 * from a script and lays out rooms, runs frames at 60 per second, presses keys, clicks, and
 * prints what was drawn. The plug-in's log lines go to the console as they come.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public class Host
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>
    /// The tracker's list is static, so GetValue takes null as its target; Engine.Reset does not
    /// empty it, so the constructor must.
    /// </summary>
    static IList TrackerItems => (IList)typeof(TreasureTracker).GetField("_activeItems", Any).GetValue(null);

    public static void Main(string[] args) =>
        new Host().Run(args.Length > 0 ? File.OpenText(args[0]) : Console.In);

    // A new start of the game: the engine, the game's save data and the tracker are empty.
    public Host()
    {
        // Reset comes first because it forgets every object made before it; the two save-data
        // instances are static too, and they are replaced so that nothing saved before this start
        // carries over.
        Engine.Reset();
        TrackerItems.Clear();
        SceneData.instance = new SceneData();
        PlayerData.instance = new PlayerData();
        var game = new GameObject("GameManager");
        UnityEngine.Object.DontDestroyOnLoad(game);
        game.AddComponent<GameManager>();
        game.AddComponent<InputHandler>();
        var tracker = game.AddComponent<TreasureTracker>();
        tracker.minDistance = 2f; tracker.targetDistance = 10f; tracker.maxDistance = 40f;

        // As the loader does: the plug-in class from its dll, on an object that outlives scenes.
        Assembly dll = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "SilkFinder.dll"));
        Type plugin = dll.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        // Adding the component to an active object runs the plug-in's Awake and OnEnable, where it
        // has them, at once and before the script is read.
        manager.AddComponent(plugin);
    }

    /// <summary>
    /// Finds the field by name on the runtime type, private ones included; a wrong name makes
    /// GetField give null, and the line then fails.
    /// </summary>
    static void Set(object o, string field, object value) => o.GetType().GetField(field, Any).SetValue(o, value);
    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    // The last two words are X and Y; the words before them are the name.
    static GameObject Place(List<string> a)
    {
        // "Crawler 5 0" gives an object named Crawler at (5, 0, 0). Two words give an empty name,
        // and fewer make the index throw, which is reported as too few words. The object joins the
        // active scene, so the next scene load destroys it.
        var go = new GameObject(string.Join(" ", a.Take(a.Count - 2)));
        go.transform.position = new Vector3(F(a[a.Count - 2]), F(a[a.Count - 1]), 0f);
        return go;
    }

    static EnemyJournalRecord Record(string id) => Resources.FindObjectsOfTypeAll<EnemyJournalRecord>().FirstOrDefault(r => r.name == id);

    public void Run(TextReader script)
    {
        string line;
        // n counts blank and comment lines too, so a reported number is the script's own line
        // number.
        for (int n = 1; (line = script.ReadLine()) != null; n++)
        {
            // Everything from the first # on is dropped, then spaces split the words: "hero 3 4  #
            // start" gives hero, 3, 4.
            var a = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (a.Count == 0) continue;
            string cmd = a[0]; a.RemoveAt(0);
            // A failing line is reported and the script goes on; ArgumentOutOfRangeException means
            // a word was read past the end of the list.
            try { Do(cmd, a); }
            catch (Exception e) { Console.WriteLine("line " + n + ": " + (e is ArgumentOutOfRangeException ? "too few words" : e.Message)); }
        }
    }

    void Do(string cmd, List<string> a)
    {
        switch (cmd)
        {
            case "title":
                // The title objects are made after the load, so they belong to Menu_Title, and the
                // next scene load destroys the panel and its children with it.
                Engine.LoadScene("Menu_Title");
                var panel = new GameObject("Panel");
                panel.AddComponent<CanvasGroup>().alpha = a.Count > 0 ? F(a[0]) : 1f;
                var version = new GameObject("Version");
                version.transform.parent = panel.transform;
                version.AddComponent<SetVersionNumber>();
                var text = new GameObject("Text");
                text.transform.parent = version.transform;
                text.AddComponent<UnityEngine.UI.Text>().font = new Font("TrajanPro-Regular");
                break;
            case "scene":
                Engine.LoadScene(a[0]);
                new GameObject("Hero").AddComponent<HeroController>();
                UnityEngine.Object.FindObjectOfType<InputHandler>().SetCursorEnabled(false);
                break;
            case "hero":
                HeroController.instance.transform.position = new Vector3(F(a[0]), F(a[1]), 0f);
                break;
            case "journal":
                // A new record registers itself with the engine, so Record and later lines find
                // it. Scene loads destroy only game objects, so they keep it.
                var rec = Record(a[0]) ?? new EnemyJournalRecord { name = a[0] };
                rec.DisplayName = a[1]; rec.KillCount = int.Parse(a[2]); rec.KillsRequired = int.Parse(a[3]);
                break;
            case "enemy":
                // A last word of inactive or dead is taken off first: "Crawler 5 0 dead" places a
                // Crawler at (5, 0) with isDead set and then deactivates it.
                string state = a[a.Count - 1] == "inactive" || a[a.Count - 1] == "dead" ? a[a.Count - 1] : null;
                if (state != null) a.RemoveAt(a.Count - 1);
                var foe = Record(a[0]) ?? throw new Exception("no journal record " + a[0]);
                var enemy = Place(a);
                Set(enemy.AddComponent<EnemyDeathEffects>(), "journalRecord", foe);
                Set(enemy.AddComponent<HealthManager>(), "isDead", state == "dead");
                if (state != null) enemy.SetActive(false);
                break;
            case "pickup":
                var item = new SavedItem { name = a[0] };
                Set(item, "popupName", a[0]);
                var pickup = Place(a).AddComponent<CollectableItemPickup>();
                Set(pickup, "item", item);
                Set(pickup, "spriteRenderer", pickup.gameObject.AddComponent<SpriteRenderer>());
                break;
            case "take":
                (GameObject.Find(a[0]) ?? throw new Exception("no pickup " + a[0])).GetComponent<SpriteRenderer>().enabled = false;
                break;
            case "door":
                Place(a).AddComponent<TransitionPoint>().targetScene = a[0];
                break;
            case "object":
                Place(a);
                break;
            case "light":
                bool remasker = a[a.Count - 1] == "remasker";
                if (remasker) a.RemoveAt(a.Count - 1);
                var light = Place(a);
                light.AddComponent<TrackerLight>();
                if (remasker) light.AddComponent<Remasker>();
                break;
            case "saved":
                // For "saved Town Gate Lever bool true", a holds five words: the scene Town, the
                // id Gate Lever from the words between, then the type bool and the value true.
                string id = string.Join(" ", a.Skip(1).Take(a.Count - 3));
                if (a[a.Count - 2] == "bool") SceneData.instance.PersistentBools.SetValue(a[0], id, bool.Parse(a[a.Count - 1]));
                else if (a[a.Count - 2] == "int") SceneData.instance.PersistentInts.SetValue(a[0], id, int.Parse(a[a.Count - 1]));
                else throw new Exception("bool or int, not " + a[a.Count - 2]);
                break;
            case "fish":
                if (a[1] == "held") PlayerData.instance.Collectables.GetData(a[0]).Amount = 1;
                else if (a[1] == "deposited") PlayerData.instance.ReelbugsDeposited.GetData(a[0]).IsDeposited = true;
                else throw new Exception("held or deposited, not " + a[1]);
                break;
            case "font":
                new Font(string.Join(" ", a));
                break;
            case "key":
                // Enum.Parse is case-sensitive and throws on an unknown name; the key only shows
                // in Input.GetKeyDown during the next frame, so a wait must follow it.
                Engine.PressKey(Enum.Parse<KeyCode>(a[0]));
                break;
            case "click":
                Engine.Click(F(a[0]), F(a[1]));
                break;
            case "wait":
                // Seconds become frames at 60 a second, never fewer than one: 0.5 runs 30 frames,
                // and 0.001 rounds to 0 but still runs one.
                for (int i = Math.Max(1, (int)Math.Round(F(a[0]) * 60)); i > 0; i--) Engine.Frame();
                break;
            case "show":
                Show();
                break;
            default:
                throw new Exception("unknown command " + cmd);
        }
    }

    // The glow draws each text several times; of a run of the same text only the last is printed.
    static void Show()
    {
        Console.WriteLine("-- drawn at " + Time.unscaledTime.ToString("0.00") + " s --");
        var drawn = Engine.drawn;
        for (int i = 0; i < drawn.Count; i++)
        {
            Drawn d = drawn[i];
            // An entry is skipped when the next one has the same kind and the same non-empty text:
            // labels Hi, Hi, Hi, Bye print the last Hi and then Bye, while entries with empty text
            // all print.
            if (i + 1 < drawn.Count && drawn[i + 1].kind == d.kind && drawn[i + 1].text == d.text && d.text != "") continue;
            Console.WriteLine(d.kind + " [" + d.rect.x.ToString("0") + "," + d.rect.y.ToString("0") + " " + d.rect.width.ToString("0") + "x"
                + d.rect.height.ToString("0") + "] alpha " + d.alpha.ToString("0.00") + (d.font != null ? " font " + d.font : "")
                + (d.text != "" ? ": " + d.text.Replace("\n", "\n    ") : ""));
        }
        Console.WriteLine("cursor: visible=" + Cursor.visible + " lock=" + Cursor.lockState);
        foreach (ITreasureTrackerItem t in TrackerItems)
            Console.WriteLine("tracker: " + t.GetType().Name + " " + ((Component)t).name + " at " + t.TrackingPosition + (t.IsTrackingActive ? " active" : " inactive"));
    }
}
