/*
 * Turns a click on the attached Button into a MenuEvents.DoGoMenu call that carries the serialized
 * action name and menu id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonMenu : MonoBehaviour
{
    [SerializeField]
    string actionName;

    [SerializeField]
    string actionMenuId;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(SendAction);
    }

    public void SendAction(){
        MenuEvents.current.DoGoMenu(actionName, actionMenuId);
    }
}
