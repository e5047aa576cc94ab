/*
 * Tests the in-match controls and HUD: the pause menu and its settings, look sensitivity with and
 * without aiming, damage feedback, the kill feed and the ping readout. Every test starts inside a
 * hosted, started match, because this constructor runs StartMatch after GameTest has restarted the
 * game. Each test then drives the game with command strings through Run and checks named UI
 * objects, the static settings and scene components.
 */
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MatchTests : GameTest
{
    public MatchTests() => StartMatch();

    /// <summary>
    /// Heading of the forward vector about y in degrees, 0 along +z and positive toward +x; a
    /// forward of (1, 0, 1) gives 45.
    /// </summary>
    private static float Yaw(Transform t) => System.MathF.Atan2(t.forward.x, t.forward.z) * Mathf.Rad2Deg;

    private static GameObject LocalPlayer => Object.FindObjectsByType<NetworkObject>().Single(n => n.IsOwner).gameObject;

    [Fact]
    public void EscapeOpensThePauseMenuAndBlocksGameInput()
    {
        // MenuStateChanged is static, so the listener is removed again to keep it from outliving
        // this test.
        bool? opened = null;
        System.Action<bool> listener = open => opened = open;
        PauseMenuManager.MenuStateChanged += listener;
        Run("press Escape", "hold LeftButton", "wait 0.3", "release LeftButton");
        PauseMenuManager.MenuStateChanged -= listener;

        Assert.True(PauseMenuManager.IsMenuOpen);
        Assert.True(opened);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // A full magazine shows that holding fire did nothing while the menu was open.
        Assert.Equal("30 / 30", Text("Ammo"));

        Run("click Settings");
        Assert.NotNull(Find<Slider>("SensitivitySlider"));
        // The first Escape only closes the settings panel; the second closes the menu and locks
        // the cursor again.
        Run("press Escape");
        Assert.Null(Find<Slider>("SensitivitySlider"));
        Assert.True(PauseMenuManager.IsMenuOpen);
        Run("press Escape");
        Assert.False(PauseMenuManager.IsMenuOpen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Run("press Escape", "click Resume");
        Assert.False(PauseMenuManager.IsMenuOpen);
        Assert.Null(Find<Button>("Resume"));
    }

    [Fact]
    public void SensitivityIsClampedSavedAndReadAtTheNextStart()
    {
        Run("press Escape", "click Settings", "type SensitivityInput 5");
        // 5 is clamped to the top of the range, 1, and the field is rewritten with three decimals.
        Assert.Equal(1f, Settings.MouseSensitivity);
        Assert.Equal("1.000", Find<TMP_InputField>("SensitivityInput").text);

        Run("type SensitivityInput abc");
        Assert.Equal("1.000", Find<TMP_InputField>("SensitivityInput").text);

        Run("slide SensitivitySlider 0.001");
        Assert.Equal(0.01f, Settings.MouseSensitivity);

        // The restart reopens the same prefs file, so reading 0.4 back shows the value was written
        // there.
        Run("slide SensitivitySlider 0.4", "quit");
        Engine.Reset();
        PlayerPrefs.Open(PrefsPath);
        Program.Start();
        StartMatch();
        Assert.Equal(0.4f, Settings.MouseSensitivity);
    }

    [Fact]
    public void LookingTurnsBySensitivityTimesTheAimMultiplier()
    {
        Transform player = LocalPlayer.transform;
        Run("look 200 0");
        // 200 units of look give 30 degrees at the default settings; with aim held, the same 200
        // add only 15, reaching 45.
        Assert.Equal(30f, Yaw(player), 3);

        Run("hold RightButton", "wait 0.1", "look 200 0", "release RightButton");
        Assert.Equal(45f, Yaw(player), 3);
    }

    [Fact]
    public void DamageLowersTheHealthTextAndFlashesTheVolumeInProportion()
    {
        Volume volume = Find<Volume>("DamageVolume");
        LocalPlayer.GetComponent<Health>().TakeDamage(new DamageInfo { Damage = 10, AttackerClientId = 1 });
        float peak = 0f;
        // The weight is sampled over ten zero-length waits and the highest value kept, so the
        // check does not depend on which frame the flash peaks in.
        for (int i = 0; i < 10; i++)
        {
            Run("wait 0");
            peak = Mathf.Max(peak, volume.weight);
        }

        Assert.Equal("90", Text("Health"));
        Assert.Equal(0.4f, peak, 3);
        Run("wait 0.4");
        Assert.Equal(0f, volume.weight);
    }

    [Fact]
    public void SelfKillGoesToTheFeedWithoutAPopup()
    {
        // Client 0 is the host's own id in Netcode, so this damage is a self-kill.
        LocalPlayer.GetComponent<Health>().TakeDamage(new DamageInfo { Damage = 100, AttackerClientId = 0 });
        Run("wait 0");

        Assert.Equal("Player 0 → Player 0", Text("KillFeedEntry(Clone)"));
        Assert.Equal("", Text("Elimination"));
    }

    [Fact]
    public void PingShowsTheRoundTripTimeInItsColour()
    {
        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        (int delay, string text, Color colour)[] cases =
        {
            (30, "60 ms", new Color(0.4f, 1f, 0.4f)),
            (31, "62 ms", new Color(1f, 0.9f, 0.3f)),
            (61, "122 ms", new Color(1f, 0.4f, 0.4f))
        };
        foreach (var c in cases)
        {
            // The readout is twice the simulated delay: 30 gives 60 ms in green, 31 gives 62 ms in
            // yellow and 61 gives 122 ms in red.
            transport.SetDebugSimulatorParameters(c.delay, 0, 0);
            Run("wait 1");
            Assert.Equal(c.text, Text("Ping"));
            Assert.Equal(c.colour, Find<TMP_Text>("Ping").color);
        }
    }
}
