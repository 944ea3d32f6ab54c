using UnityEngine;

public static class ScreenOrientationManager
{
    /// <summary>
    /// Board scenes are played in landscape.
    /// </summary>
    public static void SetLandscapeOrientation()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
    }
}
