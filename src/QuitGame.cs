/*
 * Wires one optional button to Application.Quit. Nothing is wired when the button is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitGame : MonoBehaviour
{
    [SerializeField] private Button quitButton;

    private void Awake()
    {
        if (quitButton != null)
        {
            quitButton.onClick.AddListener(OnQuitButtonPressed);
        }
    }

    private void OnQuitButtonPressed()
    {
        Application.Quit();
    }
}
