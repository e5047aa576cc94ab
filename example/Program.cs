// The start: registers the scenes, loads MainMenu and runs the frames, turning typed commands into
// the player's clicks and keys. It ends at the end of its input or when the game quits.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Each Tick advances the clock by this much, so 60 Ticks make one second of game time.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    public static void Main()
    {
        PlayerPrefs.Open(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.prefs"));
        Start();
        string line;
        // HasQuit is checked before each read, so once it is set no further line is read.
        while (!Application.HasQuit && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        // The scene loads at the end of the first frame and starts in the second.
        Engine.Tick(FrameTime);
        Engine.Tick(FrameTime);
    }

    /// <summary>Runs one typed command, then at least one frame.</summary>
    public static void Execute(string line)
    {
        // Empty entries are dropped, so runs of spaces separate words like a single space, and a
        // blank line yields no words at all.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // The second word, or an empty name when there is none; look and wait read their second
        // word as a number instead.
        string name = words.ElementAtOrDefault(1) ?? "";
        // Invariant culture makes "0.5" parse the same under any locale.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "click":
                Button button = Find<Button>(name);
                // A button that exists but is not interactable is reported rather than clicked; a
                // missing one was already reported by Find.
                if (button != null && button.interactable) button.onClick.Invoke();
                else if (button != null) Console.WriteLine(name + " is not interactable");
                break;
            case "type":
                TMP_InputField field = Find<TMP_InputField>(name);
                if (field == null) break;
                // Words after the field name are joined with single spaces, so "type JoinCode AB
                // CD" enters "AB CD".
                field.text = string.Join(' ', words.Skip(2));
                // Raises onEndEdit with the new text, as if the player had finished editing the
                // field.
                field.onEndEdit.Invoke(field.text);
                break;
            case "slide":
                Slider slider = Find<Slider>(name);
                if (slider != null) slider.value = Number(2);
                break;
            case "press":
                // The key is held for one Tick of its own and released before the closing Tick
                // below.
                ButtonControl key = Control(name);
                key?.Press();
                Engine.Tick(FrameTime);
                key?.Release();
                break;
            case "hold":
                // Stays down across later commands until a matching release.
                Control(name)?.Press();
                break;
            case "release":
                Control(name)?.Release();
                break;
            case "look":
                Mouse.current.delta.Set(new Vector2(Number(1), Number(2)));
                break;
            case "wait":
                // Counting from 1 leaves the last frame to the closing Tick: "wait 0.5" rounds to
                // 30 frames, 29 here and one below, and "wait 0" still runs that one.
                for (int i = 1; i < Mathf.RoundToInt(Number(1) / FrameTime); i++) Engine.Tick(FrameTime);
                break;
            case "connect":
                NetworkManager.Singleton.ConnectClient(new Vector3(Number(1), Number(2), Number(3)));
                break;
            case "show":
                Show();
                break;
            case "quit":
                Application.Quit();
                // Returns before the closing Tick, so quitting runs no frame.
                return;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                // An unknown command runs no frame.
                return;
        }
        // Every other command ends with one frame, so Update sees what it changed.
        Engine.Tick(FrameTime);
    }

    /// <summary>
    /// Searches components on active objects only; with several of the same name the first found
    /// wins, and finding none prints a message and gives null.
    /// </summary>
    private static T Find<T>(string name) where T : Component
    {
        T found = Object.FindObjectsByType<T>().FirstOrDefault(c => c.name == name);
        if (found == null) Console.WriteLine($"No active {typeof(T).Name} named {name}");
        return found;
    }

    private static ButtonControl Control(string name)
    {
        // Names match case-insensitively; only these nine controls exist, and any other name
        // prints a message and gives null, which callers skip with ?.
        switch (name.ToLowerInvariant())
        {
            case "escape": return Keyboard.current.escapeKey;
            case "w": return Keyboard.current.wKey;
            case "a": return Keyboard.current.aKey;
            case "s": return Keyboard.current.sKey;
            case "d": return Keyboard.current.dKey;
            case "r": return Keyboard.current.rKey;
            case "2": return Keyboard.current.digit2Key;
            case "leftbutton": return Mouse.current.leftButton;
            case "rightbutton": return Mouse.current.rightButton;
            default:
                Console.WriteLine("Unknown control: " + name);
                return null;
        }
    }

    private static void Show()
    {
        foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>())
        {
            Color c = text.color;
            // Colour is printed as RRGGBBAA hex with each channel truncated: (1, 0.5, 0, 1) gives
            // #FF7F00FF.
            Console.WriteLine($"{text.name}: {text.text.TrimEnd().Replace("\n", " | ")}  #{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}{(int)(c.a * 255):X2}");
        }
        foreach (TMP_InputField field in Object.FindObjectsByType<TMP_InputField>()) Console.WriteLine($"{field.name}: {field.text}");
        foreach (Slider slider in Object.FindObjectsByType<Slider>()) Console.WriteLine($"{slider.name}: {slider.value.ToString("F3", CultureInfo.InvariantCulture)}");
        Console.WriteLine($"Cursor: {Cursor.lockState}, visible {Cursor.visible}");
        Console.WriteLine($"Clipboard: {GUIUtility.systemCopyBuffer}");
    }
}
