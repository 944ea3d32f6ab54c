using System.Collections;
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

	private IEnumerator Start()
	{
		// The scenes requested in Awake load in the next frame, so the event waits one frame and
		// listeners find them present.
		yield return null;
		allScenesLoaded.Invoke();
	}
}
