/*
 * Wires the main menu buttons: Play loads the TestingGround scene, Settings only logs, and Quit
 * exits the application. Awake also frees and shows the cursor, which the camera controller locks
 * during play.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private Button playButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button quitButton;

    void Awake()
    {
        playButton.onClick.AddListener(OnPlayButtonClicked);
        settingsButton.onClick.AddListener(OnSettingsButtonClicked);
        quitButton.onClick.AddListener(OnQuitButtonClicked);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void OnPlayButtonClicked()
    {
        SceneManager.LoadScene(SceneManager.Scene.TestingGround, true);
    }

    private void OnSettingsButtonClicked()
    {
        Debug.Log("Settings button clicked");
    }

    private void OnQuitButtonClicked()
    {
        Debug.Log("Quitting the game...");
        Application.Quit();
    }
}
