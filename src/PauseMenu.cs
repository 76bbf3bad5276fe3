/*
 * Holds a single pause state that the pause input and the menu buttons flip, pausing or resuming
 * time through TimeManager, freeing or locking the cursor, and showing or hiding the panel. Awake
 * registers the one instance, wires the input event and the buttons, and hides the panel; Start
 * caches the TimeManager that TogglePause relies on. Other scripts read the state through
 * IsPaused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public static PauseMenu Instance { get; private set; }

    [Header("References")]
    [SerializeField] private Transform pauseMenu;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button backToMainMenuButton;
    [SerializeField] private Button quitButton;

    private bool isPaused = false;
    private TimeManager timeManager;

    private void Awake()
    {
        // A second copy destroys itself, leaving the first one registered.
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of PauseMenu found in the scene. Only one is allowed.");
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            InputManager.OnPausePerformedEvent += TogglePauseHandler;

            continueButton.onClick.AddListener(OnContinueButtonClicked);
            restartButton.onClick.AddListener(OnRestartButtonClicked);
            settingsButton.onClick.AddListener(OnSettingsButtonClicked);            
            backToMainMenuButton.onClick.AddListener(OnBackToMainMenuButtonClicked);
            quitButton.onClick.AddListener(OnQuitButtonClicked);

            // isPaused starts false, so the panel starts hidden.
            ShowPauseMenu(isPaused);
        }
    }

    private void Start()
    {
        timeManager = TimeManager.Instance;
    }

    private void OnDestroy()
    {
        InputManager.OnPausePerformedEvent -= TogglePauseHandler;
    }

    private void TogglePauseHandler(object sender, EventArgs args) => TogglePause();

    private void TogglePause()
    {
        isPaused = !isPaused;
        if (isPaused)
        {
            timeManager.Pause();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            timeManager.Unpause();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        ShowPauseMenu(isPaused);
    }

    private void OnContinueButtonClicked()
    {
        TogglePause();
    }

    private void OnRestartButtonClicked()
    {
        // When called from the pause menu, the toggle resumes time and relocks the cursor before
        // the scene reloads.
        TogglePause();
        SceneManager.ReloadScene();
    }

    private void OnSettingsButtonClicked()
    {
        Debug.Log("Settings button clicked");
    }

    private void OnBackToMainMenuButtonClicked()
    {
        // Likewise leaves the pause state before switching to the main menu.
        TogglePause();
        SceneManager.LoadMainMenu();
    }

    private void OnQuitButtonClicked()
    {
        Debug.Log("Quitting the game...");
        Application.Quit();
    }
    
    private void ShowPauseMenu(bool show)
    {
        pauseMenu.gameObject.SetActive(show);
    }

    public bool IsPaused()
    {
        return isPaused;
    }
}
