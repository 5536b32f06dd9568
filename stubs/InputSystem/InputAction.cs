// Stand-in for the Input System's actions (UnityEngine.InputSystem): InputAction, InputActionMap and
// InputActionAsset built in code (as the generated JDRControls wrapper does), with started/performed/canceled
// callbacks. The host and tests drive them by name with InputAction.Trigger: at the next frame every enabled action
// of that name is started and performed (WasPressedThisFrame/triggered true for that frame, ReadValue giving the
// value), and canceled the frame after. Without a triggered value, ReadValue reads the legacy Input state of the
// action's bindings (<Mouse>/scroll, <Mouse>/scroll/y, <Mouse>/position, <Mouse>/delta, <Keyboard>/key, <Mouse>/leftButton).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction
    {
        static readonly List<InputAction> enabledActions = new List<InputAction>();
        static readonly List<(string name, object value)> pending = new List<(string, object)>();
        static readonly List<InputAction> toRelease = new List<InputAction>();

        readonly List<string> bindingPaths = new List<string>();
        object triggeredValue;
        int pressedFrame = -1, releasedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        static InputAction() { EngineLoop.OnBeginFrame += BeginFrame; }

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name ?? "";
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) bindingPaths.Add(binding);
        }


        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            // Unlike the Input System, which cancels an action that is started or performed when
            // it is disabled and raises canceled, this stub drops to Disabled silently, and a
            // release still queued for the action is skipped at the next frame.
            enabled = false;
            phase = InputActionPhase.Disabled;
            triggeredValue = null;
            enabledActions.Remove(this);
        }

        public bool triggered => WasPerformedThisFrame();
        /// <summary>
        /// Pressing and performing are the same test here: both are true only in the frame when a
        /// Trigger reached the action, whereas the Input System tracks the press point and the
        /// performed interaction separately.
        /// </summary>
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => pressedFrame == Time.frameCount;
        public bool IsPressed() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed || ReadValueAsObject() is float f && f != 0;

        /// <summary>
        /// This stub keeps reading values while the action is disabled (Disable clears only the
        /// triggered value, so bound legacy Input still answers), where the Input System gives the
        /// default.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(ReadValueAsObject());
        public object ReadValueAsObject() => triggeredValue ?? bindingPaths.Select(BindingValue).FirstOrDefault(v => v != null && !IsZero(v));

        // ----- host-facing -----
        /// <summary>Triggers every enabled action of that name at the next frame: started and performed (with the
        /// value, 1 for a button when none is given), then canceled the frame after. Returns how many are enabled now.</summary>
        public static int Trigger(string actionName, object value = null)
        {
            lock (pending) pending.Add((actionName, value));
            return enabledActions.Count(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        }


        static void BeginFrame()
        {
            foreach (var a in toRelease.ToArray())
            {
                toRelease.Remove(a);
                if (!a.enabled) continue;
                a.phase = InputActionPhase.Canceled;
                a.releasedFrame = Time.frameCount;
                a.Raise(a.canceled);
                a.triggeredValue = null;
                if (a.enabled) a.phase = InputActionPhase.Waiting;
            }
            List<(string name, object value)> now;
            lock (pending) { now = pending.ToList(); pending.Clear(); }
            foreach (var (actionName, value) in now)
                foreach (var a in enabledActions.Where(x => string.Equals(x.name, actionName, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    a.triggeredValue = value ?? 1f;
                    a.pressedFrame = Time.frameCount;
                    a.phase = InputActionPhase.Started;
                    a.Raise(a.started);
                    a.phase = InputActionPhase.Performed;
                    a.Raise(a.performed);
                    if (!toRelease.Contains(a)) toRelease.Add(a);
                }
        }

        void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext(this, phase)); }
                catch (Exception ex) { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); }
            }
        }

        static object BindingValue(string path)
        {
            string p = path.ToLowerInvariant();
            switch (p)
            {
                case "<mouse>/scroll": return Input.mouseScrollDelta;
                case "<mouse>/scroll/y": return Input.mouseScrollDelta.y;
                case "<mouse>/scroll/x": return Input.mouseScrollDelta.x;
                case "<mouse>/position": return (Vector2)Input.mousePosition;
                case "<mouse>/delta": return (Vector2)Input.mousePositionDelta;
                case "<mouse>/leftbutton": return Input.GetMouseButton(0) ? 1f : 0f;
                case "<mouse>/rightbutton": return Input.GetMouseButton(1) ? 1f : 0f;
            }
            if (!p.StartsWith("<keyboard>/")) return null;
            string k = p.Substring(11);
            KeyCode key = k == "enter" ? KeyCode.Return : k == "numpadenter" ? KeyCode.KeypadEnter
                : k.Length == 6 && k.StartsWith("digit") ? KeyCode.Alpha0 + (k[5] - '0')
                : Enum.TryParse(k, true, out KeyCode parsed) ? parsed : KeyCode.None;
            return key == KeyCode.None ? null : Input.GetKey(key) ? 1f : 0f;
        }

        static bool IsZero(object v) => v is float f ? f == 0 : v is Vector2 v2 && v2 == Vector2.zero;

        /// <summary>
        /// Where the Input System throws on a value type mismatch, this stub converts: a float read
        /// as Vector2 lands in y (2.5 gives (0, 2.5)), a Vector2 read as float gives its y, a bool
        /// gives 1 or 0, and other IConvertible values go through Convert.ChangeType.
        /// </summary>
        static TValue Convert<TValue>(object v) where TValue : struct
        {
            switch (v)
            {
                case null: return default;
                case TValue t: return t;
                case float f when typeof(TValue) == typeof(Vector2): return (TValue)(object)new Vector2(0, f);
                case Vector2 v2 when typeof(TValue) == typeof(float): return (TValue)(object)v2.y;
                case bool b when typeof(TValue) == typeof(float): return (TValue)(object)(b ? 1f : 0f);
                case IConvertible c when typeof(IConvertible).IsAssignableFrom(typeof(TValue)): return (TValue)System.Convert.ChangeType(c, typeof(TValue));
            }
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{v.GetType().Name}'");
        }

        public readonly struct CallbackContext
        {
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
            public object ReadValueAsObject() => action.ReadValueAsObject();
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;
        /// <summary>
        /// True only when the map has actions and every one of them is enabled, whereas the Input
        /// System reports a map as enabled once any of its actions is.
        /// </summary>
        public bool enabled => actionList.Count > 0 && actionList.All(a => a.enabled);
        public InputActionMap(string name = null) { this.name = name ?? ""; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            actionList.Add(action);
            return action;
        }
        /// <summary>
        /// Matches names only, ignoring case; the Input System also accepts action IDs here.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = actionList.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return a;
        }
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
        public void Enable() { foreach (var a in actionList) a.Enable(); }
        public void Disable() { foreach (var a in actionList) a.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            maps.Add(map);
            return map;
        }
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return m;
        }
        /// <summary>Finds an action by "name" or "map/name".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var a = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return a;
        }
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }
}
