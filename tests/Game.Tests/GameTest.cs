using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game afresh as the start does, with its own prefs file and the console captured.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected readonly string PrefsPath = Path.GetTempFileName();

    protected GameTest()
    {
        Console.SetOut(Log);
        Engine.Reset();
        Application.HasQuit = false;
        PlayerPrefs.Open(PrefsPath);
        Program.Start();
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        File.Delete(PrefsPath);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Program.Execute(command);
    }

    protected static string Text(string name) => Object.FindObjectsByType<TMP_Text>().FirstOrDefault(t => t.name == name)?.text;

    protected static T Find<T>(string name) where T : Component => Object.FindObjectsByType<T>().FirstOrDefault(c => c.name == name);

    /// <summary>Hosts from the menu and starts the match.</summary>
    protected static void StartMatch() => Run("click Create", "click Start", "wait 0.1");
}
