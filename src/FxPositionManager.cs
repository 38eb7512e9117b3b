using UnityEngine;

/// <summary>
/// Turns the effects root to where the head looks: on request, or every frame while the
/// "LockSpiralToHead" preference is on.
/// </summary>
public class FxPositionManager : MonoBehaviour
{
    private bool lockToHead;

    void Start()
    {
        lockToHead = PlayerPrefs.GetInt(SettingsUiManager.lockSpiralToHeadPrefString, 0) > 0;
    }

    void Update()
    {
        if (lockToHead)
        {
            RealignSpiralToHead();
        }
    }

    public void RealignSpiralToHead()
    {
        var head = Camera.main;
        if (head == null)
        {
            return;
        }
        transform.rotation = Quaternion.LookRotation(head.transform.forward, Vector3.up);
    }
}
