/*
 * Holds the mouse sensitivity as a static value shared game-wide and keeps a slider and a text
 * field in sync with it. Both inputs go through ApplyMouseSensitivity, which clamps the value,
 * stores it, redraws the UI, saves it to PlayerPrefs and raises MouseSensitivityChanged.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    public const string MouseSensitivityPrefKey = "MouseSensitivity";

    /// <summary>
    /// This static default applies only until an instance's Awake loads the saved value.
    /// </summary>
    public static float MouseSensitivity { get; private set; } = 0.15f;
    public static event Action<float> MouseSensitivityChanged;

    [Header("Mouse Sensitivity")]
    [SerializeField] private Slider sensitivitySlider;
    [SerializeField] private TMP_InputField sensitivityInput;
    [SerializeField] private float defaultSensitivity = 0.15f;
    [SerializeField] private float minSensitivity = 0.01f;
    [SerializeField] private float maxSensitivity = 1.0f;
    [SerializeField] private int displayDecimals = 3;

    /// <summary>
    /// Set while UpdateUI writes to the widgets, so those writes do not loop back into
    /// ApplyMouseSensitivity.
    /// </summary>
    private bool suppressCallbacks;

    private void Awake()
    {
        // This also makes the setting persistent even after leaving a match and logging back in.
        float savedValue = PlayerPrefs.GetFloat(MouseSensitivityPrefKey, defaultSensitivity);
        // Saving is skipped here because the value was just read from the prefs.
        ApplyMouseSensitivity(savedValue, false);
    }

    private void OnEnable()
    {
        if (sensitivitySlider != null)
        {
            sensitivitySlider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        if (sensitivityInput != null)
        {
            sensitivityInput.onEndEdit.AddListener(OnInputEndEdit);
        }

        // Redraws on every enable, so the widgets reflect the current value even if it changed
        // while they were disabled.
        UpdateUI(MouseSensitivity);
    }

    private void OnDisable()
    {
        if (sensitivitySlider != null)
        {
            sensitivitySlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        if (sensitivityInput != null)
        {
            sensitivityInput.onEndEdit.RemoveListener(OnInputEndEdit);
        }
    }

    private void OnSliderValueChanged(float value)
    {
        if (suppressCallbacks)
        {
            return;
        }

        ApplyMouseSensitivity(value);
    }

    private void OnInputEndEdit(string value)
    {
        if (suppressCallbacks)
        {
            return;
        }

        if (TryParseFloat(value, out float parsedValue))
        {
            ApplyMouseSensitivity(parsedValue);
            return;
        }

        // Unparsable text is discarded, and the field is reset to the current value.
        UpdateUI(MouseSensitivity);
    }

    public void SetMouseSensitivity(float value)
    {
        ApplyMouseSensitivity(value);
    }

    private void ApplyMouseSensitivity(float value, bool saveToPrefs = true)
    {
        // Every input is clamped. With the defaults, 5 becomes 1.0 and 0 becomes 0.01.
        float clampedValue = Mathf.Clamp(value, minSensitivity, maxSensitivity);

        MouseSensitivity = clampedValue;
        UpdateUI(clampedValue);

        if (saveToPrefs)
        {
            PlayerPrefs.SetFloat(MouseSensitivityPrefKey, clampedValue);
            PlayerPrefs.Save();
        }

        MouseSensitivityChanged?.Invoke(clampedValue);
    }

    private void UpdateUI(float value)
    {
        // Changing the slider's range can clamp its value and fire onValueChanged. The flag makes
        // that callback return without doing anything.
        suppressCallbacks = true;

        if (sensitivitySlider != null)
        {
            sensitivitySlider.minValue = minSensitivity;
            sensitivitySlider.maxValue = maxSensitivity;
            sensitivitySlider.SetValueWithoutNotify(value);
        }

        if (sensitivityInput != null)
        {
            // The text uses the invariant culture with a fixed number of decimals. With 3
            // decimals, 0.15 shows as "0.150".
            sensitivityInput.SetTextWithoutNotify(value.ToString($"F{displayDecimals}", CultureInfo.InvariantCulture));
        }

        suppressCallbacks = false;
    }

    private static bool TryParseFloat(string text, out float value)
    {
        // Invariant parsing is tried first. NumberStyles.Float does not accept group separators,
        // so "0,2" fails there and is then parsed with the current culture, which gives 0.2 where
        // the comma is the decimal mark.
        if (float.TryParse(
            text,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out value))
        {
            return true;
        }

        return float.TryParse(
            text,
            NumberStyles.Float,
            CultureInfo.CurrentCulture,
            out value);
    }
}
