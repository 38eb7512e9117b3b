/*
 * Turns its GameObject off at Start and on each enable when the platform's presence in
 * platformFilterMask differs from activeOnMaskInclusion; it never turns it back on.
 */
using UnityEngine;

public class PlatformDependendGameObject : MonoBehaviour
{
    [SerializeField]
    private bool activeOnMaskInclusion;
    [SerializeField]
    private System.Collections.Generic.List<RuntimePlatform> platformFilterMask = new System.Collections.Generic.List<RuntimePlatform>();

    void Start()
    {
        DeactivateIfNeedBe();
    }

    void OnEnable()
    {
        DeactivateIfNeedBe();
    }

    private void DeactivateIfNeedBe()
    {
        // E.g. true with only Android listed keeps it on Android only, while false with Android
        // listed hides it there.
        if (activeOnMaskInclusion == platformFilterMask.Contains(Application.platform))
        {
            return;
        }

        gameObject.SetActive(false);
    }
}
