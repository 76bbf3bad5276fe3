// The game's input actions (in Unity generated from InputSystem_Actions.inputactions).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

public partial class InputSystem_Actions : IInputActionCollection2
{
    // Player
    private readonly InputActionMap m_Player = new InputActionMap("Player");
    /// <summary>
    /// Each action is created once in the constructor, owned by its map, and exposed through the
    /// wrapper structs below.
    /// </summary>
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_Interact;
    private readonly InputAction m_Player_PauseTMP;
    // Debug
    private readonly InputActionMap m_Debug = new InputActionMap("Debug");
    private readonly InputAction m_Debug_TimeSlowTMP;
    private readonly InputAction m_Debug_EnemyMove;

    public InputSystem_Actions()
    {
        m_Player_Move = m_Player.AddAction("Move", InputActionType.Value);
        // WASD forms one 2D-vector composite whose parts are named Up, Down, Left and Right, the
        // names by which each key's direction is read. Holding W and D together reads (1, 1) with
        // the stub InputAction.
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        // Look reads the mouse movement since the last frame, not the pointer position.
        m_Player_Look = m_Player.AddAction("Look", InputActionType.Value, "<Mouse>/delta");
        m_Player_Jump = m_Player.AddAction("Jump", InputActionType.Button, "<Keyboard>/space");
        m_Player_Attack = m_Player.AddAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        m_Player_Interact = m_Player.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        m_Player_PauseTMP = m_Player.AddAction("PauseTMP", InputActionType.Button, "<Keyboard>/escape");
        // The Debug actions live in their own map, so the Debug wrapper can switch them on and off
        // apart from Player.
        m_Debug_TimeSlowTMP = m_Debug.AddAction("TimeSlowTMP", InputActionType.Button, "<Keyboard>/t");
        m_Debug_EnemyMove = m_Debug.AddAction("EnemyMove", InputActionType.Button, "<Keyboard>/m");
    }

    /// <summary>
    /// Player actions come first, then Debug. Binding-override saving walks this sequence, but each
    /// saved entry names its action by map and action name.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator() => m_Player.actions.Concat(m_Debug.actions).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Enable()
    {
        m_Player.Enable();
        m_Debug.Enable();
    }

    public void Disable()
    {
        m_Player.Disable();
        m_Debug.Disable();
    }

    /// <summary>
    /// A fresh struct on each access, holding only a reference back to this object, so Enable and
    /// Disable through it act on the shared map.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);
    public struct PlayerActions
    {
        private readonly InputSystem_Actions m_Wrapper;
        public PlayerActions(InputSystem_Actions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Move => m_Wrapper.m_Player_Move;
        public InputAction @Look => m_Wrapper.m_Player_Look;
        public InputAction @Jump => m_Wrapper.m_Player_Jump;
        public InputAction @Attack => m_Wrapper.m_Player_Attack;
        public InputAction @Interact => m_Wrapper.m_Player_Interact;
        public InputAction @PauseTMP => m_Wrapper.m_Player_PauseTMP;
        public void Enable() { m_Wrapper.m_Player.Enable(); }
        public void Disable() { m_Wrapper.m_Player.Disable(); }
    }

    /// <summary>
    /// Disabling through this wrapper leaves the Player map running.
    /// </summary>
    public DebugActions @Debug => new DebugActions(this);
    public struct DebugActions
    {
        private readonly InputSystem_Actions m_Wrapper;
        public DebugActions(InputSystem_Actions wrapper) { m_Wrapper = wrapper; }
        public InputAction @TimeSlowTMP => m_Wrapper.m_Debug_TimeSlowTMP;
        public InputAction @EnemyMove => m_Wrapper.m_Debug_EnemyMove;
        public void Enable() { m_Wrapper.m_Debug.Enable(); }
        public void Disable() { m_Wrapper.m_Debug.Disable(); }
    }
}
