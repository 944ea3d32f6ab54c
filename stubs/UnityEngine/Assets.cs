// Part of the Unity engine stand-in: the asset types (TextAsset, Texture2D, Sprite) and ImageConversion.
// Nothing is drawn: a texture keeps its image file's bytes and reads its size from the PNG or JPEG header.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public byte[] bytes { get { return (byte[])data.Clone(); } }

        // UTF-8, without a byte order mark.
        public string text
        {
            get
            {
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }

        public override string ToString() { return text; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] imageBytes;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip chain arguments are ignored in this stub, unlike Unity, which creates
        /// the texture in that format, with a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Every Apply overload does nothing in this stub, whereas Unity uploads the changed pixels
        /// to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        /// <summary>
        /// The pivot and pixelsPerUnit are not kept here, while Unity's sprite uses them for its
        /// pivot point and its size in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public static class ImageConversion
    {
        // Keeps the image file and takes its size; false (texture unchanged) when it is neither PNG nor JPEG.
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || !(PngSize(data, out int w, out int h) || JpegSize(data, out w, out h))) return false;
            tex.imageBytes = (byte[])data.Clone();
            tex.width = w;
            tex.height = h;
            return true;
        }

        // The image file the texture was loaded from, as it was (no re-encoding here).
        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return Stored(tex); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return Stored(tex); }

        /// <summary>
        /// With no image loaded this gives an empty array, and the JPEG quality is ignored, whereas
        /// Unity encodes the texture's own pixels at that quality.
        /// </summary>
        static byte[] Stored(Texture2D tex) { return tex.imageBytes == null ? new byte[0] : (byte[])tex.imageBytes.Clone(); }

        static int BigEndian(byte[] d, int i, int count)
        {
            int value = 0;
            for (int k = 0; k < count; k++) value = value << 8 | d[i + k];
            return value;
        }

        static bool PngSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (d[i] != signature[i]) return false;
            width = BigEndian(d, 16, 4);
            height = BigEndian(d, 20, 4);
            return true;
        }

        // Walks the JPEG segments to the first start-of-frame marker.
        static bool JpegSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0x01 || marker >= 0xD0 && marker <= 0xD8) { i += 2; continue; }
                int length = BigEndian(d, i + 2, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (i + 8 >= d.Length) return false;
                    height = BigEndian(d, i + 5, 2);
                    width = BigEndian(d, i + 7, 2);
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }
}
