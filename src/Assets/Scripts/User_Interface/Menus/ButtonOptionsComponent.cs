/*
 * A click asks MenuEvents to open the options menu named menuId. Every instance listening to
 * onOpenOptionsMenu shows its outline only when the opened id matches its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonOptionsComponent : MonoBehaviour
{
    [SerializeField] private string menuId;
    [SerializeField] private GameObject outlineSelected;

    private void Start() {
        GetComponent<Button>().onClick.AddListener(OpenMenu);
        MenuEvents.current.onOpenOptionsMenu += OnMenuOpen;
    }

     private void OnDestroy()
    {
        MenuEvents.current.onOpenOptionsMenu -= OnMenuOpen;
    }

    void OpenMenu() {
        MenuEvents.current.DoOpenOptionsMenu(menuId);
    }

    void OnMenuOpen(string id) {
        if(id == menuId){
            outlineSelected.SetActive(true);
        } else {
            outlineSelected.SetActive(false);
        }
    }
}
