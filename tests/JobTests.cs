/*
 * One test a job, each a script the example host runs as a player would.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Drives the example host with text scripts of scene, entity, key, click and wait commands, then
/// checks what each show printed as split by Output.Shows, along with the log. The tests cover the
/// title panel, fonts, the room overlay, the game's own lights, the F9 menu and guidance. Scripts
/// are built by concatenation from the shared Journal, Pick and Down pieces, and shows are indexed
/// in the order the script calls them. Play.Run adds a return to the title, so a setting passes
/// from one run to the next only through a config folder handed in explicitly.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Each entry gives an id, a display name and two counts, which the overlay prints as 日誌 2／5
    /// for Crab; Old, at 5 of 5, never appears in the lists or menu asserted below.
    /// </summary>
    const string Journal = "journal Crab 沙蟹 2 5\njournal Shellwood 殼木精 0 3\njournal Old 老怪 5 5\n";

    [Fact]
    public void TitleScreenIconFadesWithTheVersionPanel()
    {
        // The first show is taken 0.1 s into the title screen and the second 0.6 s into a scene,
        // where the version text must be gone.
        string[] shows = Play.Run("title 0.5\nwait 0.1\nshow\nscene Bay_01\nwait 0.6\nshow").Shows();
        // The icon and the version label carry the same alpha in the first show, and that shared
        // alpha is what ties their fades together.
        Assert.Contains("texture [218,977 45x45] alpha 0.45: 64x64", shows[0]);
        Assert.Contains("alpha 0.45 font TrajanPro-Regular: SilkFinder 0.4.2", shows[0]);
        Assert.DoesNotContain("SilkFinder 0.4.2", shows[1]);
    }

    [Fact]
    public void TheGameFontIsTakenOnceLoaded()
    {
        // At first only Perpetua has loaded, so the log lists the fonts it found; after both game
        // fonts load, the show is drawn in NotoSerifTC-Medium.
        string output = Play.Run("font Perpetua\nscene Bay_01\npickup 鈴鐺 1 0\nwait 0.1\n"
            + "font ArialTC\nfont NotoSerifTC-Medium\nwait 1.6\nshow");
        Assert.Contains("還沒找到繁中字型，現在有的字型：Perpetua、Microsoft JhengHei", output);
        Assert.Contains("字型換成遊戲的：NotoSerifTC-Medium", output);
        Assert.Contains("font NotoSerifTC-Medium: 這裡還缺：", output.Shows()[0]);
        // ArialTC loaded on its own is accepted as the game font too.
        Assert.Contains("字型換成遊戲的：ArialTC", Play.Run("font ArialTC\nscene Bay_01\nwait 0.1"));
    }

    [Fact]
    public void RoomOverlayListsAndMarksWhatIsMissing()
    {
        // The room holds three Crabs, an unseen Shellwood, an Old that is already complete and a
        // pickup. The show at 1.4 s has no list yet, while the one 0.2 s later does. Taking the
        // pickup removes its row, and F8 hides the box.
        string output = Play.Run(Journal + "scene Bay_02\nenemy Crab 5 0\nenemy Crab 6 0\nenemy Crab 7 0\n"
            + "enemy Shellwood 3 3\nenemy Old 1 1\npickup 鈴鐺 -4 0\nwait 1.4\nshow\nwait 0.2\nshow\n"
            + "take 鈴鐺\nwait 2\nshow\nkey F8\nwait 0.1\nshow\nscene Bay_03\nwait 1.6");
        string[] shows = output.Shows();
        Assert.DoesNotContain("這裡還缺", shows[0]);
        Assert.Contains("這裡還缺：\n    沙蟹（日誌 2／5）\n    【沒見過】殼木精\n    可以撿：鈴鐺\ncursor", shows[1]);
        // Each Crab present gets its own tracker marker, so three enemies give three matches.
        Assert.Equal(3, Regex.Matches(shows[1], "tracker: FinderTarget Crab").Count);
        Assert.Contains("tracker: FinderTarget 鈴鐺", shows[1]);
        Assert.DoesNotContain("鈴鐺", shows[2]);
        Assert.DoesNotContain("box", shows[3]);
        Assert.Contains("[Bay_02] 沙蟹（日誌 2／5）、【沒見過】殼木精、可以撿：鈴鐺", output);
        Assert.Contains("尋寶儀距離設定：min=2 target=10 max=40", output);
        // Bay_03 holds nothing, so only the empty-room line is logged.
        Assert.Contains("[Bay_03] 這裡沒有缺的", output);
    }

    [Fact]
    public void TheGamesOwnLightsAreGroupedWithoutTheMarkers()
    {
        // The two Large Cocoon copies share one ×2 row, and the remasker light is read as a hidden
        // room. The unknown name keeps its raw text in brackets. The Crab's marker does not appear
        // in this block.
        string output = Play.Run("journal Crab 沙蟹 0 1\nscene Bay_01\nenemy Crab 5 0\nlight Large Cocoon (1) 3 5\n"
            + "light Large Cocoon (2) 3 6\nlight Secret Wall 1 1 remasker\nlight Odd Thing 2 2 7\nwait 1.6\nshow");
        Assert.Contains("尋寶儀其他的光（遊戲本來的）：\n    　嗜絲蟲的繭 ×2\n    　還沒發現的密室（找找假牆、能打破的牆）\n"
            + "    　還不知道是什麼（Odd Thing）\ncursor", output);
    }

    [Fact]
    public void F9MenuPicksRowsAndKeepsItsSettingAcrossStarts()
    {
        // Both runs share this folder, so the second run starts with the setting the first run
        // saved.
        string config = Directory.CreateTempSubdirectory().FullName;
        // The menu lists journal entries and the held fish by its fishing hint; Old, already
        // complete, and a ？？？（魚） placeholder stay out.
        string menu = Journal + "fish MudBug held\nscene Bay_01\nwait 0.1\nkey F9\nwait 0.1\n";
        // One row down from Crab is the unseen Shellwood. Picking it closes the menu, shows a ？？？
        // guidance box and hides the cursor. Pressing F9 again offers to cancel and shows the
        // cursor.
        string[] first = Play.Run(menu + "show\nkey DownArrow\nwait 0.1\nkey Return\nwait 0.1\nshow\n"
            + "key F9\nwait 0.1\nshow\nclick 900 650\nwait 0.1", config).Shows();
        Assert.Contains(": 沙蟹\n", first[0]);
        Assert.Contains("？？？（沒見過）", first[0]);
        Assert.Contains("0／3", first[0]);
        Assert.Contains("在海灣跟島上的水邊釣", first[0]);
        Assert.DoesNotContain("老怪", first[0]);
        Assert.DoesNotContain("？？？（魚）", first[0]);
        Assert.Contains("box [1516,30 388x172] alpha 1.00\nlabel [1528,38 364x156] alpha 1.00 font Microsoft JhengHei: 帶路：？？？", first[1]);
        Assert.Contains("cursor: visible=False", first[1]);
        Assert.Contains("取消帶路", first[2]);
        Assert.Contains("cursor: visible=True", first[2]);

        // In the second run the menu stays open after each click. The second click leaves no
        // guidance and the menu asking whom to find. F9 then closes the menu and hides the cursor.
        string[] again = Play.Run(menu + "click 900 495\nwait 0.1\nshow\nclick 900 480\nwait 0.1\nshow\n"
            + "key F9\nwait 0.1\nshow", config).Shows();
        Assert.Contains("選單保持開著", again[0]);
        Assert.Contains("海灣、島嶼　帶路中", again[0]);
        Assert.DoesNotContain("帶路", again[1]);
        Assert.Contains("要找誰？", again[1]);
        Assert.Contains("cursor: visible=False", again[2]);
    }

    /// <summary>
    /// Pick confirms the highlighted row and shows the result, and Down moves the highlight one
    /// row; both wait 0.1 before their key.
    /// </summary>
    const string Pick = "wait 0.1\nkey Return\nwait 0.1\nshow\n", Down = "wait 0.1\nkey DownArrow\n";

    [Fact]
    public void GuidanceLeadsThroughTheSubmersibleToADataPlace()
    {
        // From Bay_01 the route to the Maggots place runs through the submersible, so the proxy
        // sits on that door at x 20. In the raft room the dirty water at x 50 is reported at 38,
        // the same clamp the proxy rule test checks. Reaching 2 of 2 first shows completion and
        // then clears the guidance.
        string[] shows = Play.Run("journal Maggots 泥蛆 1 2\nscene Bay_01\ndoor Bay_Submersible 20 0\ndoor Bay_02 -20 0\nkey F9\n" + Pick
            + "scene Bay_Submersible\ndoor Bay_Raft 0 -30\nwait 1.6\nshow\nscene Bay_Raft\nobject Dirty Water 50 0\nwait 1.6\nshow\n"
            + "journal Maggots 泥蛆 2 2\nwait 2\nshow\nwait 2\nshow").Shows();
        Assert.Contains("帶路：泥蛆　→\n    海灣 → 木筏\n    還有 2 個房間\n    從這裡搭泅海號\ncursor", shows[0]);
        Assert.Contains("tracker: NavProxy SilkFinderNav at (20.00, 0.00) active", shows[0]);
        Assert.Contains("帶路：泥蛆　↓\n    泅海號 → 木筏\n    還有 1 個房間\n    在泅海號裡選「捕撈者木筏」", shows[1]);
        Assert.Contains("帶路：泥蛆 在這個房間的髒水裡\n    把爆彈囊丟進水裡炸（泥蛆會附在身上，不能直接打）　→", shows[2]);
        Assert.Contains("tracker: NavProxy SilkFinderNav at (38.00, 0.00) active", shows[2]);
        Assert.Contains("帶路：泥蛆 打滿了！\ncursor", shows[3]);
        Assert.DoesNotContain("帶路", shows[4]);
    }

    [Fact]
    public void GuidanceFindsTheEnemyHereOrTheWayToIt()
    {
        // Bay_02 has one inactive Crab and one dead Crab, so guidance aims at the inactive one
        // with a not-yet-out note until a live Crab appears. From Bay_01 the Shellwood lies two
        // rooms away with a Crab on the way. Saved data then removes the Bay_02 Crab and the
        // Shellwood nest in turn, and CaveBat has no route.
        string[] shows = Play.Run("journal Crab 沙蟹 2 5\njournal Shellwood 殼木精 1 3\njournal CaveBat 洞穴蝠 1 4\n"
            + "scene Bay_02\ndoor Bay_03 -20 0\nenemy Crab 30 1 inactive\nenemy Crab 2 1 dead\nkey F9\n" + Pick
            + "enemy Crab 4 -4\nwait 2\nshow\nscene Bay_01\ndoor Bay_02 -20 0\nkey F9\n" + Down + Pick
            + "saved Bay_02 Crab int -1\nwait 2\nshow\nsaved Bay_03 Shellwood Nest bool true\nwait 2\nshow\n"
            + "key F9\n" + Down + Down + Pick).Shows();
        Assert.Contains("帶路：沙蟹 在這個房間，但還沒出來\n    （可能要走近、觸發機關，或劇情還沒到）　→", shows[0]);
        Assert.Contains("tracker: NavProxy SilkFinderNav at (30.00, 1.00) active", shows[0]);
        Assert.Contains("帶路：沙蟹 就在這個房間　→", shows[1]);
        Assert.Contains("帶路：殼木精　←\n    就在海灣裡\n    還有 2 個房間\n    沿途可以找到：\n    　沙蟹（第 1 個房間）\ncursor", shows[2]);
        Assert.Contains("帶路：殼木精　←\n    就在海灣裡\n    還有 2 個房間\ncursor", shows[3]);
        Assert.Contains("帶路：殼木精\n    其他地方沒有已知的位置了", shows[4]);
        Assert.Contains("帶路：洞穴蝠　從這裡找不到路（可能要先用快速移動）", shows[5]);
    }

    [Fact]
    public void FishGuidanceVisitsEachFishingRoomUntilCaught()
    {
        // Fish guidance visits the fishing rooms in turn: first Bay_02 and its spot, then the
        // island through the submersible. Once Bay_Island has been entered, the log says the list
        // restarts and Bay_02 is offered again. Depositing the fish ends the guidance with a
        // reminder.
        string[] shows = Play.Run("scene Bay_01\ndoor Bay_02 -20 0\ndoor Bay_Submersible 20 0\nkey F9\n" + Pick
            + "scene Bay_02\nobject Fishing Spot 4 -3\nwait 1.6\nshow\nscene Bay_01\ndoor Bay_Submersible 20 0\nwait 1.6\nshow\n"
            + "scene Bay_Island\nwait 1.6\nscene Bay_01\nwait 1.6\nshow\nwait 2\nshow\nfish LanternBug deposited\nwait 2\nshow").Shows();
        Assert.Contains("帶路：在海灣跟島上的水邊釣　←\n    就在海灣裡\n    還有 1 個房間\ncursor", shows[0]);
        Assert.Contains("帶路：在海灣跟島上的水邊釣　→\n    這個房間的水裡可以釣", shows[1]);
        Assert.Contains("tracker: NavProxy SilkFinderNav at (4.00, -3.00) active", shows[1]);
        Assert.Contains("帶路：在海灣跟島上的水邊釣　→\n    海灣 → 島嶼\n    還有 2 個房間", shows[2]);
        Assert.Contains("釣點都帶你去過了，再從頭帶一次", shows[3]);
        Assert.Contains("就在海灣裡\n    還有 1 個房間", shows[4]);
        Assert.Contains("帶路：釣到了！燈籠蟲\n    記得拿去給斯克拉奇", shows[5]);
    }

    [Fact]
    public void BackAtTheTitleTheMenuAndTargetAreCleared()
    {
        // The menu is open when the title is reached; after that neither the menu nor a guidance
        // box returns, even in a new room.
        string[] shows = Play.Run(Journal + "scene Bay_01\npickup 鈴鐺 1 0\nwait 1.6\nkey F9\n" + Pick
            + "key F9\nwait 0.1\ntitle\nwait 0.1\nshow\nscene Bay_03\nwait 1.6\nshow").Shows();
        Assert.DoesNotContain("要找誰", shows[1]);
        Assert.DoesNotContain("box", shows[1]);
        Assert.DoesNotContain("box", shows[2]);
        Assert.Contains("cursor: visible=False", shows[2]);
    }
}
