/*
 * Drives the first load screen: it records the active scene, starts the Facebook wrapper and shows
 * LoadManager's status each frame as spaced words. When the status reaches CompleteUiHandle,
 * FacebookIsNotLoggedIn or FacebookLogInError, it loads the main scene once.
 */
using System.Text.RegularExpressions;
using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadSceneManager : MonoBehaviour
{
	public Text StatusText;

	private bool mLoadFinish = true;

	private void Start ()
	{
		GameManager.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;
		LoadManager.Instance.Init();

		FacebookWrapper.Init();
	}

	private void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}

        // Splits the enum name at each lowercase-to-uppercase change, so LoadFacebookInfoComplete
        // shows as "Load Facebook Info Complete".
        StatusText.text = Regex.Replace(LoadManager.Instance.Status.ToString(), "([a-z])([A-Z])", "$1 $2");

		if (mLoadFinish)
		{
			if ((LoadManager.Instance.Status == LoadStatus.CompleteUiHandle) || (LoadManager.Instance.Status == LoadStatus.FacebookIsNotLoggedIn) || (LoadManager.Instance.Status == LoadStatus.FacebookLogInError))
			{
				// Cleared before loading so the scene load is asked for only once.
				mLoadFinish = false;
				SceneManager.LoadScene("Main Scene");
			}
		}
	}
}
