/*
 * Treats each child of this object as one spiral, keeps one of them shown and cycles through them
 * with wraparound. When a ScreenFader exists, the switch is hidden behind a fade-out and fade-in,
 * and busy drops new requests until the fade-in finishes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SpiralChanger : MonoBehaviour
{
    [SerializeField] private ScreenFader ScreenFader;

    private bool busy;

    private List<GameObject> spirals = new List<GameObject>();

    /// <summary>
    /// -1 means no spiral has been chosen yet; SetSpiral falls back to the first child in that
    /// case.
    /// </summary>
    private int activechild = -1;

    // Use this for initialization
    void Start () {
        // SetSpiral may fill the list before Start runs, and this check stops children from being
        // added twice or the choice being reset.
        if (spirals.Count == 0)
        {
            BuildSpiralsArray();
            activechild = 0;
            spirals[activechild].SetActive(true);
        }
        // The lookup runs after the first spiral is shown and replaces the inspector value with
        // whichever fader is found in the scene, or null.
        ScreenFader = FindObjectOfType<ScreenFader>();
	}

    private void BuildSpiralsArray()
    {
        int cCount = transform.childCount;
        for (int i = 0; i < cCount; ++i)
        {
            spirals.Add(transform.GetChild(i).gameObject);
        }
    }

    public void NextSpiral()
    {
        // Without a fader, the switch happens at once and busy is never set.
        if (ScreenFader == null) {
            SetNextSpiral();
            return;
        }

        // Requests made while a fade is running are ignored, not queued.
        if (busy) return;

        busy = true;
        ScreenFader.FadeOut(0.125f, SetNextSpiral);
    }

    public void PreviousSpiral()
    {
        if (ScreenFader == null) {
            SetPreviousSpiral();
            return;
        }

        if (busy) return;

        busy = true;
        ScreenFader.FadeOut(0.125f, SetPreviousSpiral);
    }

    private void SetNextSpiral()
    {
        ChangeSpiral(1);
    }

    private void SetPreviousSpiral()
    {
        ChangeSpiral(-1);
    }

    private void ChangeSpiral(int modifier)
    {
        spirals[activechild].SetActive(false);
        activechild += modifier;
        // Indices wrap around; with 3 spirals, 2 + 1 becomes 0 and 0 - 1 becomes 2.
        if (activechild < 0) activechild = spirals.Count - 1;
        else if (activechild >= spirals.Count) activechild = 0;
        spirals[activechild].SetActive(true);
        if (ScreenFader != null) {
            // busy is cleared only after the fade-in completes.
            ScreenFader.FadeIn(0.125f, delegate {
                busy = false;
            });
        }
    }

    public void SetSpiral(string prefabName)
    {
        if (spirals.Count == 0)
        {
            BuildSpiralsArray();
        }

        // Names are compared exactly but case-insensitively. Each child whose name matches is
        // turned on, and activechild ends on the last match.
        string lowerPrefabName = prefabName.ToLowerInvariant();
        int activeIndex = -1;
        for (int i = 0; i < spirals.Count; i++)
        {
            // Set the prefab to active if the name matches
            if (spirals[i].name.ToLowerInvariant().Equals(lowerPrefabName))
            {
                activeIndex = i;
                spirals[activeIndex].SetActive(true);
                activechild = i;
            }
            else
            {
                spirals[i].SetActive(false);
            }
        }
        // With no match, the loop has turned every spiral off, so the previous choice, or the
        // first child if none was made, is shown again.
        if (activeIndex == -1)
        {
            if (activechild == -1) activechild = 0;
            spirals[activechild].SetActive(true);
        }
    }
}
