using UnityEngine;

public static class ScreensController
{
    /// <summary>
    /// Finds the screen in the loaded scenes, hidden ones included.
    /// </summary>
    public static T GetScreen<T>() where T : ScreenComponent
    {
        return Object.FindObjectOfType<T>(true);
    }
}
