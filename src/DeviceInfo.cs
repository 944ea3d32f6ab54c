/*
 * Read-only shortcuts to Unity's mobile-platform flag and the device's unique identifier.
 */
using UnityEngine;

public static class DeviceInfo
{
    public static bool IsMobilePlatform
    {
        get { return Application.isMobilePlatform; }
    }

    public static string DeviceIdentifier
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }
}
