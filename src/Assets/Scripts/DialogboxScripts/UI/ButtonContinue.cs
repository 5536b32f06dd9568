using UnityEngine;
using UnityEngine.UI;

public class ButtonContinue : MonoBehaviour
{
    private void OnEnable() {
        MenuEvents.current.SendMenuToDevice("continue", "");
    }
    private void Start()
    {
        MenuEvents.current.onGoMenu += GoMenu;
        GetComponent<Button>().onClick.AddListener(DisableButton);
    }

    private void OnDestroy() {
        MenuEvents.current.onGoMenu -= GoMenu;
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
