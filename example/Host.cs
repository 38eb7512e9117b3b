// The host's part (what Unity and a user do): runs frames and turns typed commands into input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Example
{
    public class Host
    {
        public const float FrameTime = 1f / 30f;
        readonly TextWriter output;
        Dictionary<GameObject, string> shownTexts = new Dictionary<GameObject, string>();

        public Host(TextWriter output)
        {
            this.output = output;
            Engine.SceneLoaded += scene => output.WriteLine("scene: " + scene);
        }

        public bool Quit => Application.QuitRequested;

        public void Start(string scene)
        {
            Engine.LoadScene(scene);
            Engine.Frame(FrameTime);
            PrintChangedTexts();
        }

        /// <summary>Runs one command and the frames after it, then prints what changed on screen.</summary>
        public void Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0) return;
            var args = words.Skip(1).ToArray();
            switch (words[0])
            {
                case "wait": Engine.Run(float.Parse(args[0], CultureInfo.InvariantCulture), FrameTime); break;
                case "key": Press(pressed => Input.PressKey(Enum.Parse<KeyCode>(args[0]), pressed)); break;
                case "button": Press(pressed => Input.PressButton(args[0], pressed)); break;
                case "axis": Input.SetAxis(args[0], float.Parse(args[1], CultureInfo.InvariantCulture)); Engine.Frame(FrameTime); break;
                case "click": Click(args[0]); Engine.Frame(FrameTime); break;
                case "look": Look(Find(args[0])); Engine.Frame(FrameTime); break;
                case "mouse":
                    Input.mousePosition = ((RectTransform)Find(args[0]).transform).anchoredPosition;
                    Press(pressed => Input.PressButton("Fire1", pressed));
                    break;
                case "type": Type(Find(args[0]).GetComponent<TMP_InputField>(), string.Join(" ", args.Skip(1))); break;
                case "pick": Pick(args); Engine.Frame(FrameTime); break;
                case "headset": Headset(args[0], args.Length > 1 ? string.Join(" ", args.Skip(1)) : ""); break;
                case "hand":
                    var node = args[0] == "left" ? XRNode.LeftHand : XRNode.RightHand;
                    if (args[1] == "lost") InputTracking.LoseNode(node);
                    else InputTracking.SetNode(node, new Vector3(F(args[1]), F(args[2]), F(args[3])), Quaternion.identity);
                    Engine.Frame(FrameTime);
                    break;
                case "magnet": CardboardMagnetSensor.Trigger(); Engine.Frame(FrameTime); break;
                case "show": Show(args.Length > 0 ? args[0] : null); return;
                case "quit": Application.Quit(); return;
                default: output.WriteLine("unknown command: " + words[0]); return;
            }
            PrintChangedTexts();
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = "";
            bool quoted = false, any = false;
            foreach (var c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted) { if (any) words.Add(current); current = ""; any = false; }
                else { current += c; any = true; }
            }
            if (any) words.Add(current);
            return words;
        }

        static void Press(Action<bool> set)
        {
            set(true);
            Engine.Frame(FrameTime);
            set(false);
            Engine.Frame(FrameTime);
        }

        /// <summary>An active object by name, else the clickable object that shows that text.</summary>
        public static GameObject Find(string name)
        {
            var all = Engine.AllObjects.Where(g => g.activeInHierarchy).ToList();
            var found = all.FirstOrDefault(g => g.name == name);
            if (found != null) return found;
            var label = all.FirstOrDefault(g => TextOf(g) == name);
            for (var t = label?.transform; t != null; t = t.parent)
                if (t.GetComponent<Button>() || t.GetComponent<iVrGui>() != null) return t.gameObject;
            if (label != null) return label;
            throw new ArgumentException("no active object named " + name);
        }

        static string TextOf(GameObject g) =>
            g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<Text>()?.text ?? g.GetComponent<TMP_InputField>()?.text;

        static void Click(string name)
        {
            var list = Engine.AllObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<ListViewIcons>())
                .FirstOrDefault(l => l != null && l.DataSource.Any(i => i.Name == name));
            // the handlers run through the engine's guard: what they throw is logged and the program goes on
            if (list != null)
            {
                Engine.Guard(() => list.Select(list.DataSource.FindIndex(i => i.Name == name)));
                return;
            }
            var go = Find(name);
            if (go.GetComponent<iVrGui>() is { } gui) Engine.Guard(gui.Activate);
            else if (go.GetComponent<Button>() is { } button) { if (button.interactable) Engine.Guard(button.onClick.Invoke); }
            else if (go.GetComponent<Toggle>() is { } toggle) { if (toggle.interactable) Engine.Guard(() => toggle.isOn = !toggle.isOn); }
            else throw new ArgumentException(go.name + " is not clickable");
        }

        static void Look(GameObject target)
        {
            var head = Camera.main.transform;
            head.rotation = Quaternion.LookRotation(target.transform.position - head.position);
        }

        static void Type(TMP_InputField field, string text)
        {
            field.text = "";
            foreach (var c in text.Replace("\\n", "\n"))
            {
                if (c == '\n') Input.PressKey(KeyCode.Return, true);
                field.text += c;
                if (c == '\n') { Input.PressKey(KeyCode.Return, false); Engine.Frame(FrameTime); }
            }
            field.onEndEdit.Invoke(field.text);
            Engine.Frame(FrameTime);
        }

        static void Pick(string[] paths)
        {
            var chooser = UnityEngine.Object.FindObjectOfType<FileChooser>();
            if (chooser != null && chooser.callbackYes != null && paths.Length > 0) chooser.callbackYes(Path.GetFullPath(paths[0]));
            else NativeFileDialog.NextAnswer = paths.Select(Path.GetFullPath).ToArray();
        }

        void Headset(string device, string model)
        {
            XRSettings.enabled = device != "none";
            XRSettings.loadedDeviceName = device;
            XRDevice.isPresent = device != "none";
            XRDevice.model = model;
            var manager = UnityEngine.Object.FindObjectOfType<TorradorVrManager>();
            manager?.UpdateVrPlatform();
            Engine.Frame(FrameTime);
            if (manager != null) output.WriteLine("platform: " + manager.CurrentVrPlatform + " controller: " + manager.GetControllerType());
        }

        /// <summary>Every active text on screen.</summary>
        static Dictionary<GameObject, string> Texts()
        {
            var texts = new Dictionary<GameObject, string>(ReferenceEqualityComparer.Instance);
            foreach (var go in Engine.AllObjects.Where(g => g.activeInHierarchy))
            {
                var text = go.GetComponent<TMP_InputField>() == null ? TextOf(go) : null;
                if (text != null) texts[go] = text;
            }
            return texts;
        }

        void PrintChangedTexts()
        {
            var now = Texts();
            foreach (var (go, text) in now)
                if (!shownTexts.TryGetValue(go, out var old) || old != text)
                    output.WriteLine(go.name + ": " + text.Replace("\n", "\\n"));
            shownTexts = now;
        }

        void Show(string name)
        {
            if (name == null)
            {
                foreach (var (shown, text) in Texts()) output.WriteLine(shown.name + ": " + text.Replace("\n", "\\n"));
                foreach (var s in Engine.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<AudioSource>()).Where(s => s.isPlaying))
                    output.WriteLine(s.gameObject.name + ": " + Describe(s));
                return;
            }
            var go = Engine.AllObjects.FirstOrDefault(g => g.name == name) ?? Find(name);
            output.WriteLine($"{go.name} ({(go.activeInHierarchy ? "active" : "inactive")}, layer {go.layer}, parent {go.transform.parent?.gameObject.name})");
            foreach (var c in go.GetComponents<Component>()) output.WriteLine("  " + c.GetType().Name + ": " + Describe(c));
        }

        /// <summary>The stand-in's own description, else the public fields of a project component.</summary>
        static string Describe(Component c)
        {
            var own = typeof(Component).GetMethod("Describe", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null) as string;
            if (own != null) return own;
            static bool Plain(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum;
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            return string.Join(", ", c.GetType().GetFields(flags).Where(f => Plain(f.FieldType)).Select(f => f.Name + " " + f.GetValue(c))
                .Concat(c.GetType().GetProperties(flags).Where(p => Plain(p.PropertyType) && p.CanRead).Select(p => p.Name + " " + p.GetValue(c))));
        }
    }
}
