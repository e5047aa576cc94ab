/*
 * Drives the in-match heads-up display for the one player this client owns. Update polls the scene
 * until it finds a Health whose NetworkObject is owned locally, then Bind subscribes to that
 * player's health and weapon events; each event handler rewrites one widget. Kill-feed,
 * elimination-popup and damage-flash effects run as coroutines, and the popup and flash coroutines
 * are stored so that a newer event restarts the effect instead of overlapping it. Kill events come
 * from a static event on Health and ping from PingTracker, so those two are wired in OnEnable
 * rather than in Bind.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;

public class HudUI : MonoBehaviour
{
    [SerializeField] private GameObject crosshair;
    [SerializeField] private GameObject hitmarker;
    [SerializeField] private TMP_Text ammoText;
    [SerializeField] private TMP_Text weaponNameText;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private Image scopeOverlayImage;
    [SerializeField] private float hitmarkerDuration = 0.2f;
    [Header("Kill Feed")]
    [SerializeField] private Transform killFeedRoot;
    [SerializeField] private GameObject killFeedEntryPrefab;
    [SerializeField] private int killFeedMaxEntries = 5;
    [SerializeField] private float killFeedEntryLifetime = 4f;
    [SerializeField] private float killFeedFadeDuration = 0.5f;
    [Header("Elimination Popup")]
    [SerializeField] private TMP_Text eliminationPopupText;
    [SerializeField] private float eliminationPopupDuration = 1.5f;
    [Header("Damage Flash")]
    [SerializeField] private Volume damageVolume;
    [SerializeField] private float damageFlashRiseTime = 0.05f;
    [SerializeField] private float damageFlashFallTime = 0.35f;
    [SerializeField] private float damageFlashFullAtDamage = 25f;
    [Header("Ping")]
    [SerializeField] private TMP_Text pingText;
    [SerializeField] private int pingGoodThreshold = 60;
    [SerializeField] private int pingOkThreshold = 120;
    [SerializeField] private Color pingGoodColor = new Color(0.4f, 1f, 0.4f);
    [SerializeField] private Color pingOkColor = new Color(1f, 0.9f, 0.3f);
    [SerializeField] private Color pingBadColor = new Color(1f, 0.4f, 0.4f);

    /// <summary>
    /// Seconds left before the hitmarker hides. Each confirmed hit resets it to the full
    /// hitmarkerDuration, so rapid hits keep the marker up without flicker.
    /// </summary>
    private float hitmarkerTimer;
    private Health localHealth;
    private WeaponController localWeaponController;
    /// <summary>
    /// Live kill-feed entries, oldest first. An entry that fades out on its own stays queued until
    /// it is trimmed, and it counts toward killFeedMaxEntries until then.
    /// </summary>
    private readonly Queue<GameObject> killFeedEntries = new Queue<GameObject>();
    private Coroutine eliminationPopupRoutine;
    private Coroutine damageFlashRoutine;

    private void Start()
    {
        if (crosshair != null)
        {
            crosshair.SetActive(true);
        }

        if (hitmarker != null)
        {
            hitmarker.SetActive(false);
        }

        if (scopeOverlayImage != null)
        {
            scopeOverlayImage.gameObject.SetActive(false);
        }

        // The popup is hidden by zero alpha rather than by deactivation, so FadeEliminationPopup
        // only has to set alpha back to 1 to show it.
        if (eliminationPopupText != null)
        {
            var color = eliminationPopupText.color;
            color.a = 0f;
            eliminationPopupText.color = color;
        }

        // Weight 0 leaves the damage post-process volume with no visible effect until the first
        // hit.
        if (damageVolume != null)
        {
            damageVolume.weight = 0f;
        }
    }

    private void OnEnable()
    {
        Health.OnAnyPlayerKilled += OnAnyPlayerKilled;
        PingTracker.Instance.OnPingChanged += OnPingChanged;
        // Pushes the current value once, so the label is filled before the first change event
        // arrives.
        OnPingChanged(PingTracker.Instance.CurrentPing);
    }

    private void OnDisable()
    {
        Health.OnAnyPlayerKilled -= OnAnyPlayerKilled;
        // The ping subscription is removed only while a tracker instance still exists.
        if (PingTracker.Instance != null)
            PingTracker.Instance.OnPingChanged -= OnPingChanged;
    }

    private void OnPingChanged(int ping)
    {
        if (pingText == null) return;
        pingText.text = $"{ping} ms";
        // With the default thresholds, 60 ms is green, 61 to 120 ms is yellow, and 121 ms or more
        // is red.
        pingText.color = ping <= pingGoodThreshold ? pingGoodColor :
                         ping <= pingOkThreshold  ? pingOkColor   : pingBadColor;
    }

    private void Update()
    {
        // Poll for local player references until the player finishes spawning.
        if (localHealth == null)
        {
            // Runs every frame until binding succeeds, scanning all Health components. The first
            // one owned by this client is bound and the scan stops.
            foreach (Health h in FindObjectsByType<Health>())
            {
                NetworkObject netObj = h.GetComponent<NetworkObject>();
                if (netObj != null && netObj.IsOwner)
                {
                    Bind(h, h.GetComponent<WeaponController>());
                    break;
                }
            }
        }

        // The marker is hidden once, on the frame the timer crosses zero. After that the timer
        // stays at or below zero until the next hit.
        if (hitmarkerTimer > 0f)
        {
            hitmarkerTimer -= Time.deltaTime;
            if (hitmarkerTimer <= 0f && hitmarker != null)
            {
                hitmarker.SetActive(false);
            }
        }
    }

    public void Bind(Health health, WeaponController weaponController)
    {
        localHealth = health;
        localWeaponController = weaponController;

        // Handlers only report later changes, so the current health, weapon and ammo are pushed by
        // hand right after subscribing.
        health.CurrentHealth.OnValueChanged += OnHealthChanged;
        health.OnDamaged += OnLocalDamaged;
        weaponController.OnAmmoChanged += OnAmmoChanged;
        weaponController.OnWeaponChanged += OnWeaponChanged;
        weaponController.OnADSChanged += OnADSChanged;
        weaponController.OnHitConfirmed += OnHitConfirmed;

        UpdateHealth(health.CurrentHealth.Value);

        // Weapon name and ammo are filled only when the player has a WeaponManager with a current
        // weapon. Otherwise they stay blank until OnWeaponChanged fires.
        WeaponManager weaponManager = health.GetComponent<WeaponManager>();
        if (weaponManager != null && weaponManager.CurrentWeapon != null)
        {
            OnWeaponChanged(weaponManager.CurrentWeapon);
            // The controller's count is shown, since shots may have been fired before the HUD bound.
            OnAmmoChanged(weaponController.CurrentAmmo, weaponManager.CurrentWeapon.magSize);
        }
    }

    private void OnDestroy()
    {
        if (localHealth != null)
        {
            // Unsubscribes from the bound player's events so the destroyed HUD stops receiving
            // callbacks.
            localHealth.CurrentHealth.OnValueChanged -= OnHealthChanged;
            localHealth.OnDamaged -= OnLocalDamaged;
        }

        if (localWeaponController != null)
        {
            localWeaponController.OnAmmoChanged -= OnAmmoChanged;
            localWeaponController.OnWeaponChanged -= OnWeaponChanged;
            localWeaponController.OnADSChanged -= OnADSChanged;
            localWeaponController.OnHitConfirmed -= OnHitConfirmed;
        }
    }

    private void OnHealthChanged(int oldValue, int newValue)
    {
        UpdateHealth(newValue);
    }

    private void UpdateHealth(int hp)
    {
        if (healthText != null)
        {
            healthText.text = hp.ToString();
        }
    }

    private void OnAmmoChanged(int current, int magSize)
    {
        if (ammoText != null)
        {
            ammoText.text = $"{current} / {magSize}";
        }
    }

    private void OnWeaponChanged(WeaponData data)
    {
        if (weaponNameText != null)
        {
            weaponNameText.text = data.weaponName;
        }
    }

    private void OnADSChanged(bool isAiming)
    {
        // The sprite comes from the player's current weapon. The null-conditional chain yields
        // null when there is no manager or no weapon, and that hides the overlay.
        Sprite scopeOverlay = localHealth.GetComponent<WeaponManager>()?.CurrentWeapon?.scopeOverlay;
        bool showScopeOverlay = isAiming && scopeOverlay != null;

        if (scopeOverlayImage != null)
        {
            scopeOverlayImage.gameObject.SetActive(showScopeOverlay);
            if (showScopeOverlay)
            {
                scopeOverlayImage.sprite = scopeOverlay;
            }
        }

        if (crosshair != null)
        {
            // The crosshair is hidden exactly while the scope overlay shows, so aiming with a
            // weapon that has no scope sprite keeps the crosshair.
            crosshair.SetActive(!showScopeOverlay);
        }
    }

    private void OnHitConfirmed(bool isHeadshot)
    {
        ShowHitmarker();
    }

    private void ShowHitmarker()
    {
        if (hitmarker == null)
        {
            return;
        }

        hitmarker.SetActive(true);
        hitmarkerTimer = hitmarkerDuration;
    }

    private void OnAnyPlayerKilled(ulong killerId, ulong victimId, bool isHeadshot)
    {
        // Every kill gets a feed entry, not only kills involving the local player.
        AddKillFeedEntry(killerId, victimId, isHeadshot);

        // The popup appears only when this client is the killer, and never for a self-kill where
        // the killer and victim ids match.
        if (NetworkManager.Singleton != null &&
            killerId == NetworkManager.Singleton.LocalClientId &&
            killerId != victimId)
        {
            ShowEliminationPopup(victimId, isHeadshot);
        }
    }

    private void AddKillFeedEntry(ulong killerId, ulong victimId, bool isHeadshot)
    {
        if (killFeedRoot == null || killFeedEntryPrefab == null)
            return;

        GameObject entry = Instantiate(killFeedEntryPrefab, killFeedRoot);
        var label = entry.GetComponentInChildren<TMP_Text>();
        if (label != null)
        {
            string headshotTag = isHeadshot ? " <color=#ff5050>[HEADSHOT]</color>" : "";
            label.text = $"Player {killerId} → Player {victimId}{headshotTag}";
        }

        killFeedEntries.Enqueue(entry);
        // Trims from the oldest end. With a maximum of 5, the sixth entry dequeues and destroys
        // the first one. The null check skips entries that already faded out and destroyed
        // themselves.
        while (killFeedEntries.Count > killFeedMaxEntries)
        {
            GameObject oldest = killFeedEntries.Dequeue();
            if (oldest != null)
                Destroy(oldest);
        }

        // Each entry owns its own fade coroutine, so entries expire independently on their own
        // schedule.
        StartCoroutine(FadeAndDestroyKillFeedEntry(entry));
    }

    private IEnumerator FadeAndDestroyKillFeedEntry(GameObject entry)
    {
        // With a lifetime of 4 s and a fade of 0.5 s, the entry stays fully visible for 3.5 s and
        // then fades over the last 0.5 s. If the fade is longer than the lifetime, it starts
        // immediately.
        float keepVisibleTime = killFeedEntryLifetime - killFeedFadeDuration;
        if (keepVisibleTime > 0f)
            yield return new WaitForSeconds(keepVisibleTime);

        // An entry trimmed from the feed meanwhile is already gone.
        if (entry == null)
            yield break;

        var group = entry.GetComponent<CanvasGroup>();
        if (group != null)
        {
            float t = 0f;
            // The entry != null test ends the fade early if the entry is trimmed from the feed
            // mid-fade. An entry without a CanvasGroup is destroyed without fading.
            while (t < killFeedFadeDuration && entry != null)
            {
                t += Time.deltaTime;
                group.alpha = Mathf.Clamp01(1f - t / killFeedFadeDuration);
                yield return null;
            }
        }

        if (entry != null)
            Destroy(entry);
    }

    private void ShowEliminationPopup(ulong victimId, bool isHeadshot)
    {
        if (eliminationPopupText == null)
            return;

        string headshotTag = isHeadshot ? " (HEADSHOT)" : "";
        eliminationPopupText.text = $"ELIMINATED PLAYER {victimId}{headshotTag}";

        // A kill during a running popup stops the old fade, so the new text starts again at full
        // opacity for the full duration.
        if (eliminationPopupRoutine != null)
            StopCoroutine(eliminationPopupRoutine);
        eliminationPopupRoutine = StartCoroutine(FadeEliminationPopup());
    }

    private IEnumerator FadeEliminationPopup()
    {
        // Alpha is forced back to 1 first, because a stopped fade can leave the text partly
        // transparent.
        var color = eliminationPopupText.color;
        color.a = 1f;
        eliminationPopupText.color = color;

        float t = 0f;
        while (t < eliminationPopupDuration)
        {
            t += Time.deltaTime;
            // With a duration of 1.5 s, alpha is about 0.5 after 0.75 s and reaches 0 on the last
            // frame.
            color.a = Mathf.Clamp01(1f - t / eliminationPopupDuration);
            eliminationPopupText.color = color;
            yield return null;
        }

        eliminationPopupRoutine = null;
    }

    private void OnLocalDamaged(DamageInfo info)
    {
        if (damageVolume == null)
            return;

        // The peak weight scales linearly with damage. For example, 10 damage against a full value
        // of 25 gives 0.4, and 40 damage clamps to 1. Mathf.Max keeps the divisor away from zero.
        float peak = Mathf.Clamp01(info.Damage / Mathf.Max(0.01f, damageFlashFullAtDamage));

        // A new hit cancels the running flash and restarts from weight 0 with the new peak. It
        // does not add to the current flash.
        if (damageFlashRoutine != null)
            StopCoroutine(damageFlashRoutine);
        damageFlashRoutine = StartCoroutine(FlashDamage(peak));
    }

    private IEnumerator FlashDamage(float peak)
    {
        float t = 0f;
        // Rise and fall are separate linear ramps, and Mathf.Lerp clamps its parameter, so a long
        // final frame cannot overshoot the peak.
        while (t < damageFlashRiseTime)
        {
            t += Time.deltaTime;
            damageVolume.weight = Mathf.Lerp(0f, peak, t / damageFlashRiseTime);
            yield return null;
        }

        t = 0f;
        while (t < damageFlashFallTime)
        {
            t += Time.deltaTime;
            damageVolume.weight = Mathf.Lerp(peak, 0f, t / damageFlashFallTime);
            yield return null;
        }

        // The weight is forced to exactly zero, which also covers a zero fall time where the fall
        // loop never runs.
        damageVolume.weight = 0f;
        damageFlashRoutine = null;
    }
}
