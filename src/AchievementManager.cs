/*
 * Reports Google-Play-style social achievement progress through Unity's Social API, using each
 * enum name as the achievement id. Awake publishes the single instance, Start authenticates the
 * local user, and reports are sent only after authentication succeeds.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
	private void Awake()
	{
		AchievementManager.Instance = this;
	}

	private void Start()
	{
		Social.localUser.Authenticate(delegate(bool success)
		{
			// The callback can arrive after gameplay has begun; reports made before then are
			// dropped, not queued.
			this.initialized = success;
		});
	}

	private void OnApplicationQuit()
	{
	}

	public void UnlockAchievement(AchievementManager.AchievementID id)
	{
		this.SetAchievementProgress(id, 100);
	}

	public void SetAchievementProgress(AchievementManager.AchievementID id, int value)
	{
		// Progress is a percentage; 100 unlocks the achievement.
		if (this.initialized)
			Social.ReportProgress(id.ToString(), value, null);
	}

	public static AchievementManager Instance;

	/// <summary>
	/// Stays false on failed authentication, so all later reports are skipped.
	/// </summary>
	private bool initialized;

	public enum AchievementID
	{
		GrowFlower,
		ReviveFlower,
		GrowThree,
		UselessMove,
		LevelsCompleteSection1,
		LevelsCompleteSection2,
		LevelsCompleteSection3,
		LevelsCompleteSection4,
		LevelsCompleteSection5,
		LevelsCompleteSection6,
		LevelsComplete,
		ReachEnding
	}
}
