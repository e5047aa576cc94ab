/*
 * Tests for the weapons. Each test runs on a freshly started match. It drives the local player
 * with scripted input through Run, adds remote clients at chosen positions, then checks HUD text,
 * named scene objects, Health values and the log text. xUnit builds a new instance for every test,
 * so the constructor starts a separate match each time.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WeaponTests : GameTest
{
    private readonly GameObject me;

    public WeaponTests()
    {
        StartMatch();
        // Single throws unless exactly one NetworkObject is owned, so after StartMatch the local
        // player must be the only owned object.
        me = Object.FindObjectsByType<NetworkObject>().Single(n => n.IsOwner).gameObject;
    }

    /// <summary>
    /// Connects a client placed at (x, 0, z) and hands back its Health, so tests can read or damage
    /// that player directly.
    /// </summary>
    private static Health Remote(float x, float z) =>
        NetworkManager.Singleton.ConnectClient(new Vector3(x, 0f, z)).GetComponent<Health>();

    /// <summary>
    /// Names must match exactly, including the "(Clone)" suffix Unity gives instantiated copies.
    /// FindObjectsByType skips inactive objects by default, so hidden or disabled objects count as
    /// absent.
    /// </summary>
    private static GameObject[] Active(string name) => Object.FindObjectsByType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray();

    private Transform ViewModelParent => me.GetComponent<WeaponManager>().ViewModelParent;

    [Fact]
    public void RifleFiresWhileHeldAndHitsTheRemotePlayer()
    {
        Health remote = Remote(0f, 10f);
        Run("press LeftButton");
        Assert.NotEmpty(Active("Tracer(Clone)"));
        Assert.NotEmpty(Active("Rifle Muzzle Flash(Clone)"));
        Assert.Contains("Sound: Rifle fire at volume", Log.ToString());

        // One shot from the press plus two more during the 0.15 s hold: 30 − 3 leaves "27 / 30".
        Run("wait 0.2", "hold LeftButton", "wait 0.15", "release LeftButton");
        Assert.Equal("27 / 30", Text("Ammo"));
        Assert.Equal(40, remote.CurrentHealth.Value);
        Assert.Equal("x", Text("Hitmarker"));
        Assert.Contains("Sound: hit at", Log.ToString());

        // After 0.4 s more, both the hitmarker and the muzzle flash must be gone.
        Run("wait 0.4");
        Assert.Null(Text("Hitmarker"));
        Assert.Empty(Active("Rifle Muzzle Flash(Clone)"));
    }

    [Fact]
    public void SniperFiresOncePerPress()
    {
        Health remote = Remote(0f, 10f);
        // Holding for 1.5 s still spends one round, 5 − 1 = 4, so the sniper needs a fresh press
        // for each shot.
        Run("press 2", "hold LeftButton", "wait 1.5", "release LeftButton");

        Assert.Equal("4 / 5", Text("Ammo"));
        Assert.Equal(40, remote.CurrentHealth.Value);
    }

    [Fact]
    public void WallHitLeavesADecalFacingOut()
    {
        // Turning by 600 faces a wall. The decal sits at x 9.5 with its forward pointing along −x.
        Run("look 600 0", "press LeftButton");

        Transform decal = Active("BulletDecal(Clone)").Single().transform;
        Assert.Equal(9.5f, decal.position.x, 3);
        Assert.Equal(-1f, decal.forward.x, 3);
    }

    [Fact]
    public void HeadshotKillFillsTheFeedAndThePopup()
    {
        Health remote = Remote(0f, 10f);
        // "press 2" selects the sniper, and "look 0 10" lifts the aim onto the head of the player
        // standing 10 units ahead.
        Run("press 2", "look 0 10", "press LeftButton");

        Assert.Equal(0, remote.CurrentHealth.Value);
        Assert.Equal("Player 0 → Player 1 <color=#ff5050>[HEADSHOT]</color>", Text("KillFeedEntry(Clone)"));
        Assert.Equal("ELIMINATED PLAYER 1 (HEADSHOT)", Text("Elimination"));
        Assert.Contains("Sound: headshot", Log.ToString());

        // Kill-feed entries are gone after 4 s.
        Run("wait 4");
        Assert.Null(Text("KillFeedEntry(Clone)"));
    }

    [Fact]
    public void KillFeedKeepsAtMostItsMaximum()
    {
        for (int i = 0; i < 7; i++)
        {
            Remote(i, 20f).TakeDamage(new DamageInfo { Damage = 200, AttackerClientId = 0 });
        }
        // "wait 0" runs the queued frame so the seven kills reach the feed before it is counted.
        Run("wait 0");

        Assert.Equal(5, Active("KillFeedEntry(Clone)").Length);
    }

    [Fact]
    public void DamageStopsAtZeroAndNotOnceDead()
    {
        Health remote = Remote(0f, 10f);
        int deaths = 0;
        remote.OnDied += () => deaths++;
        // The second hit lands after death. Health stays at 0 and OnDied fires only once.
        remote.TakeDamage(new DamageInfo { Damage = 150 });
        remote.TakeDamage(new DamageInfo { Damage = 10 });

        Assert.Equal(0, remote.CurrentHealth.Value);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void ReloadTakesItsTimeAndEmptyMagazinesReloadByThemselves()
    {
        // R with a full magazine must not start a reload.
        Run("press R");
        Assert.DoesNotContain("Rifle reload", Log.ToString());

        // The magazine is still at 29 after 1.4 s and full after 1.6 s, so the reload ends between
        // those times.
        Run("press LeftButton", "press R", "wait 1.4");
        Assert.Equal("29 / 30", Text("Ammo"));
        Run("wait 0.2");
        Assert.Equal("30 / 30", Text("Ammo"));

        // Holding for 3.1 s empties the magazine. The reload starts without R and is done within
        // 1.7 s of release.
        Run("hold LeftButton", "wait 3.1");
        Assert.Equal("0 / 30", Text("Ammo"));
        Run("release LeftButton", "wait 1.7");
        Assert.Equal("30 / 30", Text("Ammo"));
    }

    [Fact]
    public void AimingZoomsAndAScopeReplacesTheCrosshair()
    {
        Camera[] cameras = me.GetComponentsInChildren<Camera>();
        Run("hold RightButton", "wait 1");
        // cameras[0] and cameras[1] are taken in child order. They zoom to different fields of
        // view, 45 and 50.
        Assert.Equal(45f, cameras[0].fieldOfView, 1);
        Assert.Equal(50f, cameras[1].fieldOfView, 1);
        Assert.Equal("+", Text("Crosshair"));

        // Firing and then reloading must cancel the aim.
        Run("press LeftButton", "press R");
        Assert.False(me.GetComponent<WeaponController>().IsAiming);

        // With the sniper, aiming swaps the crosshair for the scope overlay and hides the view
        // model.
        Run("release RightButton", "wait 2", "press 2", "hold RightButton", "wait 0.1");
        Assert.Equal("(scope)", Text("ScopeOverlay"));
        Assert.Null(Text("Crosshair"));
        Assert.Empty(Active("Sniper View Model(Clone)"));

        Run("press 2");
        Assert.False(me.GetComponent<WeaponController>().IsAiming);
        Assert.Equal("+", Text("Crosshair"));
    }

    [Fact]
    public void SwitchingCyclesTheLoadoutAndEachSlotKeepsItsAmmo()
    {
        // "press 2" steps through the slots in order, Rifle → Sniper → third slot → Rifle. The
        // rifle keeps its 29 rounds across the cycle.
        Run("press LeftButton", "press 2");

        Assert.Equal("Sniper", Text("Weapon"));
        GameObject model = Active("Sniper View Model(Clone)").Single();
        Assert.Equal(ViewModelParent, model.transform.parent);
        Assert.Equal(Scenes.ViewmodelLayer, model.layer);
        Assert.Empty(Active("Rifle View Model(Clone)"));

        Run("press 2", "press 2");
        Assert.Equal("Rifle", Text("Weapon"));
        Assert.Equal("29 / 30", Text("Ammo"));
    }

    [Fact]
    public void RocketHitsDirectlyAndItsRemoteCopyGoesWithIt()
    {
        Health remote = Remote(0f, 10f);
        Run("press 2", "press 2", "press LeftButton");
        // One shot gives two Rocket clones, the local one and its remote copy. Both must vanish on
        // impact.
        Assert.Equal(2, Active("Rocket(Clone)").Length);

        Run("press 2", "wait 0.5");
        Assert.Equal(0, remote.CurrentHealth.Value);
        Assert.Empty(Active("Rocket(Clone)"));
        Assert.NotEmpty(Active("Explosion(Clone)"));
    }

    [Fact]
    public void SplashFallsOffWithDistanceAndKnocksBack()
    {
        Health near = Remote(2f, 10f), far = Remote(3.5f, 10f);
        Vector3 farStart = far.transform.position;
        // "look 0 -61" tilts the aim downward, so the rocket explodes between the two players. The
        // nearer one must lose more health.
        Run("press 2", "press 2", "look 0 -61", "wait 1", "press LeftButton", "wait 0.6");

        Assert.InRange(near.CurrentHealth.Value, 21, far.CurrentHealth.Value - 1);
        Assert.InRange(far.CurrentHealth.Value, 21, 99);
        Assert.True(far.transform.position.x > farStart.x);
    }

    [Fact]
    public void OwnRocketKnocksTheShooterBackWithoutDamage()
    {
        // Standing at x 9 leaves the player 0.5 from the wall, so the rocket bursts at once.
        me.transform.position = new Vector3(9f, 0f, 0f);
        Run("press 2", "press 2", "look 600 0", "wait 1", "press LeftButton");

        Assert.Empty(Active("Rocket(Clone)"));
        Assert.Contains("Sound: explosion", Log.ToString());
        Run("wait 0.2");
        Assert.True(me.transform.position.x < 9f);
        Assert.Equal("100", Text("Health"));
    }

    [Fact]
    public void RocketDropsByItsGravityScaleAndExpires()
    {
        Run("press 2", "press 2", "look 1200 0", "wait 1", "press LeftButton", "wait 1");

        GameObject rocket = Active("Rocket(Clone)").First();
        // After 1 s the rocket has dropped 0.8 to 1.2 units below its 1.45 launch height. It is
        // gone by 4.1 s.
        Assert.InRange(rocket.transform.position.y, 1.45f - 1.2f, 1.45f - 0.8f);
        Run("wait 3.1");
        Assert.Empty(Active("Rocket(Clone)"));
    }

    [Fact]
    public void ViewModelKicksDipsBobsSwaysAndAims()
    {
        Transform parent = ViewModelParent;
        Run("press LeftButton");
        // A shot pulls the parent back along z and tilts it upward. Both settle to zero within 1
        // s.
        Assert.True(parent.localPosition.z < -0.01f);
        Assert.True((parent.localRotation * Vector3.forward).y > 0.01f);
        Run("wait 1");
        Assert.Equal(0f, parent.localPosition.magnitude, 2);

        Run("press R", "wait 0.75");
        // Mid-reload the model dips more than 0.1 down.
        Assert.True(parent.localPosition.y < -0.1f);
        Run("wait 1");

        Run("hold W", "wait 0.5");
        Assert.True(parent.localPosition.magnitude > 0.005f);
        Run("release W", "wait 1", "look 20 0");
        Assert.True((parent.localRotation * Vector3.forward).x < -0.01f);

        Run("wait 1", "hold RightButton", "wait 1");
        // Aiming moves the parent to (−0.2, 0.1) in local x and y.
        Assert.Equal(-0.2f, parent.localPosition.x, 2);
        Assert.Equal(0.1f, parent.localPosition.y, 2);
    }
}
