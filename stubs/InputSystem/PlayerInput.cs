// Stand-in for UnityEngine.InputSystem.PlayerInput: a component holding an actions asset, enabled while the
// component is. Its default asset is the project's (the Inspector's): a "Player" map with the "Scroll" value
// action bound to the mouse wheel (<Mouse>/scroll/y); the host may assign another. Also the namespaces that the
// scripts only `using` (UnityEngine.InputSystem.UI/.Switch/.LowLevel), kept by a placeholder class each.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset asset;
        public InputActionAsset actions
        {
            get => asset ??= DefaultActions();
            set
            {
                if (isActiveAndEnabled) asset?.Disable();
                asset = value;
                if (isActiveAndEnabled) asset?.Enable();
            }
        }

        static InputActionAsset DefaultActions()
        {
            var a = ScriptableObject.CreateInstance<InputActionAsset>();
            a.name = "JDRControls";
            a.AddActionMap("Player").AddAction("Scroll", InputActionType.Value, "<Mouse>/scroll/y");
            return a;
        }

        void OnEnable() => actions.Enable();
        void OnDisable() => asset?.Disable();
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Placeholder: the scripts only `using` this namespace.</summary>
    public static class InputSystemUIPlaceholder { }
}

namespace UnityEngine.InputSystem.Switch
{
    /// <summary>Placeholder: the scripts only `using` this namespace.</summary>
    public static class InputSystemSwitchPlaceholder { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>Placeholder: the scripts only `using` this namespace.</summary>
    public static class InputSystemLowLevelPlaceholder { }
}
