using UnityEngine;

/// <summary>A tracked controller; its child objects are the visible model.</summary>
public class VrHandRepresentation : MonoBehaviour
{
    private bool visible = true;

    public void SetVisibility(bool visibility)
    {
        visible = visibility;
        for (var i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(visibility);
        }
    }

    public bool IsVisible()
    {
        return visible;
    }
}
