/*
 * Continue button that tells the device a continue menu is showing when it is enabled, and listens
 * for menu events while active. A "next" event triggers this object's ButtonMenu action, and
 * "next", "back" or a direct click hide the parent object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonContinue : MonoBehaviour
{
    private void OnEnable() {
        MenuEvents.current.SendMenuToDevice("continue", "");
        MenuEvents.current.onGoMenu += GoMenu;
    }
    private void OnDisable() {
        MenuEvents.current.onGoMenu -= GoMenu;
    }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(DisableButton);
    }



    private void GoMenu(string menuName, string info)
    {
        switch (menuName)
        {
            case "next":
                GetComponent<ButtonMenu>().SendAction();
                DisableButton();
                break;
            case "back":
                DisableButton();
                break;
        }
    }
    public void DisableButton()
    {
        transform.parent.gameObject.SetActive(false);
    }
}
