/*
 * Makes a tag button: clicking it stores the tag in StateDataController.seachQueue, then opens
 * search so the search can read that query.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonTag : MonoBehaviour
{
    [SerializeField] string tagName = "";
    [SerializeField] TextMeshProUGUI tagText = default;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(SearchByTag);
    }

    public void SetTagName(string name)
    {
        // Keeps the searched tag and the visible label identical.
        tagName = name;
        tagText.text = name;
    }

    private void SearchByTag()
    {
        StateDataController.seachQueue = tagName;
        MenuEvents.current.DoOpenSearch();
    }
}
