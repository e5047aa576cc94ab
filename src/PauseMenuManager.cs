/*
 * Toggles the in-game pause menu with Escape and keeps the cursor in step: free and visible while
 * the menu is open, locked and hidden while playing. Every open, close and panel change goes
 * through SetMenuState. The static IsMenuOpen flag and MenuStateChanged event let other code
 * react, and the event fires only when the state actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class PauseMenuManager : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject pauseMenuRoot;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject settingsPanel;

    /// <summary>
    /// IsMenuOpen is static, so it is shared by every instance and readable without a reference to
    /// the menu.
    /// </summary>
    public static bool IsMenuOpen { get; private set; }
    public static event Action<bool> MenuStateChanged;

    private void Awake()
    {
        // The menu starts closed, with the main panel selected and the cursor locked for gameplay.
        // The flag is already false, so no event fires.
        SetMenuState(false, true, true);
    }

    private void OnDestroy()
    {
        if (IsMenuOpen)
        {
            // Restore cursor if this object is removed unexpectedly.
            SetMenuState(false, false, true);
        }
    }

    private void Update()
    {
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            HandleEscape();
        }
    }

    public void OnResumePressed()
    {
        CloseMenu();
    }

    public void OnSettingsPressed()
    {
        if (mainPanel != null)
        {
            mainPanel.SetActive(false);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(true);
        }
    }

    public void OnBackFromSettingsPressed()
    {
        ShowMainPanel();
    }

    public void OnLeaveMatchPressed()
    {
        // The menu closes with the cursor left free and visible before disconnecting.
        SetMenuState(false, false, true);

        if (SessionManager.Instance != null)
        {
            SessionManager.Instance.Disconnect();
        }
        else
        {
            Debug.LogWarning("PauseMenuManager: SessionManager.Instance is null, cannot leave match.");
        }
    }

    private void HandleEscape()
    {
        // Escape works in layers: it opens a closed menu, backs out of the settings panel to the
        // main panel, and only otherwise closes the menu.
        if (!IsMenuOpen)
        {
            OpenMenu();
            return;
        }

        if (settingsPanel != null && settingsPanel.activeSelf)
        {
            ShowMainPanel();
            return;
        }

        CloseMenu();
    }

    private void OpenMenu()
    {
        SetMenuState(true, true, true);
    }

    private void CloseMenu()
    {
        SetMenuState(false, true, true);
    }

    private void ShowMainPanel()
    {
        if (mainPanel != null)
        {
            mainPanel.SetActive(true);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }
    }

    private static void NotifyMenuStateChanged(bool isOpen)
    {
        // Repeated calls with the same state are ignored, so listeners see only real transitions.
        if (IsMenuOpen == isOpen)
        {
            return;
        }

        IsMenuOpen = isOpen;
        MenuStateChanged?.Invoke(IsMenuOpen);
    }

    private void SetMenuState(bool isOpen, bool lockCursorOnClose, bool forceMainPanel)
    {
        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(isOpen);
        }

        if (isOpen)
        {
            if (forceMainPanel)
            {
                ShowMainPanel();
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            if (forceMainPanel)
            {
                ShowMainPanel();
            }

            // If the cursor is not locked on close, it stays visible, as it does when leaving the
            // match or destroying the menu.
            Cursor.lockState = lockCursorOnClose ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !lockCursorOnClose;
        }

        NotifyMenuStateChanged(isOpen);
    }
}
