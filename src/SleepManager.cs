/*
 * Stops the screen from sleeping from Start onward. The earlier timeout is remembered so
 * ResetSleepTimeout can restore it.
 */
using UnityEngine;

public class SleepManager : MonoBehaviour
{
    private int originalSleepTimeout;

	void Start ()
    {
        originalSleepTimeout = Screen.sleepTimeout;
        DisableSleepTimeout();
	}

    public void ResetSleepTimeout()
    {
        Screen.sleepTimeout = originalSleepTimeout;
    }

    public void DisableSleepTimeout()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

}
