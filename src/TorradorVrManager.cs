using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.XR;

/// <summary>
/// Class to make VR handling more easy. Detects connected controllers and gives functions to query, if an input is possible.
/// 
/// INFO:	Doesn't use the native VR-Plugin Classes.
///			Input names taken from http://docs.unity3d.com/Manual/OculusControllers.html.
/// </summary>
public class TorradorVrManager : MonoBehaviour
{

	public enum ControllerType {
		OCULUS_GO_REMOTE = 0,
		GEARVR_REMOTE = 1,
		DAYDREAM_REMOTE = 2,
		UNKNOWN = 3
	}

	private ControllerType leftController = ControllerType.UNKNOWN;
	private ControllerType rightController = ControllerType.UNKNOWN;

	/// SpecialKeys
	private const KeyCode KEY_BACK = KeyCode.Escape;

	/// Debug Text
	[SerializeField] private TextMeshProUGUI _debugText;
    
	/// Saves which controllers are detected
	private bool usingLeftController;
	private bool usingRightController;

	/// RemoteControl-Objects from the respective SDKs
	[SerializeField] private VrHandRepresentation LeftRemote;
	[SerializeField] private VrHandRepresentation RightRemote;

	/// Controller Visibility
	private bool controllersShouldBeVisible;
	
	// The currently used VR Platform will be determined on awake, and can be read through this property
	public VrPlatform CurrentVrPlatform {
		get { return _vrPlatform; }
	}
	
	/// VR Platform used - will decide how to read input and position
	private VrPlatform _vrPlatform = VrPlatform.NONE;
	
	/// Cached button states Oculus Trigger
	private bool _oculusTriggerLeft;
	private bool _oculusTriggerLeftDown;
	private bool _oculusTriggerLeftUp;
	private bool _oculusTriggerRight;
	private bool _oculusTriggerRightDown;
	private bool _oculusTriggerRightUp;
    
	/// Cached button states MixedReality
	private bool _mixedRealityTriggerLeft;
	private bool _mixedRealityTriggerLeftDown;
	private bool _mixedRealityTriggerLeftUp;
	private bool _mixedRealityTriggerRight;
	private bool _mixedRealityTriggerRightDown;
	private bool _mixedRealityTriggerRightUp;
    
	/// Cached button states HTC Vive
	private bool _viveTriggerLeft;
	private bool _viveTriggerLeftDown;
	private bool _viveTriggerLeftUp;
	private bool _viveTriggerRight;
	private bool _viveTriggerRightDown;
	private bool _viveTriggerRightUp;
    

	/// Timeout after which Controllers vanish, if they are not moved
	private bool leftHandMoved;
	private bool rightHandMoved;
	[SerializeField] private float controllerFadeOutSeconds;
	private float leftHandTimer;
	private float rightHandTimer;
	
	/// remote pose data - updated when controllers move, used for controller arm hinge modelling
	private Pose leftHandPose = Pose.identity;
	private Pose rightHandPose = Pose.identity;

	/// Update QualityAdjust
	private float fpsQualityAdjusterCountdownStart = 3f;
	private static bool isDaydream;

	private bool leftControllerPresent;
	private bool rightControllerPresent;

	private enum Hand {
		NONE = 0,
		RIGHT = 1,
		LEFT = 2,
		UNDEFINED = 3
	}

	private float framesPerSecond;
	private float lowFpsTimer;

	/// Main hand is the selection hand
	private Hand mainHand = Hand.UNDEFINED;
	/// <summary>
	/// This starts as RIGHT, so with two usable hands and no trigger release yet, the right hand
	/// leads.
	/// </summary>
	private Hand lastInputHand = Hand.RIGHT;
	private Staredown GazerObject;

	/// <summary> Which VR Platform are we using? </summary>
	public enum VrPlatform
	{
		OCULUS = 0,
		MIXED_REALITY = 1,
		VIVE = 2,
		DAYDREAM = 3,
		CARDBOARD = 4,
		NONE = 5
	}

	/// <summary> Possible inputs. Add more as needed. </summary>
	public enum UnifiedInput
	{
		FIRE = 0,
		BACK = 1,
		ANY = 2,
		NONE = 3
	}

	/// <summary> Function that is called on awake. At the moment used to identify the VR Platform we are using.
	///			 We might want to move this to an editor script, so we can switch platforms even after the game is built.
	///			 Make sure you update the VR settings when switching platforms.</summary>
	private void Awake()
	{
		IdentifyVrPlatform();
		Debug.Log("VrPlatform = " + _vrPlatform);

		// The headset rate is tried first, then the screen rate, then 90. At each step, zero or a
		// negative value means unknown.
		float refreshRate = 0f;
		if (XRDevice.isPresent) {
			refreshRate = XRDevice.refreshRate;
			Debug.Log($"using refreshrate from VR Headset: {refreshRate}");
		}

		if (refreshRate <= 0f) {
			refreshRate = Screen.currentResolution.refreshRate;
			Debug.Log($"using refreshrate from Screen: {refreshRate}");
		}

		if (refreshRate <= 0f) {
			refreshRate = 90f;
			Debug.Log($"using fallback refreshrate (hardcoded): {refreshRate}");
		}

		// The cast truncates, so 59.94 becomes 59.
		Application.targetFrameRate = (int)refreshRate;
		Debug.Log($"setting targetFPS to {Application.targetFrameRate}");

		// Player will now start looking ahead
		UpdateGazeOrigin();
	}

	/// <summary> Function to try starting VR through OpenVR. </summary>
	IEnumerator TryLoadingVr() {
		XRSettings.LoadDeviceByName("OpenVR");
		// LoadDeviceByName takes effect at the end of the frame, so XR is enabled and the platform
		// is read only after one frame.
		yield return null;
		XRSettings.enabled = true;
		Debug.Log("After TryLoadingVr");
		IdentifyVrPlatform();
		Debug.Log("VrPlatform = " + _vrPlatform);
		/// Player will now stare ahead
		UpdateGazeOrigin();
	}
	
	/// <summary> Function that identifies what VR platform we are using based on information in XRSettings and XRDevices. </summary>
	private void IdentifyVrPlatform()
	{
		Debug.Log("IdentifyVrPlatform");

		if(!XRSettings.enabled)
		{
			_vrPlatform = VrPlatform.NONE;
			return;
		}
        
		Debug.Log("XRSettings.isDeviceActive: " + XRSettings.isDeviceActive);
		Debug.Log("XRSettings.supportedDevices: ");
		foreach (var capability in XRSettings.supportedDevices)
		Debug.Log(capability);
        
		// The substring checks run in order and the first match wins. A name that matches none of
		// them leaves _vrPlatform at its previous value.
		var loadedXrDevice = XRSettings.loadedDeviceName.ToLowerInvariant();
		Debug.Log("loadedXrDevice: " + loadedXrDevice);
		
		if (loadedXrDevice.Contains("cardboard"))
		{
			_vrPlatform = VrPlatform.CARDBOARD;
			return;
		}
        
		if (loadedXrDevice.Contains("daydream"))
		{
			_vrPlatform = VrPlatform.DAYDREAM;
			return;
		}

		if (loadedXrDevice.Contains("oculus"))
		{
			_vrPlatform = VrPlatform.OCULUS;
			return;
		}

		// Turning XR off here means later calls return NONE at the first check.
		if (loadedXrDevice.Contains("none"))
		{
			_vrPlatform = VrPlatform.NONE;
			XRSettings.enabled = false;
			return;
		}

		/// On Windows detect MixedReality and Vive both here
		if (loadedXrDevice.Contains("openvr"))
		{
			// Under OpenVR the headset model decides: oculus is checked first, then vive, and
			// anything else is treated as MIXED_REALITY.
			var loadedXrDeviceName = XRDevice.model.ToLowerInvariant();
			Debug.Log("loadedXrDeviceName: " + loadedXrDeviceName);

			if (loadedXrDeviceName.Contains("oculus"))
			{
				_vrPlatform = VrPlatform.OCULUS;
				return;
			}
			
			if (loadedXrDeviceName.Contains("vive"))
			{
				_vrPlatform = VrPlatform.VIVE;
				return;
			}

			// Default
			_vrPlatform = VrPlatform.MIXED_REALITY;

		}
	}
	
	private void OnEnable() {
		// These are static events. They must be removed in OnDisable, or a disabled manager would
		// keep receiving them.
		InputTracking.nodeAdded += InputTrackingOnNodeAdded;
		InputTracking.nodeRemoved += InputTrackingOnNodeRemoved;
		InputTracking.trackingAcquired += InputTrackingOnTrackingAcquired;
		InputTracking.trackingLost += InputTrackingOnTrackingLost;
	}
	private void OnDisable() {
		InputTracking.nodeAdded -= InputTrackingOnNodeAdded;
		InputTracking.nodeRemoved -= InputTrackingOnNodeRemoved;
		InputTracking.trackingAcquired -= InputTrackingOnTrackingAcquired;
		InputTracking.trackingLost -= InputTrackingOnTrackingLost;
	}

	/// <summary>
	/// Only hand nodes matter. Added or tracking acquired marks the hand as used and present, and
	/// removed or lost marks it as unused and absent.
	/// </summary>
	private void InputTrackingOnNodeAdded(XRNodeState nodeState) {
		switch (nodeState.nodeType) {
		case XRNode.LeftHand:
			Debug.Log("InputTrackingOnNodeAdded (leftHand)");
			SetLeftControllerUsed(true);
			break;
		case XRNode.RightHand:
			Debug.Log("InputTrackingOnNodeAdded (rightHand)");
			SetRightControllerUsed(true);
			break;
		}
	}
	private void InputTrackingOnNodeRemoved(XRNodeState nodeState) {
		switch (nodeState.nodeType) {
		case XRNode.LeftHand:
			Debug.Log("InputTrackingOnNodeRemoved (leftHand)");
			SetLeftControllerUsed(false);
			break;
		case XRNode.RightHand:
			Debug.Log("InputTrackingOnNodeRemoved (rightHand)");
			SetRightControllerUsed(false);
			break;
		}
	}
	private void InputTrackingOnTrackingAcquired(XRNodeState nodeState) {
		switch (nodeState.nodeType) {
		case XRNode.LeftHand:
			Debug.Log("InputTrackingOnTrackingAcquired (leftHand)");
			SetLeftControllerUsed(true);
			break;
		case XRNode.RightHand:
			Debug.Log("InputTrackingOnTrackingAcquired (rightHand)");
			SetRightControllerUsed(true);
			break;
		}
	}
	private void InputTrackingOnTrackingLost(XRNodeState nodeState) {
		switch (nodeState.nodeType) {
		case XRNode.LeftHand:
			Debug.Log("InputTrackingOnTrackingLost (leftHand)");
			SetLeftControllerUsed(false);
			break;
		case XRNode.RightHand:
			Debug.Log("InputTrackingOnTrackingLost (rightHand)");
			SetRightControllerUsed(false);
			break;
		}
	}
    
	/// <summary> Update all members </summary>
	private void Update()
	{

		/// Try to get GazerObject
		if (GazerObject == null)
		{
			GazerObject = FindObjectOfType<Staredown>();
		}

		/// Check for Back Button on Daydream / Cardboard
		if (_vrPlatform == VrPlatform.DAYDREAM || _vrPlatform == VrPlatform.CARDBOARD)
		{
			// Only Daydream and Cardboard check the back button each frame.
			HandleApplicationQuitThroughBackOrX();
		}

		/// -------------- update  --------------
		if (_vrPlatform != VrPlatform.CARDBOARD && _vrPlatform != VrPlatform.NONE)
		{
            // Cardboard and NONE have no tracked hands, so the presence, fade-out and main hand
            // checks are skipped for them.
            UpdateTrackingInfo();
        }

        UpdateInput();
		
		/// ------------- FPS Checker --------------
		framesPerSecond = CalcFps();
		// With a target of 90 fps the limit is 67.5. Only consecutive low frames run the countdown
		// down, and any frame at or above the limit restarts it.
		if (framesPerSecond<Application.targetFrameRate*0.75f)
		{
			lowFpsTimer -= Time.deltaTime;
			if (lowFpsTimer<0)
			{
				// Each reduction compounds: 1, then 0.75, then 0.5625. Nothing here raises the
				// scale again; only resetQuality restores 1.
				XRSettings.eyeTextureResolutionScale *= 0.75f;
				lowFpsTimer = fpsQualityAdjusterCountdownStart;
			}
		} else
		{
			lowFpsTimer = fpsQualityAdjusterCountdownStart;
		}
	}

	/// <summary> check for escape button (aka back button press) and terminate application </summary>
	private void HandleApplicationQuitThroughBackOrX()
	{
		if (GetInput(UnifiedInput.BACK))
		{
			Application.Quit();
		}
	}
    
	/// <summary> Update the button states for buttons associated with axis</summary>
	private void UpdateInput()
	{
		// Daydream, Cardboard and NONE keep no cached trigger states. Daydream's button is read
		// directly in getFireInput.
		switch (_vrPlatform)
        {
            case VrPlatform.OCULUS:
                // The cached fields go in by value and come back through out, so each call reads
                // last frame's state before overwriting it.
                UpdateAxisButton("Oculus_TriggerLeft", 0.9f, 0.25f, _oculusTriggerLeft, _oculusTriggerLeftDown, _oculusTriggerLeftUp, out _oculusTriggerLeft, out _oculusTriggerLeftDown, out _oculusTriggerLeftUp);
                UpdateAxisButton("Oculus_TriggerRight", 0.9f, 0.25f, _oculusTriggerRight, _oculusTriggerRightDown, _oculusTriggerRightUp, out _oculusTriggerRight, out _oculusTriggerRightDown, out _oculusTriggerRightUp);
                
                break;
			case VrPlatform.MIXED_REALITY:
				UpdateAxisButton("MixedReality_TriggerLeft", 0.9f, 0.25f, _mixedRealityTriggerLeft, _mixedRealityTriggerLeftDown, _mixedRealityTriggerLeftUp, out _mixedRealityTriggerLeft, out _mixedRealityTriggerLeftDown, out _mixedRealityTriggerLeftUp);
				UpdateAxisButton("MixedReality_TriggerRight", 0.9f, 0.25f, _mixedRealityTriggerRight, _mixedRealityTriggerRightDown, _mixedRealityTriggerRightUp, out _mixedRealityTriggerRight, out _mixedRealityTriggerRightDown, out _mixedRealityTriggerRightUp);
				
				break;
			case VrPlatform.VIVE:
			    UpdateAxisButton("Oculus_TriggerLeft", 0.9f, 0.25f, _viveTriggerLeft, _viveTriggerLeftDown, _viveTriggerLeftUp, out _viveTriggerLeft, out _viveTriggerLeftDown, out _viveTriggerLeftUp);
			    UpdateAxisButton("Oculus_TriggerRight", 0.9f, 0.25f, _viveTriggerRight, _viveTriggerRightDown, _viveTriggerRightUp, out _viveTriggerRight, out _viveTriggerRightDown, out _viveTriggerRightUp);
			    
			    break;
        }
	}

	/// <summary> Update the button states for buttons associated with axis thresholds. This function assumes, that we get
	///			 an axis value -1<x<1. For buttons over 0, pressThreshold will usually be around 0.9, unpressThreshold around 0.25. </summary>
	private void UpdateAxisButton(string axisName, float pressThreshold, float unpressThreshold, bool buttonPressed, bool buttonDown, bool buttonUp,
									out bool newButtonPressed, out bool newButtonDown, out bool newButtonUp)
	{
		// Hysteresis: the trigger counts as pressed above pressThreshold and as released only
		// below unpressThreshold. With 0.9 and 0.25, a value of 0.5 keeps whatever state the
		// button already had.
		bool aboveThreshold = (Input.GetAxis(axisName) > pressThreshold);
		bool belowThreshold = (Input.GetAxis(axisName) < unpressThreshold);
		
		// Down is set for a single frame. On the next frame, a value still at or above
		// unpressThreshold moves it to Pressed, and a value below it goes straight to Up.
		if (aboveThreshold && (!buttonDown && !buttonPressed))
		{
			/// Going to press button
			newButtonDown = true;
			newButtonPressed = false;
			newButtonUp = false;
		}
		else if (!belowThreshold && buttonDown) /// Keep Button down
		{
			/// Keep pressed
			newButtonDown = false;
			newButtonPressed = true;
			newButtonUp = false;
		}
		else if (belowThreshold && (buttonDown || buttonPressed))
		{
			/// Let go of button
			newButtonDown = false;
			newButtonPressed = false;
			newButtonUp = true;
		}
		else /// No action
		{
			/// Not Pressed
			newButtonPressed = buttonPressed;
			// This branch runs while the trigger is held after the first held frame, or while it
			// is idle. Pressed is carried over, and Down and Up stay one-frame pulses.
			newButtonDown = false;
			newButtonUp = false;
		}
	}
    
	/// <summary> Update information about controller and/or remotes connected and their current position and orientation </summary>
	private void UpdateTrackingInfo() {
        var nodes = new List<XRNodeState>();
        UnityEngine.XR.InputTracking.GetNodeStates(nodes);
        // The moved flags are reset on every call and stay false unless a hand passes the movement
        // threshold this frame.
        rightHandMoved = leftHandMoved = false;
        foreach (var node in nodes) {
	        switch (node.nodeType) {
	        case UnityEngine.XR.XRNode.LeftHand:
		        if (node.tracked && node.TryGetPosition(out Vector3 leftPosition) && node.TryGetRotation(out Quaternion leftRotation)) {
			        // The stored pose is only replaced on movement, so slow drift builds up
			        // against the last stored pose until it exceeds 0.1 in position or 0.1 in
			        // summed Euler angle difference. Apart from the tracking events, presence is
			        // only restored by such movement.
			        if (Vector3.Distance(leftPosition, leftHandPose.position) > 0.1f || Vector3.Distance(leftRotation.eulerAngles, leftHandPose.rotation.eulerAngles) > 0.1f) {
				        /// Set the values for moved hand
				        leftHandPose.position = leftPosition;
				        leftHandPose.rotation = leftRotation;
                        leftHandMoved = true;

                        leftControllerPresent = true;
			        }
                }
                break;
	        case UnityEngine.XR.XRNode.RightHand:
		        if (node.tracked && node.TryGetPosition(out Vector3 rightPosition) && node.TryGetRotation(out Quaternion rightRotation)) {
			        if (Vector3.Distance(rightPosition, rightHandPose.position) > 0.1f || Vector3.Distance(rightRotation.eulerAngles, rightHandPose.rotation.eulerAngles) > 0.1f) {
				        /// Set the values for moved hand
				        rightHandPose.position = rightPosition;
				        rightHandPose.rotation = rightRotation;
				        rightHandMoved = true;

                        rightControllerPresent = true;
			        }
                }
		        break;
	        }
        }

        /// If there is no move controversy then it means we have a possibility to fade one or both of controllers away.
        /// This way the user is not thinking that controllers are still there if like the user is not moving the hand withthe controller attached
        
        if(controllerFadeOutSeconds > 0) {
	        // Fade-out is off when controllerFadeOutSeconds is 0 or less. The timer counts
	        // consecutive still time, so with a value of 5, a hand held still for just over 5
	        // seconds is marked as not present.
	        if (usingLeftController) {
		        /// Update hand movement timer
		        if (leftHandMoved) {
			        leftHandTimer = 0f;
		        } else /// If the hand is not moving start track specific hand fade timer
		        {
			        leftHandTimer += Time.deltaTime;
			        if (leftHandTimer > controllerFadeOutSeconds) {
				        leftControllerPresent = false;
			        }
		        }
	        }

	        if (usingRightController) {
		        /// Update hand move timer
		        if (rightHandMoved) {
			        rightHandTimer = 0f;
		        } else /// If the hand is not moving start track specific hand fade timer
		        {
			        rightHandTimer += Time.deltaTime;
			        if (rightHandTimer > controllerFadeOutSeconds) {
				        rightControllerPresent = false;
			        }
		        }
	        }
        }
        
        /// Check if anything changed with left controller
        if (usingLeftController && leftControllerPresent == false)
        {
	        // SetLeftControllerUsed is only called when used and present disagree, so
	        // UpdateMainHand runs only on an actual change.
	        SetLeftControllerUsed(false);
        } else if (usingLeftController ==false && leftControllerPresent)
        {
	        SetLeftControllerUsed(true);
        }
        
        /// Check if anything changed with right controller
        if (usingRightController && rightControllerPresent == false)
        {
	        SetRightControllerUsed(false);
        } else if (usingRightController ==false && rightControllerPresent)
        {
	        SetRightControllerUsed(true);
        }

        // This runs after both hands have been synchronised, so the check sees this frame's
        // presence.
        CheckAndFixImpossibleInputCombination();

    }

	// /!\ Overwrite mainHand & hide controllers if necessary
	private void CheckAndFixImpossibleInputCombination()
	{
		// The main hand is chosen again if it points at a hand that is no longer present, or if no
		// hand is chosen while at least one is present.
		if (mainHand == Hand.LEFT && !leftControllerPresent
		    || mainHand == Hand.RIGHT && !rightControllerPresent
		    || (mainHand == Hand.UNDEFINED || mainHand == Hand.NONE)
		    && (leftControllerPresent || rightControllerPresent))
		{
			UpdateMainHand();
		}
	}

	/// <summary> Change the visibility of the left controller/remote model </summary>
	private void SetLeftControllerUsed(bool newValue)
	{
		Debug.Log($"SetLeftControllerUsed: {newValue}");
        usingLeftController = newValue;
        leftControllerPresent = newValue;
		// Visibility is set before UpdateMainHand because that method reads IsVisible().
		LeftRemote.SetVisibility(usingLeftController && controllersShouldBeVisible);

        if (newValue && _vrPlatform == VrPlatform.DAYDREAM) {
	        // On Daydream the remote object is activated when it becomes used, and this class
	        // never deactivates it.
	        LeftRemote.gameObject.SetActive(true);
        }
        
        /// In case there was a change we need to update our main hand
        UpdateMainHand();
	}
	
	/// <summary> Change the visibility of the right controller/remote model and update input mode </summary>
	private void SetRightControllerUsed(bool newValue)
	{
		Debug.Log($"SetRightControllerUsed: {newValue}");
        usingRightController = newValue;
        rightControllerPresent = newValue;
        RightRemote.SetVisibility(usingRightController && controllersShouldBeVisible);

        if (newValue && _vrPlatform == VrPlatform.DAYDREAM) {
	        RightRemote.gameObject.SetActive(true);
        }

        /// In case there was a change we need to update our main hand
        UpdateMainHand();
	}

	private float CalcFps()
	{
		// Unscaled time keeps Time.timeScale from distorting the rate. This is the rate of the
		// last frame alone, and a zero delta gives infinity, which never counts as low.
		return 1f / Time.unscaledDeltaTime;
	}

	/// <summary> Check if user activated given input </summary>
	public bool GetInput(UnifiedInput input)
	{
		switch (input)
		{
			// FIRE and ANY both go through getFireInput, so calling either one also updates
			// lastInputHand.
			case UnifiedInput.FIRE:
				return getFireInput();
			case UnifiedInput.BACK:
				return getBackInput();
			case UnifiedInput.ANY:
				return getFireInput();
			case UnifiedInput.NONE:
				return false;
			default:
				throw new System.ArgumentOutOfRangeException(nameof(input), input, null);
		}
	}

	/// <summary> Helper function to read back input </summary>
	private bool getBackInput()
	{
		// This is true on the frame the key is released.
		return Input.GetKeyUp(KEY_BACK);
	}
	
	/// <summary> Helper function to read fire input </summary>
	private bool getFireInput()
	{
		/// Keyboard
		bool trigger = Input.GetButtonUp("Fire1");
		// Fire counts on release, not on press, because only the Up pulses are read. Fire1 counts
		// on every platform.
		bool started = false;
		if (_vrPlatform == VrPlatform.OCULUS) {
			started = (_oculusTriggerLeftUp || _oculusTriggerRightUp);
			if (started) {
				// When both triggers are released in the same frame, the left hand wins. Reading
				// fire input therefore also changes lastInputHand and can move the gaze to that
				// hand.
				lastInputHand = _oculusTriggerLeftUp ? Hand.LEFT : Hand.RIGHT;
				UpdateMainHand();
			}
		} else if (_vrPlatform == VrPlatform.MIXED_REALITY) {
			started = (_mixedRealityTriggerLeftUp || _mixedRealityTriggerRightUp);
			if (started) {
				lastInputHand = _mixedRealityTriggerLeftUp ? Hand.LEFT : Hand.RIGHT;
				UpdateMainHand();
			}
		} else if (_vrPlatform == VrPlatform.VIVE) {
			
			started = (_viveTriggerLeftUp || _viveTriggerRightUp);
			if (started) {
				lastInputHand = _viveTriggerLeftUp ? Hand.LEFT : Hand.RIGHT;
				UpdateMainHand();
			}
		} else if (_vrPlatform == VrPlatform.DAYDREAM) {
			// Daydream reads the release of its touchpad press directly and does not set
			// lastInputHand.
			started = Input.GetButtonUp("Daydream_TpPress");
		}
        
		return trigger || started;
	}

	/// <summary> Show/Hide both controllers visually, for cardboard this function will have no effect.
	///			 ControllerActivity will set visibility based on whether a controller is detected
	///			 and what its current position/activity are</summary>
	public void ShowControllers(bool newValue)
	{
		// Cardboard and NONE never show controllers, whatever is requested.
		controllersShouldBeVisible = newValue && (_vrPlatform != VrPlatform.CARDBOARD && _vrPlatform != VrPlatform.NONE);

		LeftRemote.SetVisibility(usingLeftController && controllersShouldBeVisible);
		RightRemote.SetVisibility(usingRightController && controllersShouldBeVisible);
	}
	
	/// <summary> Will update all staring components in the scene to point at what that platform considers the main gaze point.
	///			Usually this will be the main camera, for GearVR it might be a controller. </summary>
	public void UpdateGazeOrigin()
	{
		// GazerObject is only looked up in Update and OnStareDownStart. Until then this resets
		// mainHand to UNDEFINED, so a later UpdateMainHand sees a change.
		if (GazerObject == null) {
			mainHand = Hand.UNDEFINED;
			return;
		}

		switch (mainHand) {
		case Hand.NONE:
		case Hand.UNDEFINED:
			// Without a VR platform or a main camera, the gazer gets no parent.
			GazerObject.SetNewParent(_vrPlatform != VrPlatform.NONE && Camera.main != null ? Camera.main.transform : null, false);
			break;
		case Hand.RIGHT:
			GazerObject.SetNewParent(RightRemote.transform, true);
			break;
		case Hand.LEFT:
			GazerObject.SetNewParent(LeftRemote.transform, true);
			break;
		default:
			throw new System.ArgumentOutOfRangeException();
		}
	}

	/// <summary> Public Function to refresh our VR platform setting. Connect controller manually to X Platform to switch for example. </summary>
	public void UpdateVrPlatform()
	{
		// The main hand is chosen again because the platform decides whether the Cardboard
		// override to NONE applies.
		IdentifyVrPlatform();
		UpdateMainHand();
	}
	
	/// <summary> Determines what our primary input hand should be. </summary>
	private void UpdateMainHand()
	{
		// A hand counts only if it is used and its model is visible. When both hands count, the
		// hand of the last trigger release wins, and RIGHT is the default if none has been
		// recorded.
		Hand defaultMainHand = Hand.RIGHT;
		Hand prevMainHand = mainHand;

		bool leftOk = usingLeftController && LeftRemote.IsVisible();
		bool rightOk = usingRightController && RightRemote.IsVisible();

		if (!leftOk && !rightOk) {
			mainHand = Hand.NONE;
		}
		else if (leftOk && !rightOk) {
			mainHand = Hand.LEFT;
		}
		else if (!leftOk) {
			mainHand = Hand.RIGHT;
		}
		else {
			// Both are valid
			mainHand = lastInputHand == Hand.UNDEFINED || lastInputHand == Hand.NONE ? defaultMainHand : lastInputHand;
		}

		/// Cardboard doesn't have input hands of any description. Overwrite to NONE.
		if (_vrPlatform == VrPlatform.CARDBOARD) {
			mainHand = Hand.NONE;
		}

		// Only update visuals if necessary
        if (mainHand != prevMainHand) {
			// The gaze is re-parented only when the main hand really changed.
			UpdateGazeOrigin();
		}
	}

	public void resetQuality()
	{
		// This undoes every reduction made by the FPS check.
		XRSettings.eyeTextureResolutionScale = 1f;
	}

	public ControllerType GetControllerType()
	{
		var platform = CurrentVrPlatform;
		if (platform == VrPlatform.DAYDREAM)
		{
			return ControllerType.DAYDREAM_REMOTE;
		}

		if (platform == VrPlatform.OCULUS)
		{
			// On the OCULUS platform, the headset model separates the two remote types.
			var loadedXrDeviceName = XRDevice.model.ToLowerInvariant();
			if (loadedXrDeviceName.Contains("oculus"))
			{
				return ControllerType.OCULUS_GO_REMOTE;
			}
			else
			{
				return ControllerType.GEARVR_REMOTE;
			}
		}

		return ControllerType.UNKNOWN;
	}

	/// <summary> Called on Dwell Success to give VrManager a chance to update </summary>
	public void OnStareDownStart() {
		// The gazer may appear after Awake, so it is looked up again here before the main hand is
		// refreshed.
		if (GazerObject == null) {
			GazerObject = FindObjectOfType<Staredown>();
		}
		/// This one is needed in case a controller is started after the initial controller check
		UpdateMainHand();
	}
	
}
