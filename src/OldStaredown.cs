/*
 * Runs a gaze pointer: each frame a forward ray picks the iVrGui under the gaze and moves the
 * Pointer to the hit point or to MaxDistance. Dwelling GazeToActivateTime seconds on a
 * gaze-activatable target activates it once, and Fire1 activates it at any time. Changing or
 * losing the target calls OnGazeLeft and OnGazeEnter and resets progress. Subclasses can override
 * FireInput and OnDwellActivated.
 */
using UnityEngine;

public class OldStaredown : MonoBehaviour
{
    public Transform Pointer;
    private Renderer gazeProgressRenderer;
    public float MaxDistance;
    public LayerMask LayerMask;
    public float GazeToActivateTime = 2f;
    private float currentGazeTimeLeft;
    public float gazeProgress;
    private iVrGui currentVrGuiObject;
    private bool currentVrObjectAlreadyActivated;
    protected bool gazeActivation = true;

    private void Start()
    {
        // Needs the Pointer to have a child; that child's Renderer shows dwell progress through
        // its _Cutoff value.
        gazeProgressRenderer = Pointer.GetChild(0).GetComponent<Renderer>();

        if (gazeProgressRenderer == null)
        {
            Debug.LogError("no GazeProgressRenderer DirectoryNotFoundException!!");
        }
    }

    private void Update()
    {
        // read every frame, whatever is gazed at
        var fire = FireInput();
        RaycastHit raycastHit;
        if (Physics.Raycast(new Ray(transform.position, transform.forward), out raycastHit, MaxDistance, LayerMask))
        {
            Pointer.localPosition = new Vector3(0, 0, raycastHit.distance);
            // Hits on objects without iVrGui clear the target, but the pointer still stops at
            // them.
            var current = raycastHit.transform.GetComponent<iVrGui>();
            if (current != null)
            {
                if (current == currentVrGuiObject)
                {
                    // Dwell runs only while gazeActivation is on, the target allows it and it has
                    // not fired yet, so dwell activates a target at most once per gaze.
                    if (gazeActivation && currentVrGuiObject.IsGazeActivatable() && !currentVrObjectAlreadyActivated)
                    {
                        currentGazeTimeLeft -= Time.deltaTime;
                        // E.g. with GazeToActivateTime 2, after 0.5 s the time left is 1.5 and
                        // progress is 0.25.
                        gazeProgress = 1f - currentGazeTimeLeft / GazeToActivateTime;
                        UpdateGazeProgressVisuals();
                        if (currentGazeTimeLeft < 0)
                        {
                            currentVrGuiObject.Activate();
                            currentVrObjectAlreadyActivated = true;
                            OnDwellActivated();
                        }
                    }

                    // Fire activates even after a dwell activation, so each press activates again,
                    // and it skips OnDwellActivated.
                    if (fire)
                    {
                        currentVrGuiObject.Activate();
                        currentVrObjectAlreadyActivated = true;
                        gazeProgress = 0f;
                        UpdateGazeProgressVisuals();
                    }
                }
                else
                {
                    if (currentVrGuiObject != null)
                    {
                        clearCurrentGuiObject();
                    }

                    currentVrGuiObject = current;
                    currentVrGuiObject.OnGazeEnter();
                    if (currentVrGuiObject.IsGazeActivatable())
                    {
                        // The timer restarts only on entering a new target; a non-activatable
                        // target leaves it untouched because dwell never runs for it.
                        currentGazeTimeLeft = GazeToActivateTime;
                    }
                }
            }
            else
            {
                clearCurrentGuiObject();
            }
        }
        else
        {
            clearCurrentGuiObject();
            Pointer.localPosition = new Vector3(0, 0, MaxDistance);
        }
    }

    protected virtual bool FireInput()
    {
        return Input.GetButtonDown("Fire1");
    }

    protected virtual void OnDwellActivated()
    {
    }

    private void clearCurrentGuiObject()
    {
        if (currentVrGuiObject != null)
        {
            currentVrGuiObject.OnGazeLeft();
            currentVrGuiObject = null;
            currentVrObjectAlreadyActivated = false;
            gazeProgress = 0f;
            UpdateGazeProgressVisuals();
        }
    }

    private void UpdateGazeProgressVisuals()
    {
        // Cutoff is 1 − progress clamped to [0.04, 1]: progress 0 gives 1, 0.25 gives 0.75, and 1
        // or more gives 0.04.
        var ratio = Mathf.Min(1f, Mathf.Max(1f - gazeProgress, 0.04f));
        gazeProgressRenderer.material.SetFloat("_Cutoff", ratio);
    }
}
