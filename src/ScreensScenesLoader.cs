using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ScreensScenesLoader : MonoBehaviour
{
	public string[] scenes;
	public UnityEvent allScenesLoaded;

	private void Awake()
	{
		for (int i = 0; i < scenes.Length; i++)
		{
			// Scenes load additively in array order, adding to the current scene.
			SceneManager.LoadScene(scenes[i], LoadSceneMode.Additive);
		}
	}

	private void Start()
	{
		// Start runs after Awake, once the scenes requested in Awake are loaded, so listeners can
		// expect them to be present.
		allScenesLoaded.Invoke();
	}
}
