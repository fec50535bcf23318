/*
 * Holds timing values for an attract video; Start and Update have empty bodies.
 */
using UnityEngine;

public class AttractVideoPlayer : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public float initialWaitTime = 10f;

	public float waitTimeBetweenVideos = 5f;

	private float lastInputTime;

	private float lastVideoPlayedTime;
}
