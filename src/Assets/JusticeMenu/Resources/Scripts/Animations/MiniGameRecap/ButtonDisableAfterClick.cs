/*
 * Hides the button's parent object as soon as the button is clicked, through a listener added in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonDisableAfterClick : MonoBehaviour
{
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(DisableButton);
    }

    public void DisableButton()
    {
        transform.parent.gameObject.SetActive(false);
    }
}
