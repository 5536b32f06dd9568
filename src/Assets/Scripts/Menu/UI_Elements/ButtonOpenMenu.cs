using UnityEngine;
using UnityEngine.UI;

public class ButtonOpenMenu : MonoBehaviour
{
    
    [SerializeField]
    string menuNameToOpen;
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenMenu);
    }

    /// <summary>
    /// Opens the menu named by the serialized field on click.
    /// </summary>
    void OpenMenu(){
        MenuEvents.current.DoOpenMenu(menuNameToOpen);
    }
}
