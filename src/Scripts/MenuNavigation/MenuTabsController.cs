/*
 * Shows one child page of pageArea at a time in response to section-button events sent through
 * MenuEvents.current. Each enabled controller hears every click but acts only when the section id
 * equals its pageAreaName. OnEnable subscribes before Start runs, so Start's page-0 event reaches
 * this controller too.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuTabsController : MonoBehaviour
{
    [SerializeField] Transform pageArea;
    [SerializeField] string pageAreaName;

    private void Start()
    {
        MenuEvents.current.SectionButtonClick(pageAreaName, 0);
    }

    void OnEnable()
    {
        MenuEvents.current.OnSectionButtonClick += ButtonSelected;
    }

    void OnDisable()
    {
        MenuEvents.current.OnSectionButtonClick -= ButtonSelected;
    }

    public void SelectButton(int buttonIndex)
    {
        MenuEvents.current.SectionButtonClick(pageAreaName, buttonIndex);
    }


    private void ButtonSelected(string sectionId, int buttonIndex)
    {
        if (pageAreaName == sectionId)
        {
            for (int i = 0; i < pageArea.childCount; i++)
            {
                pageArea.GetChild(i).gameObject.SetActive(false);
            }
            // buttonIndex must be below pageArea.childCount, or GetChild throws.
            pageArea.GetChild(buttonIndex).gameObject.SetActive(true);
            StartCoroutine(WaitOneFrameThenRebuild());
        }
    }


    IEnumerator WaitOneFrameThenRebuild()
    {
        // Waits for end of frame so the newly shown page is measured before its parent's layout is
        // rebuilt.
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(pageArea.transform.parent.GetComponent<RectTransform>());
    }
}
