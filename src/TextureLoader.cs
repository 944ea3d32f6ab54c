using System;
using System.IO;
using UnityEngine;

public class TextureLoader : MonoBehaviour
{
    public static Sprite SpriteFromTex2D(Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Lets the user pick an image on the device; a picked PNG or JPEG goes to the callback.
    /// </summary>
    public void StartPickImage(Action<Texture2D> picked)
    {
        ImagePicker.PickImage(path =>
        {
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(File.ReadAllBytes(path)))
            {
                picked(texture);
            }
        });
    }
}
