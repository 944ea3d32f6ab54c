// Part of the Unity engine stand-in: canvas, audio, animation and other components that hold values and do nothing.
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        /// <summary>
        /// Does nothing here, whereas Unity recomputes the layout of every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
    }

    public sealed class Mesh : Object { }

    public sealed class Camera : Behaviour
    {
        // No projection: a screen point is taken as the world point.
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] materials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }
    public class Material : Object { }

    // Holds the parameters it is given; there are no animations to play. An animation event that
    // the scene declares (EngineHost.AnimationEvent) is called as its clip would end it.
    public class Animator : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
        internal readonly System.Collections.Generic.List<(string parameter, bool value, string function)> events = new System.Collections.Generic.List<(string, bool, string)>();
        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            foreach (var e in events.ToArray())
                if (e.parameter == name && e.value == value) Engine.SendMessage(gameObject, e.function);
        }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        /// <summary>
        /// The trigger stays set because nothing here consumes it, whereas Unity resets a trigger
        /// when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void Rebind() { parameters.Clear(); }
    }

    public sealed class AudioClip : Object
    {
        float[] samples = new float[0];
        public int frequency { get; private set; }
        public int channels { get; private set; } = 1;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < samples.Length; i++) data[i] = samples[start + i];
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < samples.Length; i++) samples[start + i] = data[i];
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>
        /// Play and Stop do nothing in this stub, so no clip is ever heard, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
