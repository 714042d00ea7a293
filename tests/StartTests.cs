/*
 * The plug-in as the loader starts it: the shipped data file, the cursor patch, a missing file.
 */
using System;
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void AwakeLoadsTheDataFileAndTheMenuKeepsTheCursor()
    {
        string output = Play.Run("scene Bay_01\nkey F9\nwait 0.1\nscene Bay_02\nshow");
        Assert.Contains("[Info: SilkFinder] 帶路資料：8 個場景、4 種怪、2 種魚", output);
        // The room hides the cursor through InputHandler.SetCursorEnabled(false); the menu is open.
        Assert.Contains("cursor: visible=True lock=None", output);
        Assert.DoesNotContain("滑鼠修正裝不上", output);
    }

    [Fact]
    public void AMissingDataFileIsLoggedAndThePluginRunsOn()
    {
        string data = Path.Combine(AppContext.BaseDirectory, "silkfinder_data.txt");
        File.Move(data, data + ".away");
        try
        {
            string output = Play.Run("scene Bay_01\npickup 鈴鐺 1 0\nwait 2\nshow");
            Assert.Contains("[Error: SilkFinder] 讀不到 silkfinder_data.txt", output);
            Assert.Contains("可以撿：鈴鐺", output);
        }
        finally { File.Move(data + ".away", data); }
    }
}
