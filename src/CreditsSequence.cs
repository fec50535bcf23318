/*
 * Runs the end credits as a coroutine that shows one child of the screen root at a time, timing
 * each screen and triggering the title, second-last and last animators along the way. Update hides
 * the screens while paused or off the last level, and cancels the coroutine when the last level is
 * left while it plays. After the final screen it fades the environment out, unlocks the ending
 * achievement, restarts the game at level 0 and fades back in. reachedThankyou is read by cutscene
 * entities to hold them back until the last screen appears.
 */
using System.Collections;
using UnityEngine;

public class CreditsSequence : MonoBehaviour
{
    public static CreditsSequence Instance;

    public float startTime;
    public float timeBetweenScreens;
    public Transform screenRoot;
    public Animator titleAnimator;
    public Animator lastAnimator;
    public Animator secondLastAnimator;
    public float earlyStart;

    public bool playing;
    public bool reachedThankyou;

    void Awake()
    {
        Instance = this;
    }

    public void Update()
    {
        if (LevelManager.Instance.onLastLevel)
        {
            screenRoot.gameObject.SetActive(!LevelManager.Instance.paused);
        }
        else
        {
            screenRoot.gameObject.SetActive(false);
            if (playing)
            {
                StopAllCoroutines();
                playing = false;
            }
        }
    }

    public void Play()
    {
        StopAllCoroutines();
        StartCoroutine(play_cr());
    }

    System.Collections.IEnumerator play_cr()
    {
        playing = true;
        reachedThankyou = false;
        for (int i = 0; i < screenRoot.childCount; i++)
        {
            screenRoot.GetChild(i).gameObject.SetActive(false);
        }

        // The first screen appears earlyStart seconds early, and that time is added back to its
        // duration.
        yield return new WaitForSeconds(startTime - earlyStart);

        for (int i = 0; i < screenRoot.childCount; i++)
        {
            for (int j = 0; j < screenRoot.childCount; j++)
            {
                screenRoot.GetChild(j).gameObject.SetActive(i == j);
            }

            // Leaving the last level ends the loop; break jumps to the closing fade and restart
            // steps below.
            if (!LevelManager.Instance.onLastLevel)
            {
                break;
            }

            if (i == 0)
                titleAnimator.Play("Show", 0, 0);

            if (i == 1)
            {
                // The second screen marks the current level complete and shows the next-level
                // button.
                LevelManager.Instance.currentLevel.complete = true;
                NextLevelButton.Instance.Show();
            }

            float waitTime = timeBetweenScreens;
            if (i == 0)
            {
                waitTime += earlyStart;
            }
            else if ((i > 4 && i < 10) || i > 12)
            {
                // Screens 5 to 9 and 13 onward stay 1.5 times as long; with timeBetweenScreens of
                // 3, they last 4.5 s.
                waitTime *= 1.5f;
            }


            if (i == screenRoot.childCount - 2)
                secondLastAnimator.Play("Idle", 0, 0);

            if (i == screenRoot.childCount - 1)
            {
                lastAnimator.Play("FadeIn", 0, 0);
                reachedThankyou = true;
            }

            yield return new WaitForSeconds(waitTime);

            // The second-last screen shows for waitTime, fades out, then holds waitTime plus 1.5
            // s; with 3 s that is 3 s, then 4.5 s before the last screen.
            if (i == screenRoot.childCount - 2)
            {
                secondLastAnimator.Play("FadeOut", 0, 0);
                yield return new WaitForSeconds(waitTime + 1.5f);
            }

            if (i == screenRoot.childCount - 1)
                lastAnimator.Play("FadeOut", 0, 0);
        }

        // playing is cleared before the level restarts, so Update will not cancel this coroutine
        // when InitGame changes the level.
        yield return new WaitForSeconds(2.3f);
        playing = false;
        Environment.Instance.FadeOut();
        yield return new WaitForSeconds(7f);
        AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.ReachEnding);
        LevelManager.Instance.InitGame(0, true);
        Environment.Instance.FadeIn();
    }
}
