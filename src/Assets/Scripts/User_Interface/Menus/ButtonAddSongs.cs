/*
 * Passes a click on its Button to MenuEvents.current.SidebarButtonClick with the buttonId set in
 * the inspector, so sidebar listeners react.
 */
using UnityEngine;
using UnityEngine.UI;
public class ButtonAddSongs : MonoBehaviour
{
    [SerializeField] private string buttonId;
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        MenuEvents.current.SidebarButtonClick(buttonId);
    }
}
