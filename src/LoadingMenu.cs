/*
 * Calls SceneManager.LoadingCallback once, on this object's first Update, and then does nothing.
 */
using UnityEngine;

public class LoadingMenu : MonoBehaviour
{
    private bool hasUpdated = false;

    void Update()
    {
        if (!hasUpdated)
        {
            hasUpdated = true;
            SceneManager.LoadingCallback();
        }
    }
}
