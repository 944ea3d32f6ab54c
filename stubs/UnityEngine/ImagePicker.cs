// Part of the Unity engine stand-in: the device's image gallery (a native plugin on a phone). The
// person answers a pick with the typed command `pick FILE`.
using System;

namespace UnityEngine
{
    public static class ImagePicker
    {
        static Action<string> pending;

        // Opens the gallery; the callback gets the chosen file's path.
        public static void PickImage(Action<string> picked) { pending = picked; }

        internal static string Answer(string file)
        {
            if (pending == null) return "error: no image is asked for";
            if (!System.IO.File.Exists(file)) return "error: no file " + file;
            var picked = pending;
            pending = null;
            picked(System.IO.Path.GetFullPath(file));
            return "picked " + file;
        }
    }
}
