// Plain stand-in for the Unity engine: UI (UnityEngine.UI, TMPro), UnityEvent and XR.
// The host reads texts and invokes onClick/onValueChanged as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> listeners = new List<Delegate>();
        internal UnityEventBase Remapped(Func<Delegate, Delegate> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.Select(remap).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction l in listeners.ToList()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (UnityAction<T0> l in listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool fillCenter = true;
        internal override string Describe() =>
            $"color {color} sprite {sprite?.name} texture {(sprite == null ? "none" : sprite.texture.width + "x" + sprite.texture.height)} size {rectTransform.sizeDelta}";
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        internal override string Describe() => "interactable " + interactable;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOn_;
        public bool isOn
        {
            get => isOn_;
            set { if (isOn_ == value) return; isOn_ = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => "isOn " + isOn_ + " interactable " + interactable;
    }

}

namespace TMPro
{
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
        internal override string Describe() => "text \"" + text + "\" color " + color;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        string text_ = "";
        public string text
        {
            get => text_;
            set { value ??= ""; if (text_ == value) return; text_ = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => "text \"" + text_ + "\" interactable " + interactable + " color " + GetComponent<Image>()?.color;
    }
}

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        internal Vector3 position;
        internal Quaternion rotation;
        /// <summary>
        /// Both getters return the stored pose and the node's tracked flag; Unity instead reports
        /// whether that particular value is available for the node.
        /// </summary>
        public bool TryGetPosition(out Vector3 p) { p = position; return tracked; }
        public bool TryGetRotation(out Quaternion r) { r = rotation; return tracked; }
    }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive => enabled && XRDevice.isPresent;
        /// <summary>
        /// This stub uses a fixed list that the host can set; in Unity the list is read-only and
        /// comes from the devices included at build time.
        /// </summary>
        public static string[] supportedDevices { get; set; } = { "None", "Oculus", "OpenVR", "daydream", "cardboard" };
        public static string loadedDeviceName { get; set; } = "";
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        /// <summary>
        /// This stub sets loadedDeviceName at once and checks nothing; Unity loads the device at
        /// the beginning of the next frame.
        /// </summary>
        public static void LoadDeviceByName(string deviceName) => loadedDeviceName = deviceName;

        internal static void Reset()
        {
            enabled = false; loadedDeviceName = ""; eyeTextureResolutionScale = 1f;
            XRDevice.isPresent = false; XRDevice.model = ""; XRDevice.refreshRate = 0;
            InputTracking.nodes.Clear();
            InputTracking.nodeAdded = InputTracking.nodeRemoved = InputTracking.trackingAcquired = InputTracking.trackingLost = null;
        }
    }

    public static class XRDevice
    {
        public static bool isPresent { get; set; }
        public static float refreshRate { get; set; }
        public static string model { get; set; } = "";
    }

    public static class InputTracking
    {
        internal static readonly Dictionary<XRNode, XRNodeState> nodes = new Dictionary<XRNode, XRNodeState>();
        public static Action<XRNodeState> nodeAdded, nodeRemoved, trackingAcquired, trackingLost;

        public static void GetNodeStates(List<XRNodeState> states) { states.Clear(); states.AddRange(nodes.Values); }

        /// <summary>The host's side: a tracked node at a pose (added the first time).</summary>
        public static void SetNode(XRNode node, Vector3 position, Quaternion rotation)
        {
            bool added = !nodes.TryGetValue(node, out var old);
            var state = new XRNodeState { nodeType = node, tracked = true, position = position, rotation = rotation };
            nodes[node] = state;
            if (added) nodeAdded?.Invoke(state);
            else if (!old.tracked) trackingAcquired?.Invoke(state);
        }

        /// <summary>The host's side: a node's tracking is lost (it stays listed, untracked).</summary>
        public static void LoseNode(XRNode node)
        {
            if (!nodes.TryGetValue(node, out var state)) return;
            state.tracked = false;
            nodes[node] = state;
            trackingLost?.Invoke(state);
        }
    }
}
