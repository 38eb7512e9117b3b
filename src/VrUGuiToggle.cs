using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A toggle of the VR UI: activating it flips IsOn and raises OnValueChanged; setting IsOn from
/// code raises nothing. The checkmark object shows the state.
/// </summary>
public class VrUGuiToggle : MonoBehaviour, iVrGui
{
    public GameObject Checkmark;
    public bool isGazeActivatable = true;
    public UnityEvent OnValueChanged = new UnityEvent();
    [SerializeField] private bool isOn;

    public bool IsOn
    {
        get { return isOn; }
        set
        {
            isOn = value;
            if (Checkmark != null)
            {
                Checkmark.SetActive(value);
            }
        }
    }

    public bool IsGazeActivatable()
    {
        return isGazeActivatable;
    }

    public void Activate()
    {
        IsOn = !IsOn;
        OnValueChanged.Invoke();
    }

    public void OnGazeEnter()
    {
    }

    public void OnGazeLeft()
    {
    }
}
