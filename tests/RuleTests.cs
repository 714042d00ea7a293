/*
 * The rules the jobs rest on: the data file's parsing, the route, the save data, the tracker
 * proxy, the arrow and the light names.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the rules apart from the overlay by starting the host on Bay_01 and reaching the
/// plug-in's private members through Play.Call and Play.Get. It covers parsing of S, R and F data
/// lines, the shortest route, the save-data filter, NavProxy's clamp and activity, the choice of
/// arrow and BaseName.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Unlike Play.Run, this adds no return to the title, so the plug-in is still in a room when
    /// its fields are read.
    /// </summary>
    static SilkFinder Start() { new Host().Run(new StringReader("scene Bay_01")); return Play.Plugin; }

    [Fact]
    public void LoadDataSkipsShortLinesAndBadPlaces()
    {
        SilkFinder plugin = Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        // An S line needs a scene, two fields and a comma list of neighbours, so a keeps b and c,
        // b keeps none, and the short line is dropped. R places are scene:object:flag with 1 read
        // as once; bad and b:o3 are skipped, and R|Z|W, with no places, is dropped.
        File.WriteAllLines(Path.Combine(dir, "silkfinder_data.txt"), new[] {
            "S|a|A|z|b,c", "S|b|B|z|", "S|short|X", "R|X|Y|a:o1:1;a:o2:0;bad;b:o3", "R|Z|W",
            "F|F1|魚|a:s:1|說明。", "F|F2|魚2|b:s:0" });
        // LoadData reads the file beside Info.Location, so moving the location into the temp
        // folder makes it read these lines.
        plugin.Info.Location = Path.Combine(dir, "SilkFinder.dll");
        Play.Call(plugin, "LoadData");
        var adj = (Dictionary<string, string[]>)Play.Get(plugin, "adj");
        Assert.Equal(new[] { "b", "c" }, adj["a"]);
        Assert.Empty(adj["b"]);
        Assert.False(adj.ContainsKey("short"));
        var recs = (IDictionary)Play.Get(plugin, "recs");
        Assert.False(recs.Contains("Z"));
        var places = ((IList)Play.Get(recs["X"], "places")).Cast<object>().Select(p => Play.Get(p, "obj") + ":" + Play.Get(p, "once"));
        Assert.Equal(new[] { "o1:True", "o2:False" }, places);
        var fish = (IDictionary)Play.Get(plugin, "fishRecs");
        // A fish place is read as not once even though its flag is 1, and the hint loses its
        // trailing full stop.
        Assert.Equal(false, Play.Get(((IList)Play.Get(fish["F1"], "places"))[0], "once"));
        var hints = (Dictionary<string, string>)Play.Get(plugin, "fishHint");
        Assert.Equal("說明", hints["F1"]);
        Assert.True(fish.Contains("F2") && !hints.ContainsKey("F2"));
    }

    [Fact]
    public void RouteTakesTheFewestDoorsOrNone()
    {
        SilkFinder plugin = Start();
        // Route lists scenes from the start, inclusive, to a goal. Here it reaches bay_03 two
        // doors away rather than bay_island_02, and returns null when a goal or the start is
        // cave_01.
        List<string> Route(string from, params string[] goals) => (List<string>)Play.Call(plugin, "Route", from, goals.ToList());
        Assert.Equal(new[] { "bay_01", "bay_02", "bay_03" }, Route("bay_01", "bay_island_02", "bay_03"));
        Assert.Equal(new[] { "bay_02", "bay_01", "bay_submersible", "bay_raft" }, Route("bay_02", "bay_raft"));
        Assert.Null(Route("bay_01", "cave_01"));
        Assert.Null(Route("cave_01", "bay_01"));
    }

    [Fact]
    public void RemainingScenesSkipPlacesGoneInTheSaveData()
    {
        SilkFinder plugin = Start();
        var recs = (IDictionary)Play.Get(plugin, "recs");
        List<string> Left(string id) => (List<string>)Play.Call(plugin, "RemainingScenes", recs[id]);
        // A save entry counts only when it names a once place under the scene's own casing. The
        // bool on Bay_02 and the lower-case int both leave their scenes in the list, until the key
        // Bay_Island_02 removes that scene.
        SceneData.instance.PersistentBools.SetValue("Bay_02", "Crab", true);   // not a once place
        SceneData.instance.PersistentInts.SetValue("bay_island_02", "Crab", -1);   // not the save's name
        Assert.Equal(new[] { "bay_02", "bay_island_02" }, Left("Crab"));
        SceneData.instance.PersistentInts.SetValue("Bay_Island_02", "Crab", -1);
        Assert.Equal(new[] { "bay_02" }, Left("Crab"));
        SceneData.instance.PersistentBools.SetValue("Bay_03", "Shellwood Nest", true);
        Assert.Empty(Left("Shellwood"));
    }

    [Fact]
    public void NavProxyClampsTheDistanceItReports()
    {
        Start();
        var target = new GameObject("Target");
        var proxy = new GameObject("Proxy").AddComponent<NavProxy>();
        proxy.transform.position = new Vector3(1f, 2f, 0f);
        // Without a target, the proxy reports its own position.
        Assert.Equal(2f, proxy.TrackingPosition.y);
        proxy.target = target.transform;
        // With the proxy at y 2, a target at 5 is reported at 5, one at 9.5 at 10, and one at 50
        // at 38.
        foreach (var (at, seen) in new[] { (5f, 5f), (9.5f, 10f), (50f, 38f) })
        {
            target.transform.position = new Vector3(0f, at, 0f);
            Assert.Equal(seen, proxy.TrackingPosition.y, 3);
        }
        // An inactive target stops tracking unless allowInactive is set.
        target.SetActive(false);
        Assert.False(proxy.IsTrackingActive);
        proxy.allowInactive = true;
        Assert.True(proxy.IsTrackingActive);
    }

    [Fact]
    public void TheArrowFollowsTheLargerAxis()
    {
        // The Crab is at (4,-4). From (7,-9) the y gap of 5 beats the x gap of 3, giving ↑; from
        // (4,0) only y differs, giving ↓; from (10,-4) only x differs, giving ←.
        string[] shows = Play.Run("journal Crab 沙蟹 1 5\nscene Bay_02\nenemy Crab 4 -4\nkey F9\nwait 0.1\nkey Return\nwait 0.1\nshow\n"
            + "hero 7 -9\nwait 2\nshow\nhero 4 0\nwait 2\nshow\nhero 10 -4\nwait 2\nshow").Shows();
        string[] arrows = shows.Select(s => s.Split("就在這個房間　")[1].Substring(0, 1)).ToArray();
        Assert.Equal(new[] { "→", "↑", "↓", "←" }, arrows);
    }

    [Fact]
    public void BaseNameDropsCopyNumbers()
    {
        // A trailing (n) and a trailing spaced number are both dropped, so Thing 2 (3) becomes
        // Thing, while Foe12 stays as it is.
        string Base(string n) => (string)Play.Call(typeof(SilkFinder), "BaseName", n);
        Assert.Equal("Large Cocoon", Base("Large Cocoon (1)"));
        Assert.Equal("Foe", Base("Foe 12"));
        Assert.Equal("Thing", Base("Thing 2 (3)"));
        Assert.Equal("Foe12", Base("Foe12"));
    }
}
