using UnityEngine;

public static class PopupsController
{
    /// <summary>
    /// Finds the popup in the loaded scenes, hidden ones included.
    /// </summary>
    public static T GetPopup<T>() where T : Component
    {
        return Object.FindObjectOfType<T>(true);
    }
}
