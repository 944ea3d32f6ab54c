/*
 * Shows a player avatar on a UI Image, taking it from a file cache under the persistent data path
 * when one is there and otherwise downloading it through NetworkHelper in a coroutine. LoadAvatar
 * is the entry point. It frees the previous runtime sprite and records the new path. Then it shows
 * the cached sprite, starts the download, or defers the download to OnEnable while the object is
 * inactive. Downloads end in AvatarLoaded, which shows a bundled default for a null sprite and
 * otherwise writes the image to the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class AvatarLoader : MonoBehaviour
{
    private NetworkHelper networkHelper = new NetworkHelper();

    public bool tournamentAvatar;

    public Image avatarImage;

    public string avatarPath;
    private const string defaultAvatarName = "defaultAvatar";
    private const string defaultAvatarTournamentName = "defaultTournamentAvatar";
    /// <summary>
    /// Set when a download is needed while the GameObject is inactive; OnEnable clears it and
    /// starts the download once.
    /// </summary>
    private bool loadAvatarOnEnable = false;

    private static string avatarLocalDirectory
    {
        get { return Application.persistentDataPath + "/avatars"; }
    }

    private string AvatarLocalPath
    {
        get { return avatarLocalDirectory + "/" + avatarPath; }
    }

    public void LoadAvatar(string avatarPath)
    {
        if (string.IsNullOrEmpty(avatarPath))
        {
            // The stored path and its sprite go too, so the next avatar is loaded again whatever it is.
            DestroySprite();
            this.avatarPath = avatarPath;
            AvatarLoaded(null);
            return;
        }

        // A repeat of the current non-empty path means its sprite is already shown or still
        // downloading, so nothing is redone.
        if (this.avatarPath == avatarPath)
        {
            return;
        }

        // Runtime-created sprites and textures stay in memory until destroyed, so the old ones are
        // freed before being replaced.
        DestroySprite();

        this.avatarPath = avatarPath;
        Sprite sprite = IsInAvatarDirectory(AvatarLocalPath) ? LoadCachedAvatar(AvatarLocalPath) : null;
        if (sprite != null)
        {
            avatarImage.sprite = sprite;
            return;
        }

        // StartCoroutine cannot run on an inactive GameObject, so the download waits for OnEnable.
        if (gameObject.activeInHierarchy)
        {
            DownloadAvatar();
        }
        else
        {
            loadAvatarOnEnable = true;
        }
    }

    private void OnDestroy()
    {
        DestroySprite();
    }

    private void DestroySprite()
    {
        // The default sprites are shared Resources assets, and destroying them with
        // allowDestroyingAssets would break every later fallback, so they are skipped by name.
        if (avatarImage.sprite != null && !avatarImage.sprite.name.Equals(defaultAvatarName)
            && !avatarImage.sprite.name.Equals(defaultAvatarTournamentName))
        {
            DestroyImmediate(avatarImage.sprite.texture, true);
            DestroyImmediate(avatarImage.sprite, true);
        }
    }

    private void OnEnable()
    {
        if (loadAvatarOnEnable)
        {
            loadAvatarOnEnable = false;
            Debug.Log(NetworkHelper.avatarLoadPath + avatarPath);
            DownloadAvatar();
        }
    }

    private void DownloadAvatar()
    {
        // The path is captured so the callback can compare it with the field's value when the
        // download finishes.
        string path = avatarPath;
        StartCoroutine(networkHelper.LoadFile(NetworkHelper.avatarLoadPath + path, sprite =>
        {
            // A download that a newer path has overtaken is dropped, so it neither shows nor caches.
            if (path == avatarPath) AvatarLoaded(sprite);
        }));
    }

    private void AvatarLoaded(Sprite sprite)
    {
        if (sprite == null)
        {
            // A null sprite, as passed for an empty path, falls back to the default that matches
            // the tournament flag.
            avatarImage.sprite = Resources.Load<Sprite>(tournamentAvatar ? defaultAvatarTournamentName : defaultAvatarName);
        }
        else
        {
            avatarImage.sprite = sprite;
            avatarImage.color = Color.white;
            if (IsInAvatarDirectory(AvatarLocalPath))
            {
                SaveAvatar(AvatarLocalPath, sprite);
            }
            else
            {
                Log("Avatar path is outside of the avatar directory: " + avatarPath);
            }
        }
    }

    private static bool IsInAvatarDirectory(string filePath)
    {
        try
        {
            // With a persistent path of /d, baseDir is /d/avatars/ and avatarPath ../x.jpg
            // resolves to /d/x.jpg, which fails the prefix test; the trailing separator also stops
            // a sibling such as /d/avatars2 from passing.
            string baseDir = Path.GetFullPath(avatarLocalDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static Sprite LoadCachedAvatar(string filePath)
    {
        Sprite sprite = null;

        if (File.Exists(filePath))
        {
            var data = File.ReadAllBytes(filePath);
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            var avatar = new Texture2D(2, 2);
            avatar.LoadImage(data);
            sprite = TextureLoader.SpriteFromTex2D(avatar);
        }

        if (sprite == null)
        {
            Log("Avatar is NULL");
        }

        return sprite;
    }

    public static void SaveAvatarWithName(string name, Sprite sprite)
    {
        string filePath = avatarLocalDirectory + "/" + name;
        if (!IsInAvatarDirectory(filePath))
        {
            Log("Avatar path is outside of the avatar directory: " + name);
            return;
        }
        SaveAvatar(filePath, sprite);
    }

    public static void SaveAvatar(string filePath, Sprite sprite)
    {
        string fileDir = "";
        string[] split = filePath.Split('/');
        // Every segment but the last is kept, so /d/avatars/a/b.jpg gives the directory
        // /d/avatars/a/.
        for (int i = 0; i < split.Length - 1; i++)
        {
            fileDir = fileDir + split[i] + "/";
        }
        fileDir.Remove(fileDir.Length - 1, 1);
        if (!Directory.Exists(fileDir))
        {
            Directory.CreateDirectory(fileDir);
        }
        // The texture is always re-encoded as JPG, whatever extension the name has.
        File.WriteAllBytes(filePath, sprite.texture.EncodeToJPG());
    }

    public static void Log(string message)
    {
        Debug.Log("[Avatar Loader] " + message);
    }
}
