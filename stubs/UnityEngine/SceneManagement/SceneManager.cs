// Part of the Unity engine stand-in: SceneManager, whose scenes are built by builders the host registers.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        // A load takes effect at the end of the frame (between frames: at the start of the next one);
        // additive loads asked for in a scene's Awake are built before that scene's Start pass.
        public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName, false); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, mode == LoadSceneMode.Additive); }
        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene.name); }
    }
}
