/*
 * Keeps a life count capped at five and refills it over time, with the state held on GameManager
 * and saved through PlayerPrefs. Start seeds five lives on first run and, while the in-memory
 * timer is zero, restores the exit time, timer and count from PlayerPrefs. Each frame below five
 * lives, Update first credits time passed since the stored exit time through CheckRecoveryTime,
 * then counts the timer down by frame time through CalculateTimer. CalculateTimer adds lives
 * through AddLife as periods end. The labels show the countdown, the full text, or the time left
 * on unlimited lives.
 */
using DarkTonic.PoolBoss;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using dortatia;

public class LifeManager : MonoBehaviour
{
	public TextMeshProUGUI LifeCountTextMeshPro;
	public TextMeshProUGUI LifeTimeTextMeshPro;
	public Button AskForLifeButton;
	public RawImage LifeUnlimitedImage;

    /// <summary>
    /// Seconds needed to recover one life, read once in Start.
    /// </summary>
    private float mOneLifeRecoveryTime;

	/// <summary>
	/// Set from outside only through the write-only RunTimer property; Update also turns it on and
	/// off.
	/// </summary>
	[SerializeField]
	private bool mRunTimer;

	public bool RunTimer
	{
		set
		{
			mRunTimer = value;
		}
	}

	private void Start ()
	{
		if (!PlayerPrefs.HasKey(ResourcePrefab.PrefsLifeCount))
		{
			GameManager.Instance.LifeCount = 5;
			LifeCountTextMeshPro.SetText(GameManager.Instance.LifeCount.ToString());
			LifeTimeTextMeshPro.SetText(ResourcePrefab.StringFull);

			PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, GameManager.Instance.LifeCount);
			PlayerPrefs.Save();
		}

		// A zero timer is taken to mean nothing is loaded yet, so the saved values are read; a
		// nonzero timer already on GameManager is kept.
		if (GameManager.Instance.LifeTimer == 0)
		{
			// A missing exit time becomes the text of a default DateTime, which CheckRecoveryTime
			// treats as unset.
			GameManager.Instance.LifeExitDateTime = PlayerPrefs.GetString(ResourcePrefab.PrefsExitDateTime, new System.DateTime().ToString());
			GameManager.Instance.LifeTimer = PlayerPrefs.GetFloat(ResourcePrefab.PrefsLifeTimer);
			GameManager.Instance.LifeCount = PlayerPrefs.GetInt(ResourcePrefab.PrefsLifeCount, 5);
		}

		mOneLifeRecoveryTime = Utility.LifeRecoveryTime();
		if (5 - GameManager.Instance.LifeCount <= 0)
		{
			DisableAskForLifeButton();
		}
	}

	private void Update ()
	{
		// Checked only while the timer is off, so the time-away credit runs once each time lives
		// drop below five; a false result means everything was refilled and the timer stays off.
		if ((!mRunTimer) && (GameManager.Instance.LifeCount < 5) && CheckRecoveryTime())
		{
			mRunTimer = true;
		}

		if (mRunTimer)
		{
			CalculateTimer(Time.deltaTime);
		}

		if (GameManager.Instance.LifeCount < 5)
        {
            // For example, a timer of 754.6 gives 0 h, 12 min and 34 s, shown as "12:34"; hours
            // are not part of this format.
            var hours = Mathf.FloorToInt(GameManager.Instance.LifeTimer / 3600);
            var minutes = Mathf.FloorToInt((GameManager.Instance.LifeTimer - hours * 3600) / 60);
            var seconds = Mathf.FloorToInt(GameManager.Instance.LifeTimer - hours * 3600 - minutes * 60);
            LifeTimeTextMeshPro.SetText(string.Format("{0:00}:{1:00}", minutes, seconds));

            LifeCountTextMeshPro.gameObject.SetActive(true);
			LifeUnlimitedImage.gameObject.SetActive(false);
        }
		else
		{
			if (Utility.IsLifeUnlimited())
			{
                LifeCountTextMeshPro.gameObject.SetActive(false);
                LifeUnlimitedImage.gameObject.SetActive(true);
				LifeTimeTextMeshPro.SetText(string.Empty);

                // Unlimited time keeps the hours, for example 3725 s shows as 1:02:05.
                var hours = Mathf.FloorToInt(GameManager.Instance.LifeUnlimitedTimeLeft / 3600);
                var minutes = Mathf.FloorToInt((GameManager.Instance.LifeUnlimitedTimeLeft - hours * 3600) / 60);
				var seconds = Mathf.FloorToInt(GameManager.Instance.LifeUnlimitedTimeLeft - hours * 3600 - minutes * 60);
                LifeTimeTextMeshPro.SetText(string.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds));
            }
			else
			{
				LifeCountTextMeshPro.gameObject.SetActive(true);
				LifeUnlimitedImage.gameObject.SetActive(false);
				LifeCountTextMeshPro.SetText(GameManager.Instance.LifeCount.ToString());
				LifeTimeTextMeshPro.SetText(ResourcePrefab.StringFull);
			}

			// At five lives the timer stops and goes back to zero, so the next drop below five
			// starts a fresh period.
			mRunTimer = false;
			GameManager.Instance.LifeTimer = 0;
		}
	}

	private bool CheckRecoveryTime ()
	{
		// A default DateTime, an empty string or null all mean no exit time was recorded, so the
		// current time is used and no time away is credited.
		if ((GameManager.Instance.LifeExitDateTime == new System.DateTime().ToString()) || (GameManager.Instance.LifeExitDateTime == string.Empty) || (GameManager.Instance.LifeExitDateTime == null))
		{
			GameManager.Instance.LifeExitDateTime = Utility.Now().ToString();
        }

        var destTime = System.DateTime.Parse(GameManager.Instance.LifeExitDateTime);
		// Time away longer than all missing lives need refills to five at once; two missing lives
		// at 1800 s each need more than 3600 s.
		if (Utility.Now().Subtract(destTime).TotalSeconds > mOneLifeRecoveryTime * (5 - GameManager.Instance.LifeCount))
		{
			GameManager.Instance.LifeCount = 5;
			LifeCountTextMeshPro.SetText(GameManager.Instance.LifeCount.ToString());

			GameManager.Instance.LifeTimer = 0;

			DisableAskForLifeButton();
			return false;
		}

		// Otherwise the whole time away is handed to CalculateTimer as one step.
		CalculateTimer((float) Utility.Now().Subtract(destTime).TotalSeconds);
		return true;
	}
	
	private void CalculateTimer (float duration)
	{
		// Durations under one second are taken as frame ticks, and an expired or unset timer then
		// restarts at one full period; longer durations are time-away credits.
		if ((GameManager.Instance.LifeTimer <= 0) && (duration < 1))
		{
			GameManager.Instance.LifeTimer = mOneLifeRecoveryTime;
		}
		
		if (GameManager.Instance.LifeTimer <= duration)
		{
			if (duration < 1)
			{
				AddLife(1);
				GameManager.Instance.LifeTimer = mOneLifeRecoveryTime;
			}
			else if (duration >= mOneLifeRecoveryTime)
			{
				AddLife(1 + (int) ((duration - GameManager.Instance.LifeTimer) / mOneLifeRecoveryTime));
				// For example, 3500 s away with 100 s left and 1800 s per life adds 2 lives and
				// leaves 200 s: the timer's end, then one more life per full period.
				GameManager.Instance.LifeTimer = mOneLifeRecoveryTime - (duration - GameManager.Instance.LifeTimer) % mOneLifeRecoveryTime;
			}
			else
			{
				AddLife(1);
				// For example, 100 s left, 600 s away and 1800 s per life add one life and leave
				// 1800 - 500 = 1300 s.
				GameManager.Instance.LifeTimer = mOneLifeRecoveryTime - (duration - GameManager.Instance.LifeTimer);
			}
		}
		else
		{
			GameManager.Instance.LifeTimer -= duration;
			// Moving the exit time forward on each step means a later CheckRecoveryTime counts
			// only the time after the last counted step.
			GameManager.Instance.LifeExitDateTime = Utility.Now().ToString();
            LifeCountTextMeshPro.SetText(GameManager.Instance.LifeCount.ToString());
        }
    }

	public void AddLife (int count)
	{
		// Over-adding is clamped, so adding 3 to 4 lives gives 5.
		GameManager.Instance.LifeCount += count;
		
		if (GameManager.Instance.LifeCount > 5)
		{
			GameManager.Instance.LifeCount = 5;
		}

        if (5 - GameManager.Instance.LifeCount <= 0)
        {
            DisableAskForLifeButton();
        }

        // Saves the exit time, timer and count as they stand at the moment a life is added.
        PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, Utility.Now().ToString());
		PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, GameManager.Instance.LifeTimer);
		PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, GameManager.Instance.LifeCount);
		PlayerPrefs.Save();

		LifeCountTextMeshPro.SetText(GameManager.Instance.LifeCount.ToString());
	}

    private void DisableAskForLifeButton()
    {
        AskForLifeButton.gameObject.SetActive(false);
    }

	public void AskForLifeButtonOnClick ()
	{
        SoundManager.Instance.playButtonClick();
        var canvas = Utility.FindCanvas();
		if (canvas)
		{
			var askForLifePopupTransform = PoolBoss.Spawn("Ask For Life Popup", Vector3.zero, Quaternion.identity, canvas.transform);
			askForLifePopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
			askForLifePopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
			askForLifePopupTransform.GetComponent<AskForLifePopup>().Show();
		}
	}
}
