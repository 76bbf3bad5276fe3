/*
 * Wraps one generated InputSystem_Actions instance for the whole game. It is created before the
 * first scene loads, with saved binding overrides applied. Action callbacks are forwarded as
 * static events; most are dropped while PauseMenu.Instance is missing or paused, but Pause and
 * EnemyMove always pass. No action fires until Enable is called. Polling getters read current
 * values, and the rebinding methods change one binding at a time and write all overrides back
 * through SaveSystem.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;

public static class InputManager
{
    /// <summary>
    /// Each value maps to one action and binding index, repeated in GetAllKeyBinds, RebindBinding
    /// and RestoreToDefultBinding; the three must stay in step.
    /// </summary>
    public enum Binding
    {
        Move_Forward,
        Move_Backward,
        Move_Left,
        Move_Right,
        Jump
    }

    private static InputSystem_Actions inputActions;
    public static event EventHandler OnMovePerformedEvent;
    public static event EventHandler OnMoveCanceledEvent;
    public static event EventHandler OnLookPerformedEvent;
    public static event EventHandler OnJumpPerformedEvent;
    public static event EventHandler OnJumpCanceledEvent;
    public static event EventHandler OnAttackPerformedEvent;
    public static event EventHandler OnInteractPerformedEvent;
    public static event EventHandler OnPausePerformedEvent;
    public static event EventHandler OnTimeSlowPerformedEvent;
    public static event EventHandler OnEnemyMoveEvent;

    /// <summary>
    /// BeforeSceneLoad makes inputActions exist before any Awake or Start can call Enable or the
    /// other methods.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Setup()
    {
        inputActions = new InputSystem_Actions();

        inputActions.LoadBindingOverridesFromJson(SaveSystem.GetKeyBindOverrides(SaveSystem.Load()));

        // Callbacks discard the context, so subscribers read values through the getters below.
        inputActions.Player.Move.performed += ctx => OnMovePerformed();
        inputActions.Player.Move.canceled += ctx => OnMoveCanceled();
        inputActions.Player.Look.performed += ctx => OnLookPerformed();
        inputActions.Player.Jump.performed += ctx => OnJumpPerformed();
        inputActions.Player.Jump.canceled += ctx => OnJumpCanceled();
        inputActions.Player.Attack.performed += ctx => OnAttackPerformed();
        inputActions.Player.Interact.performed += ctx => OnInteractPerformed();
        inputActions.Player.PauseTMP.performed += ctx => OnPausePerformed();
        inputActions.Debug.TimeSlowTMP.performed += ctx => OnTimeSlowPerformed();
        inputActions.Debug.EnemyMove.performed += ctx => OnEnemyMove();


    }

    /// <summary>
    /// Setup enables nothing, so only the actions listed here ever fire.
    /// </summary>
    public static void Enable()
    {
        inputActions.Player.Move.Enable();
        inputActions.Player.Look.Enable();
        inputActions.Player.Jump.Enable();
        inputActions.Player.Attack.Enable();
        inputActions.Player.Interact.Enable();
        inputActions.Player.PauseTMP.Enable();
        inputActions.Debug.TimeSlowTMP.Enable();
        inputActions.Debug.EnemyMove.Enable();

    }

    public static void Disable()
    {
        inputActions.Player.Move.Disable();
        inputActions.Player.Look.Disable();
        inputActions.Player.Jump.Disable();
        inputActions.Player.Attack.Disable();
        inputActions.Player.Interact.Disable();
        inputActions.Player.PauseTMP.Disable();

        inputActions.Debug.TimeSlowTMP.Disable();
        inputActions.Debug.EnemyMove.Disable();
    }

    private static void OnMovePerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        // With no PauseMenu in the scene, this event is dropped just as it is while paused.
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnMovePerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnMoveCanceled()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnMoveCanceledEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnLookPerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnLookPerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnJumpPerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnJumpPerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnJumpCanceled()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnJumpCanceledEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnAttackPerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnAttackPerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnInteractPerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnInteractPerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    // Allows pausing on PausePerformed
    private static void OnPausePerformed()
    {
        // No pause check here, so the same input also reaches subscribers while the menu is open,
        // which lets it unpause.
        OnPausePerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnTimeSlowPerformed()
    {
        var pauseMenu = PauseMenu.Instance;
        if (pauseMenu == null || pauseMenu.IsPaused()) return;
        OnTimeSlowPerformedEvent?.Invoke(null, EventArgs.Empty);
    }

    private static void OnEnemyMove()
    {
        // Forwarded with no pause check, like the pause input.
        OnEnemyMoveEvent?.Invoke(null, EventArgs.Empty);
    }

    public static Vector2 GetMoveInput()
    {
        // Unlike the events, these getters call PauseMenu.Instance without a null check, so a
        // PauseMenu must exist when they are called.
        if (PauseMenu.Instance.IsPaused()) return Vector2.zero;
        return inputActions.Player.Move.ReadValue<Vector2>();
    }

    public static Vector2 GetLookInput()
    {
        if (PauseMenu.Instance.IsPaused()) return Vector2.zero;
        return inputActions.Player.Look.ReadValue<Vector2>();
    }

    public static bool IsJumpTriggered()
    {
        if (PauseMenu.Instance.IsPaused()) return false;
        // triggered is true only in the frame the action was performed, while IsPressed below
        // stays true as long as the key is held.
        return inputActions.Player.Jump.triggered;
    }

    public static bool IsJumpingPressed()
    {
        if (PauseMenu.Instance.IsPaused()) return false;
        return inputActions.Player.Jump.IsPressed();
    }

    public static Dictionary<Binding, InputBinding> GetAllKeyBinds()
    {
        var keyBindingsDisplay = new Dictionary<Binding, InputBinding>();
        // Move uses binding indices 1 to 4 for forward, backward, left and right, and Jump uses
        // index 0.
        keyBindingsDisplay.Add(Binding.Move_Forward, inputActions.Player.Move.bindings[1]);
        keyBindingsDisplay.Add(Binding.Move_Backward, inputActions.Player.Move.bindings[2]);
        keyBindingsDisplay.Add(Binding.Move_Left, inputActions.Player.Move.bindings[3]);
        keyBindingsDisplay.Add(Binding.Move_Right, inputActions.Player.Move.bindings[4]);
        keyBindingsDisplay.Add(Binding.Jump, inputActions.Player.Jump.bindings[0]);
        return keyBindingsDisplay;
    }

    public static void RebindBinding(Binding binding)
    {
        // The Input System needs the action disabled during an interactive rebind. The Player map
        // is enabled again only in OnComplete; the Debug map stays active.
        inputActions.Player.Disable();
        InputAction action = null;
        var bindingIndex = 0;


        switch (binding)
        {
            case Binding.Move_Forward:
                bindingIndex = 1;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Backward:
                bindingIndex = 2;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Left:
                bindingIndex = 3;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Right:
                bindingIndex = 4;
                action = inputActions.Player.Move;
                break;
            case Binding.Jump:
                bindingIndex = 0;
                action = inputActions.Player.Jump;
                break;
            default:
                // Only reachable with a value outside the declared enum.
                throw new ArgumentOutOfRangeException("Invalid binding");
        }

        // The save data is loaded before the rebind starts and is written with every current
        // override once the key is chosen.
        var gamedata = SaveSystem.Load();

        // Mouse controls are excluded from the choice. The completion callback disposes the
        // operation, re-enables the Player map and saves all overrides as JSON.
        action.PerformInteractiveRebinding(bindingIndex)
            .WithControlsExcluding("Mouse")
            .OnComplete(callback =>
            {
                callback.Dispose();
                inputActions.Player.Enable();
                SaveSystem.SetKeyBindOverride(gamedata, inputActions.SaveBindingOverridesAsJson());
            })
            .Start();
    }

    public static void RestoreToDefultBinding(Binding binding)
    {
        inputActions.Player.Disable();
        InputAction action = null;
        var bindingIndex = 0;


        switch (binding)
        {
            case Binding.Move_Forward:
                bindingIndex = 1;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Backward:
                bindingIndex = 2;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Left:
                bindingIndex = 3;
                action = inputActions.Player.Move;
                break;
            case Binding.Move_Right:
                bindingIndex = 4;
                action = inputActions.Player.Move;
                break;
            case Binding.Jump:
                bindingIndex = 0;
                action = inputActions.Player.Jump;
                break;
            default:
                throw new ArgumentOutOfRangeException("Invalid binding");
        }

        // Drops the override on this one binding only; the remaining overrides are then saved and
        // the map is enabled again.
        action.RemoveBindingOverride(bindingIndex);
        SaveSystem.SetKeyBindOverride(SaveSystem.Load(), inputActions.SaveBindingOverridesAsJson());
        inputActions.Player.Enable();
    }

    public static void ResetKeyBinds()
    {
        // Each call loads and saves the data on its own, so resetting the five bindings writes the
        // save five times.
        RestoreToDefultBinding(Binding.Move_Forward);
        RestoreToDefultBinding(Binding.Move_Backward);
        RestoreToDefultBinding(Binding.Move_Left);
        RestoreToDefultBinding(Binding.Move_Right);

        RestoreToDefultBinding(Binding.Jump);
    }


}
