/*
 * Keeps exactly one menu of a tab bar visible at a time. Awake wires every listed button to
 * OnButtonClicked, which also flips each tab's selected look. ClickOnButton lets other code select
 * a tab by its list index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuTabsManager : MonoBehaviour
{
    /// <summary>
    /// Pairs one tab button with the menu it shows, so a click shows that menu and hides all the
    /// others.
    /// </summary>
    [System.Serializable]
    public class MenuButtonPair
    {
        public Button button;
        public GameObject menu;
    }

    public List<MenuButtonPair> menuPairs;

    void Awake()
    {
        // Automatically register each button to trigger visual change on click
        foreach (var pair in menuPairs)
        {
            // The lambda captures the pair from this iteration, so each button reports its own
            // pair.
            pair.button.onClick.AddListener(() => OnButtonClicked(pair));
        }
    }

    public void ClickOnButton(int buttonId)
    {
        // Invoking onClick runs the same listeners as a real click. An index outside menuPairs
        // throws before anything changes.
        menuPairs[buttonId].button.onClick.Invoke();
        Debug.Log("Pressed button: "+menuPairs[buttonId].button.name);
    }

    void OnButtonClicked(MenuButtonPair activePair)
    {
        foreach (var pair in menuPairs)
        {
            bool isActive = pair == activePair;
            pair.menu.SetActive(isActive);
            // The rebuild is started for every menu, hidden or shown, so the shared parent layout
            // is refreshed after the visibility changes.
            StartCoroutine(WaitOneFrameThenRebuild(pair.menu));


            if (pair == activePair)
            {
                // Every button must carry a ButtonTab component, or GetComponent returns null
                // here.
                pair.button.GetComponent<ButtonTab>().SelectButton();
            }
            else
            {
                pair.button.GetComponent<ButtonTab>().UnselectButton();
            }
        }
    }

    private IEnumerator WaitOneFrameThenRebuild(GameObject menu)
    {
        // The wait lets the SetActive changes settle before the parent RectTransform is laid out
        // again.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(menu.transform.parent.GetComponent<RectTransform>());
    }
}
