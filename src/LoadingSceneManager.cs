/*
 * Serves as an in-between loading scene. It takes and clears GameManager's target scene name, then
 * loads that scene asynchronously. It logs how long the load took and then destroys itself.
 * DontDestroyOnLoad keeps the object, and with it the coroutine, alive through the scene switch,
 * so the timing can finish.
 */
using System.Collections;
using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;
using dortatia;

public class LoadingSceneManager : MonoBehaviour
{
	private void Start ()
	{
        DontDestroyOnLoad(gameObject);
		GameManager.Instance.ActiveSceneName = SceneManager.GetActiveScene().name;

		StartCoroutine(LoadTargetScene());
	}

	private IEnumerator LoadTargetScene ()
	{
        yield return new WaitForSeconds(0.1f);

        var targetScene = GameManager.Instance.TargetSceneName;
        // Cleared right after reading, so any later run of this coroutine finds no target and
        // loads nothing.
        GameManager.Instance.TargetSceneName = string.Empty;

		if (!string.IsNullOrEmpty(targetScene))
		{
            var loadingTime = Time.realtimeSinceStartup;
            var async = SceneManager.LoadSceneAsync(targetScene);
            // Unity stops async loading at progress 0.9 while activation is held; allowing
            // activation then lets isDone become true and ends the loop.
            async.allowSceneActivation = false;
            while (!async.isDone)
            {
                if (async.progress >= 0.9f)
                {
                    async.allowSceneActivation = true;
                }
                yield return new WaitForSeconds(0.1f);
            }

            // Real time since startup ignores timeScale; the figure includes the 0.1 s polling
            // waits.
            loadingTime = Time.realtimeSinceStartup - loadingTime;
            AnalyticsManager.Instance.logSceneLoadingTime(targetScene, loadingTime);

            Destroy(gameObject, 0.1f);
		}
	}
}
