using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A button of the VR UI: activated by gaze dwell, Fire1 while gazed at, or (if allowed) a mouse click.
/// </summary>
public class VrUGuiButton : MonoBehaviour, iVrGui
{
    public bool isMouseClickable = true;
    public bool isGazeActivatable = true;
    public UnityEvent OnActivate = new UnityEvent();

    public bool IsGazeActivatable()
    {
        return isGazeActivatable;
    }

    public void Activate()
    {
        OnActivate.Invoke();
    }

    public void OnGazeEnter()
    {
    }

    public void OnGazeLeft()
    {
    }
}
