// Plain stand-in for Unity's Input System package (UnityEngine.InputSystem): keyboard and mouse controls named
// by path, actions with bindings and overrides, interactive rebinding. No part of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        public string name;
        public string path;
        public string overridePath;
        public bool isComposite;
        public bool isPartOfComposite;
        public string effectivePath => overridePath ?? path;
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction>
    {
        void Enable();
        void Disable();
    }

    public class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();
        public string name { get; }
        public IReadOnlyList<InputAction> actions => actionList;
        public InputActionMap(string name) { this.name = name; }

        /// <summary>
        /// The type argument is ignored in this stub, so every action is read and fired alike,
        /// unlike Unity, where the type changes how the action is processed.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name) { actionMap = this };
            if (binding != null) action.AddBinding(binding);
            actionList.Add(action);
            return action;
        }

        public void Enable() => actionList.ForEach(a => a.Enable());
        public void Disable() => actionList.ForEach(a => a.Disable());
    }

    public class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        Vector2 value;
        int performedFrame = -1;

        public InputAction(string name) { this.name = name; }
        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        bool enabled;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Empty in this stub, so callbacks get no value or control, unlike Unity's
        /// CallbackContext, which can read the action's value.
        /// </summary>
        public struct CallbackContext { }

        public struct CompositeSyntax
        {
            internal InputAction action;
            public CompositeSyntax With(string name, string binding)
            {
                action.bindingList.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }

        public InputAction AddBinding(string path)
        {
            bindingList.Add(new InputBinding { path = path });
            return this;
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            bindingList.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax { action = this };
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            value = Vector2.zero;
            InputSystem.enabledActions.Add(this);
        }

        /// <summary>
        /// Drops the value to zero without raising canceled, unlike Unity, which cancels an action
        /// still in progress when it is disabled.
        /// </summary>
        public void Disable()
        {
            enabled = false;
            value = Vector2.zero;
            InputSystem.enabledActions.Remove(this);
        }

        /// <summary>
        /// Works only for Vector2 here, since the stored value is always a Vector2. Asking for
        /// float throws InvalidCastException, while Unity returns a float for a button.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => (TValue)(object)value;
        public bool triggered => enabled && performedFrame == Engine.frame;
        public bool IsPressed() => enabled && value != Vector2.zero;

        // A 2D-vector composite reads its parts up, down, left, right; a mouse delta reads the delta; a button reads 1 while held.
        Vector2 Read()
        {
            var result = Vector2.zero;
            foreach (var binding in bindingList.Where(b => !b.isComposite))
            {
                var path = binding.effectivePath;
                if (path == "<Mouse>/delta") result += InputSystem.mouseDelta;
                else if (!InputSystem.pressed.Contains(path)) continue;
                else if (!binding.isPartOfComposite) result = new Vector2(1, 0);
                else result += binding.name == "Up" ? new Vector2(0, 1) : binding.name == "Down" ? new Vector2(0, -1)
                    : binding.name == "Left" ? new Vector2(-1, 0) : new Vector2(1, 0);
            }
            return result;
        }

        internal void Update()
        {
            var next = Read();
            if (next == value) return;
            value = next;
            if (value != Vector2.zero)
            {
                performedFrame = Engine.frame;
                performed?.Invoke(default);
            }
            else canceled?.Invoke(default);
        }
    }

    public static class InputSystem
    {
        internal static readonly HashSet<string> pressed = new HashSet<string>();
        internal static readonly List<(string path, bool down)> pending = new List<(string, bool)>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static Vector2 mouseDelta, pendingDelta;
        internal static InputActionRebindingExtensions.RebindingOperation rebinding;

        internal static void Reset()
        {
            pressed.Clear();
            pending.Clear();
            enabledActions.Clear();
            mouseDelta = pendingDelta = Vector2.zero;
            rebinding = null;
        }

        /// <summary>Reads the new state at the start of a frame, a change at a time, and updates the enabled actions.</summary>
        internal static void Update()
        {
            foreach (var (path, down) in pending.ToList())
            {
                if (!down) pressed.Remove(path);
                else if (pressed.Add(path)) rebinding?.Offer(path);
                UpdateActions();
            }
            pending.Clear();
            mouseDelta = pendingDelta;
            pendingDelta = Vector2.zero;
            UpdateActions();
        }

        static void UpdateActions()
        {
            foreach (var action in enabledActions.ToList()) action.Update();
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, bindingIndex);

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => Override(action, bindingIndex, null);

        static void Override(InputAction action, int bindingIndex, string path)
        {
            var binding = action.bindingList[bindingIndex];
            binding.overridePath = path;
            action.bindingList[bindingIndex] = binding;
        }

        static IEnumerable<(InputAction action, int index)> Bindings(IInputActionCollection2 actions) =>
            actions.SelectMany(a => a.bindingList.Select((_, i) => (a, i))).ToList();

        /// <summary>
        /// Entries name a binding by its index within its action, unlike Unity's JSON, which
        /// identifies a binding by its id.
        /// </summary>
        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions) =>
            new JObject(new JProperty("bindings", new JArray(Bindings(actions)
                .Where(b => b.action.bindingList[b.index].overridePath != null)
                .Select(b => new JObject(
                    new JProperty("action", b.action.actionMap.name + "/" + b.action.name),
                    new JProperty("index", b.index),
                    new JProperty("path", b.action.bindingList[b.index].overridePath)))))).ToString(Newtonsoft.Json.Formatting.None);

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
                foreach (var (action, index) in Bindings(actions)) Override(action, index, null);
            if (string.IsNullOrEmpty(json)) return;
            foreach (var entry in JObject.Parse(json)["bindings"])
            {
                var action = actions.FirstOrDefault(a => a.actionMap.name + "/" + a.name == (string)entry["action"]);
                if (action != null) Override(action, (int)entry["index"], (string)entry["path"]);
            }
        }

        /// <summary>Takes the next pressed control, not excluded, as the binding's override.</summary>
        public class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int bindingIndex;
            string excluded;
            Action<RebindingOperation> onComplete;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            /// <summary>
            /// A second call replaces the first exclusion in this stub, whereas Unity keeps every
            /// excluded path.
            /// </summary>
            public RebindingOperation WithControlsExcluding(string path)
            {
                excluded = path;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                InputSystem.rebinding = this;
                return this;
            }

            internal void Offer(string path)
            {
                if (InputSystem.rebinding != this || excluded != null && path.Contains(excluded)) return;
                Override(action, bindingIndex, path);
                InputSystem.rebinding = null;
                onComplete?.Invoke(this);
            }

            public void Dispose()
            {
                if (InputSystem.rebinding == this) InputSystem.rebinding = null;
            }
        }
    }
}
