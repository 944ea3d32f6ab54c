/*
 * Wraps UnityWebRequest in coroutines for JSON posts, multipart form posts and image downloads
 * against a shared server base address. Posts go through one response handler. That handler
 * intercepts the maintenance and unknown-user codes and shows a popup instead of calling back. It
 * also sets a static flag on maintenance that makes every later request end at once. Callers start
 * these enumerators with StartCoroutine and get the raw response text in their callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class NetworkHelper
{
    public const string testPhotonVersion = "0.1";
    public const string prodPhotonVersion = "1.0";

    public const bool testBuild = false;
    public const string rabbitMQServerName = "DefaultServer";

    public static string host = "https://game-server.example/api/";

    public static string avatarLoadPath = "https://game-server.example/photos/";
    /// <summary>
    /// Static, so one maintenance response stops requests from every NetworkHelper instance for the
    /// rest of the session.
    /// </summary>
    public static bool serverMaintanceWork = false;

    public IEnumerator Post(string url, string bodyJsonString, Action<string> response, Action<string> httpError = null)
    {
        // Ending here calls neither callback, so the caller gets no reply at all.
        if (serverMaintanceWork)
            yield break;
        var request = new UnityWebRequest(host + url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(bodyJsonString);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        ServerResponseHandler(request, response, httpError);
    }

    public IEnumerator Post(string url, Dictionary<string, object> data, Action<string> response, Action<string> httpError = null)
    {
        if (serverMaintanceWork)
            yield break;
        // Null values are left out of the form entirely.
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        foreach (var keyPair in data)
        {
            if (keyPair.Value != null)
            {
                if (keyPair.Value is byte[])
                {
                    // Byte arrays are sent as a file part whose field and file name are both the
                    // key, typed as JPEG.
                    formData.Add(new MultipartFormFileSection(keyPair.Key, keyPair.Value as byte[], keyPair.Key, "image/jpeg"));
                }
                else
                {
                    // Any other value is sent as its ToString text.
                    formData.Add(new MultipartFormDataSection(keyPair.Key, keyPair.Value.ToString()));
                }
            }
        }

        var request = UnityWebRequest.Post(host + url, formData);
        request.downloadHandler = new DownloadHandlerBuffer();
        yield return request.SendWebRequest();
        ServerResponseHandler(request, response, httpError);
    }

    private void ServerResponseHandler(UnityWebRequest request, Action<string> response, Action<string> httpError = null)
    {
        // On a transport or HTTP status error, only httpError is called, and only when one was
        // given.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(string.Format("Request {0}, error: {1}", request.url, request.error));
            if (httpError != null)
                httpError(request.error);
        }
        else
        {
            string data = request.downloadHandler.text;
            ServerResponse resp = JsonUtility.FromJson<ServerResponse>(data);
            // Only these two failure codes are handled here; other failures still reach the
            // caller's callback, which has to check success itself.
            if (resp.success == false)
            {
                if (resp.code == ResponseCodes.UNDER_CONSTRUCTION || resp.code == ResponseCodes.USER_NOT_EXISTS)
                {
                    if (resp.code == ResponseCodes.UNDER_CONSTRUCTION)
                        serverMaintanceWork = true;

                    MenuPopupsController mpc = UnityEngine.Object.FindObjectOfType<MenuPopupsController>();
                    // Without a MenuPopupsController in the scene, nothing is shown, but the
                    // callback is still withheld.
                    if (mpc != null)
                    {
                        mpc.ShowInfoPopup(
                            LocalizationManager.LangDictionary["Error"],
                            resp.code == ResponseCodes.UNDER_CONSTRUCTION ? LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + resp.content :
                            LocalizationManager.LangDictionary["NotAuthorized"],
                            () =>
                            {
                                // Dismissing the popup clears the saved user hash and reloads the
                                // menu for an unknown user, and quits the application during
                                // maintenance.
                                if (resp.code == ResponseCodes.USER_NOT_EXISTS)
                                {
                                    PlayerPrefs.DeleteKey("user_hash");
                                    SceneManager.LoadScene("menu");
                                }
                                else
                                {
                                    Application.Quit();
                                }
                            },
                            5
                        );
                    }
                    return;
                }
            }

            if (response != null)
                response(data);
        }
    }

    public IEnumerator LoadFile(string path, Action<Sprite> avatarHandler)
    {
        if (serverMaintanceWork)
            yield break;
        Debug.Log("LOAD FILE: " + path);
        var request = new UnityWebRequest(path, "GET");
        request.downloadHandler = new DownloadHandlerBuffer();
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log("File load error: " + request.error);
            if (avatarHandler != null)
                avatarHandler(null);
        }
        else
        {
            Debug.Log("File loaded");
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the downloaded
            // image.
            Texture2D texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, request.downloadHandler.data);
            // On a download error, the handler receives null, so callers must cope with a missing
            // sprite.
            if (avatarHandler != null)
                avatarHandler(TextureLoader.SpriteFromTex2D(texture));
        }
    }
}
