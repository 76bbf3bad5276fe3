// Issue 2: start, main menu, loading screen and pause menu, through the example's scenes.
using System.IO;
using UnityEngine;
using Xunit;
using static Game;

public class MenuTests
{
    [Fact]
    public void StartMakesTheSaveFileSetsUpInputAndShowsTheMainMenu()
    {
        Start();
        Assert.True(File.Exists(Path.Combine(DataPath, "game_data.dat")));
        // Start alone loads the default bindings.
        Assert.Equal("<Keyboard>/w", InputManager.GetAllKeyBinds()[InputManager.Binding.Move_Forward].effectivePath);
        Assert.Equal(0, Engine.sceneIndex);
        Assert.True(Shown("Play") && Shown("Settings") && Shown("Quit"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void PlayGoesThroughTheLoadingScreenToTestingGround()
    {
        Start();
        Engine.Click("Play");
        // Each scene step takes one frame: menu, then loading, then TestingGround.
        Frames(1);
        Assert.Equal(1, Engine.sceneIndex);
        Frames(1);
        Assert.Equal(2, Engine.sceneIndex);
        foreach (var name in new[] { "Player", "Main Camera", "HUD", "PauseMenu", "StaticEnemy", "UnarmedEnemy", "ArmedEnemy", "Pistol(Clone)", "Bottle(Clone)", "Shotgun(Clone)" })
            Assert.True(Shown(name), name);
        Assert.False(Shown("PauseMenuPanel"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        SceneManager.LoadScene(SceneManager.Scene.MainMenu, false);
        Frames(1);
        Assert.Equal(0, Engine.sceneIndex);
    }

    [Fact]
    public void MainMenuSettingsPrintsAndQuitEndsTheRun()
    {
        Start();
        Engine.Click("Settings");
        Assert.Contains("Settings button clicked", Output);
        Assert.False(Engine.quitRequested);
        Engine.Click("Quit");
        Assert.Contains("Quitting the game...", Output);
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void EscapePausesIgnoresMovingAndAttackingAndResumesTheTimeScaleFromBefore()
    {
        Play();
        Frames(5);
        // The scale is read after a few frames, since resume must bring back this value and not 1.
        float before = Time.timeScale;
        Tap("escape");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible && Shown("PauseMenuPanel"));
        // W is held and a click made while the scale is 0. Neither may move the player or punch.
        Engine.Press("w");
        Tap("leftButton");
        Frames(30);
        Assert.Equal(Vector3.zero, Find("Player").transform.position);
        Assert.DoesNotContain("Punching!", Output);
        Tap("escape");
        Assert.Equal(before, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Shown("PauseMenuPanel"));
        // The Continue button must resume the same way Escape does.
        Tap("escape");
        Engine.Click("Continue");
        Assert.Equal(before, Time.timeScale);
        Assert.False(Shown("PauseMenuPanel"));
    }

    [Fact]
    public void RestartLoadsAFreshTestingGroundWhosePlayerMovesAndPauses()
    {
        Play();
        var oldPlayer = Find("Player");
        Tap("escape");
        Engine.Click("Restart");
        Frames(1);
        Assert.Equal(1, Engine.sceneIndex);
        // Restart needs one frame more than Play before TestingGround is up.
        Frames(2);
        Assert.Equal(2, Engine.sceneIndex);
        // Unity's == reports a destroyed object as null, so the old player is checked with ==
        // rather than Assert.Null.
        Assert.True(oldPlayer == null);
        Engine.Press("w");
        Frames(30);
        // The new player answers to W, so input works after the reload.
        Assert.True(Find("Player").transform.position.z > 1);
        Tap("escape");
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("PauseMenuPanel"));
    }

    [Fact]
    public void PauseMenuSettingsPrintsMainMenuGoesBackAndQuitEndsTheRun()
    {
        Play();
        Tap("escape");
        Engine.Click("Settings");
        Assert.Contains("Settings button clicked", Output);
        Engine.Click("MainMenu");
        Frames(2);
        Assert.Equal(0, Engine.sceneIndex);
        Assert.True(Shown("Play"));
        Engine.Click("Play");
        // Three frames match Play's sequence into TestingGround.
        Frames(3);
        Tap("escape");
        Engine.Click("Quit");
        Assert.Contains("Quitting the game...", Output);
        Assert.True(Engine.quitRequested);
    }
}
