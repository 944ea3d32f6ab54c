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

    /// <summary>
    /// The menu is used upright.
    /// </summary>
    public static void SetPortraitOrientation()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }
}
