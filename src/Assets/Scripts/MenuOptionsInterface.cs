/*
 * Fills a No/Yes dropdown for the pictos setting, restores it from PlayerPrefs and saves each
 * change as 0 or 1; with nothing saved it defaults to Yes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuOptionsInterface : MonoBehaviour
{
    List<string> yesNoOptions = new List<string>();

    [Header("Pictos")]
    [SerializeField]
    TMP_Dropdown
       dropdownPictos;


    void Start()
    {
        dropdownPictos.onValueChanged.AddListener(SetPictosOption);
        // The listener is attached first, so a restored value that changes the dropdown is saved
        // back through SetPictosOption.
        UpdatePictosOptions();
    }

    private void UpdatePictosOptions()
    {
        yesNoOptions.Add("No");
        yesNoOptions.Add("Yes");
        
        dropdownPictos.ClearOptions();
        dropdownPictos.AddOptions(yesNoOptions);

        if (PlayerPrefs.HasKey("showPictos"))
        {
            if (PlayerPrefs.GetInt("showPictos") == 0)
            {
                dropdownPictos.value = 0;
            }
            else
            {
                dropdownPictos.value = 1;
            }
        }
        else
        {
            dropdownPictos.value = 1;
        }
        dropdownPictos.RefreshShownValue();
    }


    void SetPictosOption(int optionIndex)
    {
        PlayerPrefs.SetInt("showPictos", optionIndex);
    }
}
