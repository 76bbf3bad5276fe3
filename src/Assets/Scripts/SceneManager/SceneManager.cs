/*
 * Wraps Unity's scene loading so a load can pass through a loading screen. LoadScene opens build
 * index 1 and remembers the target, and LoadingCallback then opens that target. The enum values
 * are used directly as build indices.
 */
using UnityEngine.SceneManagement;

public static class SceneManager
{
    public enum Scene
    {
        MainMenu,
        LoadingScreen,
        TestingGround
    }

    private static Scene toLoad;
    private static bool isLoading;

    public static void LoadMainMenu()
    {
        LoadScene(Scene.MainMenu);
    }
    public static void LoadScene(Scene scene, bool showLoadingScreen = true)
    {
        // While a load is pending, a new request only replaces the target, so the latest request
        // wins when LoadingCallback runs.
        if (isLoading)
        {
            toLoad = scene;
            return;
        }

        if (showLoadingScreen) { 
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            isLoading = true;
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene((int)scene);
        }

        toLoad = scene;
    }

    public static void LoadingCallback()
    {
        isLoading = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene((int)toLoad);
    }

    public static void ReloadScene()
    {
        LoadScene(toLoad);
    }
}
