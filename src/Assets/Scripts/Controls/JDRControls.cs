/*
 * Builds an input action asset in code with one Player map holding Pause and Enter buttons, and
 * exposes those actions through a small struct view.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// The wrapper Unity's Input System generates from the JDRControls input actions asset.
public class JDRControls
{
    public InputActionAsset asset { get; }

    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Pause;
    private readonly InputAction m_Player_Enter;

    public JDRControls()
    {
        // The asset is made at runtime, so Escape and Enter are the only bindings, and the actions
        // stay disabled until a caller enables them.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_Player = asset.AddActionMap("Player");
        m_Player_Pause = m_Player.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
        m_Player_Enter = m_Player.AddAction("Enter", InputActionType.Button, "<Keyboard>/enter");
    }

    /// <summary>
    /// Each access makes a new struct, but every copy reads this wrapper's same two actions.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly JDRControls m_Wrapper;

        public PlayerActions(JDRControls wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Pause => m_Wrapper.m_Player_Pause;
        public InputAction Enter => m_Wrapper.m_Player_Enter;
    }
}
