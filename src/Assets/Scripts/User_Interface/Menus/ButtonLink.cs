/*
 * Opens urlLink, set in the inspector, through Application.OpenURL each time the Button on this
 * GameObject is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonLink : MonoBehaviour
{
    [SerializeField] private string urlLink;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenLink);
    }

    private void OpenLink()
    {
        Application.OpenURL(urlLink);
    }
}
