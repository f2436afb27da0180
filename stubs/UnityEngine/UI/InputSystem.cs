// Stand-in for Unity's Input System: devices and controls by name/path, frame edges applied in Engine.BeforeUpdate, actions, any-button-press.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Headless;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
        NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5,
        LeftCommand = LeftMeta, RightCommand = RightMeta
    }

    public enum InputDeviceChange { Added, Removed }
    public enum InputActionType { Value }

    public partial class InputControl
    {
        internal InputControl parentC;
        internal readonly List<InputControl> kids = new List<InputControl>();
        internal string[] aliases = new string[0];
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string layout { get; internal set; }
        public bool noisy { get; internal set; }
        public bool synthetic { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => (parentC == null ? "" : parentC.path) + "/" + name;

        /// <summary>
        /// Paths match only plain child names or aliases separated by '/', ignoring case; the
        /// layout, usage and wildcard syntax that Unity's control paths accept is not understood
        /// here.
        /// </summary>
        public TControl TryGetChildControl<TControl>(string path) where TControl : InputControl
        {
            InputControl c = this;
            foreach (var part in path.Split('/'))
            {
                c = c.kids.Find(k => string.Equals(k.name, part, StringComparison.OrdinalIgnoreCase)
                                  || Array.Exists(k.aliases, a => string.Equals(a, part, StringComparison.OrdinalIgnoreCase)));
                if (c == null) return null;
            }
            return c as TControl;
        }

        internal T Add<T>(string n, string display = null, params string[] alias) where T : InputControl, new()
        {
            var c = new T { name = n, displayName = display ?? Pretty(n), parentC = this, aliases = alias };
            c.layout = c is KeyControl ? "Key" : c is ButtonControl ? "Button" : c is AxisControl ? "Axis" : c is StickControl ? "Stick"
                     : c is DpadControl ? "Dpad" : "Vector2";
            kids.Add(c);
            c.Build();
            return c;
        }
        internal virtual void Build() { }

        internal static string Pretty(string n)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                char ch = n[i];
                if (i > 0 && (char.IsUpper(ch) || char.IsDigit(ch) && !char.IsDigit(n[i - 1]))) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(ch) : ch);
            }
            return sb.ToString().Replace("Ctrl", "Control");
        }

        internal IEnumerable<InputControl> Descendants()
        {
            foreach (var k in kids) { yield return k; foreach (var d in k.Descendants()) yield return d; }
        }
    }

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public partial class InputDevice : InputControl
    {
        ReadOnlyArray<InputControl> all;
        public ReadOnlyArray<InputControl> allControls => all.Count > 0 ? all : all = new ReadOnlyArray<InputControl>(new List<InputControl>(Descendants()).ToArray());
        internal void Setup(string layoutName, string display)
        {
            int n = 0;
            foreach (var d in InputSystem.list) if (d.layout == layoutName) n++;
            name = n == 0 ? layoutName : layoutName + n; layout = layoutName; displayName = display; device = this;
            Build();
            foreach (var c in Descendants()) c.device = this;
        }
    }

    public partial class Keyboard : InputDevice
    {
        KeyControl[] keys;
        public static Keyboard current => InputSystem.Current<Keyboard>();
        public event Action<char> onTextInput;
        /// <summary>
        /// Besides raising onTextInput, each character is also passed to TMP_InputField.Char, a
        /// link that Unity's Keyboard does not have.
        /// </summary>
        internal void Text(char c) { onTextInput?.Invoke(c); TMPro.TMP_InputField.Char(c); }
        public KeyControl this[Key key] => keys[(int)key - 1];
        public ReadOnlyArray<KeyControl> allKeys => new ReadOnlyArray<KeyControl>(keys);

        internal override void Build()
        {
            const string punct = "`';,./\\[]-=";
            var seen = new HashSet<int>();
            var list = new List<KeyControl>();
            foreach (var f in typeof(Key).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                int v = (int)f.GetValue(null);
                if (v == 0 || !seen.Add(v)) continue;
                string n = f.Name;
                string cn = n.StartsWith("Digit") ? n.Substring(5) : n.StartsWith("OEM") ? n : char.ToLowerInvariant(n[0]) + n.Substring(1);
                string disp = v >= (int)Key.Backquote && v <= (int)Key.Equals ? punct[v - (int)Key.Backquote].ToString() : null;
                var k = Add<KeyControl>(cn, disp);
                k.keyCode = (Key)v;
                list.Add(k);
            }
            keys = list.ToArray();
        }

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl fKey => this[Key.F];
        public KeyControl nKey => this[Key.N];
        public KeyControl sKey => this[Key.S];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl yKey => this[Key.Y];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl numpad0Key => this[Key.Numpad0];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6];
        public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl pageDownKey => this[Key.PageDown];
    }

    public partial class Pointer : InputDevice
    {
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        internal override void Build() { position = Add<Vector2Control>("position"); delta = Add<Vector2Control>("delta"); }
    }

    public partial class Mouse : Pointer
    {
        public static Mouse current => InputSystem.Current<Mouse>();
        public Vector2Control scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }
        public ButtonControl forwardButton { get; private set; }
        public ButtonControl backButton { get; private set; }
        internal ButtonControl[] buttons;
        internal override void Build()
        {
            base.Build();
            scroll = Add<Vector2Control>("scroll");
            buttons = new[] { leftButton = Add<ButtonControl>("leftButton"), rightButton = Add<ButtonControl>("rightButton"),
                middleButton = Add<ButtonControl>("middleButton"), forwardButton = Add<ButtonControl>("forwardButton"), backButton = Add<ButtonControl>("backButton") };
        }
    }

    public partial class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.Current<Gamepad>();
        public DpadControl dpad { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public ButtonControl buttonSouth { get; private set; }
        internal override void Build()
        {
            dpad = Add<DpadControl>("dpad", "D-Pad");
            buttonSouth = Add<ButtonControl>("buttonSouth", "A", "a", "cross");
            Add<ButtonControl>("buttonWest", "X", "x", "square");
            Add<ButtonControl>("buttonNorth", "Y", "y", "triangle");
            Add<ButtonControl>("buttonEast", "B", "b", "circle");
            Add<ButtonControl>("leftStickPress", "Left Stick Press", "leftStickButton");
            Add<ButtonControl>("rightStickPress", "Right Stick Press", "rightStickButton");
            Add<ButtonControl>("leftShoulder");
            Add<ButtonControl>("rightShoulder");
            Add<ButtonControl>("start", null, "startButton");
            Add<ButtonControl>("select", null, "selectButton");
            leftStick = Add<StickControl>("leftStick");
            rightStick = Add<StickControl>("rightStick");
            Add<ButtonControl>("leftTrigger");
            Add<ButtonControl>("rightTrigger");
        }
    }

    public partial class Joystick : InputDevice
    {
        public static Joystick current => InputSystem.Current<Joystick>();
        public ButtonControl trigger { get; private set; }
        public StickControl stick { get; private set; }
        internal override void Build()
        {
            trigger = Add<ButtonControl>("trigger");
            for (int i = 2; i <= 19; i++) Add<ButtonControl>("button" + i);
            stick = Add<StickControl>("stick");
            Add<AxisControl>("z"); Add<AxisControl>("rz");
            Add<DpadControl>("hat");
        }
    }

    public static partial class InputSystem
    {
        internal static readonly List<InputDevice> list = new List<InputDevice>();
        static List<Action> queue = new List<Action>(), later = new List<Action>();
        static readonly AnyPress anyPress = new AnyPress();
        static int stamped;
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(list.ToArray());
        public static IObservable<InputControl> onAnyButtonPress => anyPress;
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        static InputSystem()
        {
            // A Keyboard and a Mouse are always registered the first time this class is used;
            // Unity adds devices as it finds them.
            Add(new Keyboard(), "Keyboard", "Keyboard");
            Add(new Mouse(), "Mouse", "Mouse");
            Engine.BeforeUpdate += Update;
        }

        /// <summary>
        /// Returns the most recently added device of type T; Unity also makes a device current when
        /// it receives input, which never happens here.
        /// </summary>
        internal static T Current<T>() where T : InputDevice { for (int i = list.Count - 1; i >= 0; i--) if (list[i] is T t) return t; return null; }

        internal static T Add<T>(T dev, string layout, string display) where T : InputDevice
        {
            dev.Setup(layout, display);
            list.Add(dev);
            onDeviceChange?.Invoke(dev, InputDeviceChange.Added);
            return dev;
        }

        internal static void Queue(Action a, bool nextFrame = false) => (nextFrame ? later : queue).Add(a);

        // One input update: per-frame deltas reset, queued hardware events applied in order, button edges stamped.
        static void Update()
        {
            if (Time.frameCount <= stamped) Stamps();   // the engine was booted again: frame numbers restart
            stamped = Time.frameCount;
            var m = Mouse.current;
            m.delta.Set(Vector2.zero); m.scroll.Set(Vector2.zero);
            var q = queue; queue = later; later = new List<Action>();
            foreach (var a in q) { a(); Edges(); }
        }

        static void Stamps() { foreach (var d in list) foreach (var c in d.allControls) if (c is ButtonControl b) b.pressFrame = b.releaseFrame = -1; }

        internal static void Reset()
        {
            queue.Clear(); later.Clear(); Stamps();
            foreach (var d in list.ToArray())
            {
                foreach (var c in d.allControls) if (c is AxisControl a) { a.v = 0f; if (a is ButtonControl b) b.was = false; }
                if (!(d is Keyboard) && !(d is Mouse)) { list.Remove(d); onDeviceChange?.Invoke(d, InputDeviceChange.Removed); }
            }
        }

        static void Edges()
        {
            foreach (var d in list.ToArray())
                foreach (var c in d.allControls)
                {
                    if (!(c is ButtonControl b)) continue;
                    bool now = b.isPressed;
                    if (now == b.was) continue;
                    b.was = now;
                    if (!now) { b.releaseFrame = Time.frameCount; continue; }
                    b.pressFrame = Time.frameCount;
                    // A key that goes down is also handed to TMP_InputField.Key, which Unity's
                    // input system does not do.
                    if (b is KeyControl k) TMPro.TMP_InputField.Key(k.keyCode);
                    if (!b.synthetic && !b.noisy) anyPress.Fire(b);
                }
        }

        sealed class AnyPress : IObservable<InputControl>
        {
            readonly List<IObserver<InputControl>> obs = new List<IObserver<InputControl>>();
            public IDisposable Subscribe(IObserver<InputControl> o) { obs.Add(o); return new Unsub(() => obs.Remove(o)); }
            public void Fire(InputControl c) { foreach (var o in obs.ToArray()) o.OnNext(c); }
        }
        sealed class Unsub : IDisposable { readonly Action a; public Unsub(Action a) => this.a = a; public void Dispose() => a(); }
    }

    public partial class InputAction
    {
        readonly List<string> paths = new List<string>();
        public string name { get; }
        public bool enabled { get; private set; }
        /// <summary>
        /// The type argument is not stored, and only InputActionType.Value exists, so every action
        /// reads like one of Unity's value actions, taking the most actuated control.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        { this.name = name; if (binding != null) paths.Add(binding); }
        public void AddBinding(string path) => paths.Add(path);
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() => enabled = false;

        /// <summary>
        /// Values are polled at call time. Each binding is split at its first '/', and the part
        /// before that loses its first and last characters, so "&lt;Gamepad&gt;/leftStick" gives
        /// "Gamepad" and "leftStick". The layout is matched against the device's class or base
        /// class names, and among controls of type TValue the one with the largest magnitude wins.
        /// Composites, processors and interactions that Unity applies do not exist here.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            object best = default(TValue); float mag = -1f;
            if (!enabled) return default;
            foreach (var p in paths)
            {
                int cut = p.IndexOf('/');
                string lay = p.Substring(1, cut - 2), rest = p.Substring(cut + 1);
                foreach (var d in InputSystem.list)
                {
                    bool match = false;
                    for (var t = d.GetType(); t != typeof(InputDevice); t = t.BaseType) match |= t.Name == lay;
                    var c = match ? d.TryGetChildControl<InputControl>(rest) : null;
                    if (c is InputControl<TValue> tv)
                    {
                        var v = tv.ReadValue();
                        float m = v is Vector2 v2 ? v2.magnitude : v is float f ? Math.Abs(f) : 0f;
                        if (m > mag) { mag = m; best = v; }
                    }
                }
            }
            return (TValue)best;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl<float>
    {
        internal float v;
        internal Func<float> src;
        public override float ReadValue() => src != null ? src() : v;
    }

    public partial class ButtonControl : AxisControl
    {
        internal bool was;
        internal int pressFrame = -1, releaseFrame = -1;
        public bool isPressed => ReadValue() >= 0.5f;
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releaseFrame == Time.frameCount;
    }

    public partial class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public partial class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }
        internal override void Build() { x = Add<AxisControl>("x", "X"); y = Add<AxisControl>("y", "Y"); }
        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
        internal virtual void Set(Vector2 value) { x.v = value.x; y.v = value.y; }
    }

    public partial class StickControl : Vector2Control
    {
        internal override void Build()
        {
            base.Build();
            Dir("up", () => y.v); Dir("down", () => -y.v); Dir("left", () => -x.v); Dir("right", () => x.v);
        }
        void Dir(string n, Func<float> f) { var b = Add<ButtonControl>(n); b.synthetic = true; b.src = () => Math.Max(0f, f()); }
    }

    public partial class DpadControl : Vector2Control
    {
        ButtonControl up, down, left, right;
        internal override void Build()
        {
            base.Build();
            up = Add<ButtonControl>("up"); down = Add<ButtonControl>("down"); left = Add<ButtonControl>("left"); right = Add<ButtonControl>("right");
            x.src = () => right.v - left.v; y.src = () => up.v - down.v;
        }
        internal override void Set(Vector2 value)
        {
            right.v = value.x > 0.5f ? 1 : 0; left.v = value.x < -0.5f ? 1 : 0;
            up.v = value.y > 0.5f ? 1 : 0; down.v = value.y < -0.5f ? 1 : 0;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] a;
        public ReadOnlyArray(TValue[] array) => a = array;
        public int Count => a?.Length ?? 0;
        public TValue this[int index] => a[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(a ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Observable
    {
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action) => source.Subscribe(new Obs<TValue>(action));
        sealed class Obs<T> : IObserver<T>
        {
            readonly Action<T> a;
            public Obs(Action<T> a) => this.a = a;
            public void OnNext(T value) => a(value);
            public void OnError(Exception e) { }
            public void OnCompleted() { }
        }
    }
}
