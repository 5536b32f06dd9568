/*
 * Runs a three-item carousel of controller modes. Each selection enlarges the chosen mode's icon,
 * fades its label and slides all three modes so the chosen one sits at pivots[2]. After the 0.5 s
 * slide, a coroutine activates that mode's open panel. On enable it hides profile options, shows
 * the players panel, asks MenuEvents to try connecting and lays out the modes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ControllerMenu : MonoBehaviour
{
    [SerializeField]
    GameObject background;
    [SerializeField]
    GameObject profileOptions;
    [SerializeField]
    GameObject colorChanger;
    [SerializeField]
    GameObject playersPanel;
    /// <summary>
    /// pivots needs at least five entries. controllerModes and controllerModesOpen are indexed by
    /// mode, 0 to 2.
    /// </summary>
    [SerializeField]
    GameObject[] pivots;
    [SerializeField]
    GameObject[] controllerModes;
    [SerializeField]
    GameObject[] controllerModesOpen;
    [SerializeField]
    GameObject backgroundSelector;
    [SerializeField]
    int selectedMode;
    [SerializeField]
    int previousMode;


    /// <summary>
    /// This holds the latest open-panel coroutine. Earlier ones are not stopped, and each opens the
    /// panel for whichever mode is selected when its wait ends.
    /// </summary>
    IEnumerator routineOpenMode;


    void Start()
    {
        // Unity calls OnEnable before Start. So the first layout uses the serialized selectedMode,
        // and this reset only affects later enables.
        selectedMode = 0;
    }

    void OnEnable()
    {
        profileOptions.SetActive(false);
        playersPanel.SetActive(true);
        MenuEvents.current.TryToConnect();
        OrderModes();
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(0.6f);


    }

    public void SelectJoyconsOption()
    {

    }

    /// <summary>
    /// The previous mode's open panel is hidden at once. The new one appears only after the slide,
    /// via OrderModes.
    /// </summary>
    public void SelectMode(int mode)
    {
        controllerModesOpen[selectedMode].SetActive(false);
        previousMode = selectedMode;
        selectedMode = mode;
        controllerModes[selectedMode].transform.DOScale(1.4f, 0.5f);
        controllerModes[selectedMode].transform.GetChild(0).GetComponent<TMP_Text>().DOFade(0, 0.5f);

        controllerModes[previousMode].transform.DOScale(1f, 0.5f);
        controllerModes[previousMode].transform.GetChild(0).GetComponent<TMP_Text>().DOFade(1, 0.5f);

        OrderModes();

    }
    void OrderModes()
    {
        // The selected mode always lands at pivots[2] and its neighbours shift around it. For
        // example, mode 1 puts the modes at pivots 1, 2 and 3. Any other value moves nothing, but
        // the panel is still opened.
        switch (selectedMode)
        {
            case 0:
                controllerModes[0].transform.DOMove(pivots[2].transform.position, 0.5f);
                controllerModes[1].transform.DOMove(pivots[3].transform.position, 0.5f);
                controllerModes[2].transform.DOMove(pivots[4].transform.position, 0.5f);
                break;
            case 1:
                controllerModes[0].transform.DOMove(pivots[1].transform.position, 0.5f);
                controllerModes[1].transform.DOMove(pivots[2].transform.position, 0.5f);
                controllerModes[2].transform.DOMove(pivots[3].transform.position, 0.5f);
                break;
            case 2:
                controllerModes[0].transform.DOMove(pivots[0].transform.position, 0.5f);
                controllerModes[1].transform.DOMove(pivots[1].transform.position, 0.5f);
                controllerModes[2].transform.DOMove(pivots[2].transform.position, 0.5f);
                break;
        }

        routineOpenMode = OpenSelectedMenu(0.5f);
        StartCoroutine(routineOpenMode);
    }

    /// <summary>
    /// The wait matches the 0.5 s DOMove duration, so the panel opens once the slide has settled.
    /// </summary>
    IEnumerator OpenSelectedMenu(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        controllerModesOpen[selectedMode].SetActive(true);

    }



}
