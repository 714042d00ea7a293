/*
 * Runs a script through the example host, as a player would, and returns what it printed. Each
 * run starts the game anew with its own config folder, and ends on the title screen so that the
 * plug-in's static menu flag is cleared for the next test.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static string Run(string script, string configDir = null)
    {
        Paths.ConfigPath = configDir ?? Directory.CreateTempSubdirectory().FullName;
        TextWriter old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { new Host().Run(new StringReader(script + "\ntitle\nwait 0.1")); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }

    public static SilkFinder Plugin => UnityEngine.Object.FindObjectOfType<SilkFinder>();

    public static object Call(object on, string method, params object[] args) =>
        (on as Type ?? on.GetType()).GetMethod(method, Any).Invoke(on is Type ? null : on, args);

    public static object Get(object on, string field) => on.GetType().GetField(field, Any).GetValue(on);
}

static class Output
{
    /// <summary>What each show printed, with the log lines that followed it.</summary>
    public static string[] Shows(this string output) => output.Split("-- drawn at ")[1..];
}
