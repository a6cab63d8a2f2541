// Stand-in for the InControl input plug-in: keyboard actions and bindings over UnityEngine.Input, and a gamepad that is never pressed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace InControl
{
    /// <summary>Keyboard keys, named as Unity's KeyCode; Command means either command key.</summary>
    public enum Key
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete, Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        /// <summary>
        /// Of the keys meaning either side, only Command exists here, while InControl's Key also
        /// has Shift, Alt and Control. A saved "Keyboard:Shift" therefore fails in Parse, and
        /// AddBinding drops the resulting null.
        /// </summary>
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand, Command
    }

    public enum InputControlType
    {
        None, LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4, Start, Options, Menu, Back, Select, Share, View
    }

    /// <summary>A binding; two bindings are == when they name the same input.</summary>
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        internal abstract bool Pressed { get; }
        internal abstract bool WentDown { get; }
        /// <summary>Text kept by PlayerActionSet.Save: "Keyboard:LeftShift" or "Controller:LeftBumper".</summary>
        internal abstract string Code { get; }

        public abstract bool Equals(BindingSource other);
        public override bool Equals(object obj) => Equals(obj as BindingSource);
        public override int GetHashCode() => Code.GetHashCode();
        public override string ToString() => DeviceName + ": " + Name;
        public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);

        /// <summary>"LeftShift" -> "Left Shift", "Action4" -> "Action4", "DPadUp" -> "DPad Up".</summary>
        internal static string Words(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1])) sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        internal static BindingSource Parse(string code)
        {
            int colon = code == null ? -1 : code.IndexOf(':');
            if (colon < 0) return null;
            string device = code.Substring(0, colon), rest = code.Substring(colon + 1);
            if (device == "Controller") return Enum.TryParse(rest, out InputControlType c) && Enum.IsDefined(c) ? new DeviceBindingSource(c) : null;
            if (device != "Keyboard") return null;
            var keys = new List<Key>();
            foreach (var part in rest.Split('+', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Enum.TryParse(part, out Key k) || !Enum.IsDefined(k) || k == Key.None) return null;
                keys.Add(k);
            }
            return keys.Count == 0 ? null : new KeyBindingSource(keys.ToArray());
        }
    }

    /// <summary>One key, or several held together; device "Keyboard".</summary>
    public class KeyBindingSource : BindingSource
    {
        static readonly Dictionary<Key, KeyCode[]> codes = new Dictionary<Key, KeyCode[]>();
        static readonly KeyCode[] modifiers =
        {
            KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
            KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand
        };
        static readonly KeyCode[] listenable = Enum.GetValues<KeyCode>()
            .Where(k => k != KeyCode.None && k != KeyCode.Mouse0 && k != KeyCode.Mouse1 && k != KeyCode.Mouse2).ToArray();
        readonly Key[] keys;

        public KeyBindingSource(params Key[] keys)
        {
            // Modifiers first, then by key, so a combo has one name and one saved form.
            this.keys = (keys ?? new Key[0]).Where(k => k != Key.None).Distinct()
                .OrderBy(k => k >= Key.RightShift ? 0 : 1).ThenBy(k => k).ToArray();
        }

        public override string Name => string.Join(" + ", keys.Select(k => Words(k.ToString())));
        public override string DeviceName => "Keyboard";
        internal override string Code => "Keyboard:" + string.Join("+", keys);
        internal override bool Pressed => keys.Length > 0 && keys.All(k => KeyCodes(k).Any(Input.GetKey));
        internal override bool WentDown => Pressed && !keys.All(k => KeyCodes(k).Any(HeldBefore));
        public override bool Equals(BindingSource other) => other is KeyBindingSource o && Code == o.Code;

        static bool HeldBefore(KeyCode c) => Input.GetKey(c) ? !Input.GetKeyDown(c) : Input.GetKeyUp(c);

        /// <summary>The Unity key codes of a key, by name; Command is either command key.</summary>
        internal static KeyCode[] KeyCodes(Key key)
        {
            if (!codes.TryGetValue(key, out var found))
            {
                found = key == Key.Command ? new[] { KeyCode.LeftCommand, KeyCode.RightCommand }
                    : key != Key.None && Enum.TryParse(key.ToString(), out KeyCode c) ? new[] { c } : new KeyCode[0];
                codes[key] = found;
            }
            return found;
        }

        internal static Key ToKey(KeyCode code) => Enum.TryParse(code.ToString(), out Key k) ? k : Key.None;

        /// <summary>
        /// A binding for the first key that went down this frame, or null. Without first-class modifiers a
        /// modifier alone is skipped and held modifiers join the key.
        /// </summary>
        internal static KeyBindingSource KeyDown(bool modifiersFirstClass)
        {
            foreach (var code in listenable)
            {
                if (!Input.GetKeyDown(code)) continue;
                if (modifiersFirstClass) return new KeyBindingSource(ToKey(code));
                if (modifiers.Contains(code)) continue;
                return new KeyBindingSource(modifiers.Where(Input.GetKey).Select(ToKey).Append(ToKey(code)).ToArray());
            }
            return null;
        }
    }

    /// <summary>A gamepad control; device "Controller". The stand-in gamepad never presses it.</summary>
    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }
        public DeviceBindingSource(InputControlType control) { Control = control; }
        public override string Name => Words(Control.ToString());
        public override string DeviceName => "Controller";
        internal override string Code => "Controller:" + Control;
        internal override bool Pressed => InputManager.ActiveDevice.GetControl(Control).IsPressed;
        internal override bool WentDown => InputManager.ActiveDevice.GetControl(Control).WasPressed;
        public override bool Equals(BindingSource other) => other is DeviceBindingSource o && Control == o.Control;
    }

    public class OneAxisInputControl
    {
        public bool IsPressed { get; internal set; }
        public bool WasPressed { get; internal set; }
        public float Value { get; internal set; }
    }

    public class InputControl : OneAxisInputControl
    {
        public InputControlType Target { get; }
        public InputControl(InputControlType target) { Target = target; }
    }

    /// <summary>A gamepad whose controls all rest (not pressed, Value 0).</summary>
    public class InputDevice
    {
        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        public InputDevice(string name) { Name = name; }
        public string Name { get; }
        public InputControl AnyButton { get; } = new InputControl(InputControlType.None);
        public InputControl DPadUp => GetControl(InputControlType.DPadUp);
        public InputControl DPadDown => GetControl(InputControlType.DPadDown);
        public InputControl DPadLeft => GetControl(InputControlType.DPadLeft);
        public InputControl DPadRight => GetControl(InputControlType.DPadRight);
        public InputControl LeftStickUp => GetControl(InputControlType.LeftStickUp);
        public InputControl LeftStickDown => GetControl(InputControlType.LeftStickDown);
        public InputControl LeftStickLeft => GetControl(InputControlType.LeftStickLeft);
        public InputControl LeftStickRight => GetControl(InputControlType.LeftStickRight);
        public InputControl Action1 => GetControl(InputControlType.Action1);
        public InputControl Action2 => GetControl(InputControlType.Action2);
        public InputControl Action4 => GetControl(InputControlType.Action4);

        public InputControl GetControl(InputControlType type)
        {
            if (!controls.TryGetValue(type, out var control)) controls[type] = control = new InputControl(type);
            return control;
        }
    }

    public static class InputManager
    {
        static readonly List<PlayerAction> listening = new List<PlayerAction>();

        public static InputDevice ActiveDevice { get; } = new InputDevice("None Device");

        /// <summary>Never raised: the stand-in device never changes, so handlers are not kept.</summary>
        public static event Action<InputDevice> OnActiveDeviceChanged { add { } remove { } }

        internal static void Listen(PlayerAction action, bool on)
        {
            listening.Remove(action);
            if (on) listening.Add(action);
        }

        /// <summary>Engine, each frame before any behaviour's Update: feeds key presses to listening actions.</summary>
        internal static void Update()
        {
            foreach (var action in listening.ToArray()) action.UpdateListening();
        }
    }

    public class BindingListenOptions
    {
        public bool IncludeModifiersAsFirstClassKeys { get; set; }
        /// <summary>Kept only: the stand-in has no mouse bindings.</summary>
        public bool IncludeMouseButtons { get; set; }
        public bool AllowDuplicateBindingsPerSet { get; set; }
        /// <summary>0 means no limit; at the limit the oldest binding gives way.</summary>
        public uint MaxAllowedBindings { get; set; }
        /// <summary>Asked about each binding found while listening; false refuses it (listening goes on unless stopped).</summary>
        public Func<PlayerAction, BindingSource, bool> OnBindingFound { get; set; }
        public Action<PlayerAction, BindingSource> OnBindingAdded { get; set; }
    }

    public class PlayerAction
    {
        readonly List<BindingSource> bindings = new List<BindingSource>();
        readonly List<BindingSource> defaults = new List<BindingSource>();
        long listenFrame;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            Bindings = bindings.AsReadOnly();
            owner?.Add(this);
        }

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public ReadOnlyCollection<BindingSource> Bindings { get; }
        public bool IsListeningForBinding { get; private set; }
        public bool IsPressed => bindings.Any(b => b.Pressed);
        public bool WasPressed => bindings.Any(b => b.WentDown);

        public bool HasBinding(BindingSource binding) => binding is object && bindings.Contains(binding);

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));
        public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));
        public void AddDefaultBinding(BindingSource binding)
        {
            if (binding is null || defaults.Contains(binding)) return;
            defaults.Add(binding);
            AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding is null || bindings.Contains(binding)) return false;
            bindings.Add(binding);
            return true;
        }

        public bool RemoveBinding(BindingSource binding) => bindings.Remove(binding);
        public void ClearBindings() => bindings.Clear();
        internal void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaults);
        }

        /// <summary>Listen for a key press from the next frame on; other actions of the set stop listening.</summary>
        public void ListenForBinding()
        {
            if (Owner != null) foreach (var other in Owner.Actions) if (other != this) other.StopListeningForBinding();
            IsListeningForBinding = true;
            listenFrame = Input.Frame;
            InputManager.Listen(this, true);
        }

        public void StopListeningForBinding()
        {
            IsListeningForBinding = false;
            InputManager.Listen(this, false);
        }

        internal void UpdateListening()
        {
            if (!IsListeningForBinding || Input.Frame == listenFrame) return;
            var options = Owner != null ? Owner.ListenOptions : new BindingListenOptions();
            // Only keyboard keys are caught. InControl also listens for gamepad controls, and for
            // mouse buttons when IncludeMouseButtons is set, but here a listening action can only
            // ever gain a KeyBindingSource.
            var binding = KeyBindingSource.KeyDown(options.IncludeModifiersAsFirstClassKeys);
            if (binding is null || (options.OnBindingFound != null && !options.OnBindingFound(this, binding))) return;
            if (!HasBinding(binding))
            {
                while (options.MaxAllowedBindings > 0 && bindings.Count >= options.MaxAllowedBindings) bindings.RemoveAt(0);
                bindings.Add(binding);
                if (!options.AllowDuplicateBindingsPerSet && Owner != null)
                    foreach (var other in Owner.Actions) if (other != this) other.RemoveBinding(binding);
            }
            StopListeningForBinding();
            options.OnBindingAdded?.Invoke(this, binding);
        }
    }

    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet() { Actions = actions.AsReadOnly(); }

        public ReadOnlyCollection<PlayerAction> Actions { get; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        internal void Add(PlayerAction action) => actions.Add(action);
        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        /// <summary>Every action back to its default bindings.</summary>
        public void Reset()
        {
            foreach (var action in actions) action.ResetBindings();
        }

        /// <summary>JSON object: action name -> binding codes, e.g. {"Jump":["Keyboard:LeftShift"]}.</summary>
        public string Save()
        {
            // Unlike InControl, whose Save gives a Base64 string of binary data, this writes JSON.
            // Text saved by InControl makes Load catch a JsonException and change nothing, so old
            // saves keep the current bindings.
            var data = new Dictionary<string, string[]>();
            foreach (var action in actions) data[action.Name] = action.Bindings.Select(b => b.Code).ToArray();
            return JsonSerializer.Serialize(data);
        }

        /// <summary>Replaces the bindings of each saved action; unknown actions and bindings, and bad text, are ignored.</summary>
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            Dictionary<string, string[]> saved;
            try { saved = JsonSerializer.Deserialize<Dictionary<string, string[]>>(data); }
            catch (JsonException) { return; }
            if (saved == null) return;
            foreach (var action in actions)
            {
                if (!saved.TryGetValue(action.Name, out var codes) || codes == null) continue;
                action.ClearBindings();
                foreach (var code in codes) action.AddBinding(BindingSource.Parse(code));
            }
        }
    }

    /// <summary>Instance finds the T in the scene, else makes one on a new GameObject kept across scenes.</summary>
    public class SingletonMonoBehavior<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Empty, unlike InControl's manager, which sets up InputManager and updates it every frame.
    /// Finding or creating this component here only makes a kept GameObject and drives no input.
    /// </summary>
    public class InControlManager : SingletonMonoBehavior<InControlManager>
    {
    }
}
