using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;

// On "Map Scene Manager" in the map scene.
public class MapSceneManager : MonoBehaviour
{
	private void Start ()
	{
		GameManager.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;
	}

	// Re-runs HandleUi on every level button of the map, e.g. after the progress changed.
	public void HandleLevelUi ()
	{
		foreach (var level in FindObjectsOfType<LevelUiManager>())
		{
			level.HandleUi();
		}
	}
}
