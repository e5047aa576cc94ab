/*
 * Turns the current keyboard and mouse state into movement, look, fire and aim values that other
 * components poll, and raises reload and next-weapon events from Update. Every value and event
 * goes through Blocked, so while the pause menu is open they give zeros, false and no events.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Reads the keyboard and mouse for the player. While the pause menu is open it gives no input.
/// </summary>
public class InputReader : MonoBehaviour
{
    public Vector2 MoveInput => Blocked ? Vector2.zero : new Vector2(
        Axis(Keyboard.current.dKey.isPressed, Keyboard.current.aKey.isPressed),
        Axis(Keyboard.current.wKey.isPressed, Keyboard.current.sKey.isPressed));
    public Vector2 LookInput => Blocked ? Vector2.zero : Mouse.current.delta.ReadValue();
    public bool AttackPressed => !Blocked && Mouse.current.leftButton.isPressed;
    public bool AttackPressedThisFrame => !Blocked && Mouse.current.leftButton.wasPressedThisFrame;
    public bool AimPressed => !Blocked && Mouse.current.rightButton.isPressed;

    public event Action OnReloadPressed;
    public event Action OnNextPressed;

    private static bool Blocked => PauseMenuManager.IsMenuOpen;

    private void Update()
    {
        if (Blocked) return;

        if (Keyboard.current.rKey.wasPressedThisFrame)
        {
            OnReloadPressed?.Invoke();
        }

        if (Keyboard.current.digit2Key.wasPressedThisFrame)
        {
            OnNextPressed?.Invoke();
        }
    }

    /// <summary>
    /// Opposite keys cancel: D and A held together give 0, and D alone gives 1.
    /// </summary>
    private static float Axis(bool positive, bool negative)
    {
        return (positive ? 1f : 0f) - (negative ? 1f : 0f);
    }
}
