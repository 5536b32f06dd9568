/*
 * Binds three volume sliders and a language dropdown to an AudioMixer, the localization system and
 * PlayerPrefs. Start attaches every listener first. It then restores each volume from PlayerPrefs
 * or falls back to full volume. Because the listeners are already attached, restoring a slider
 * value runs its Apply handler, which updates the percentage label and the mixer. The language
 * dropdown is filled from a fixed list whose order must match the index switch in ChangeLanguage.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Lean.Localization;

public class MenuOptionsAudioLanguage : MonoBehaviour
{
    /// <summary>
    /// Display names for the language dropdown; the position of each name here is the id that
    /// ChangeLanguage receives.
    /// </summary>
    List<string> languageOptions = new List<string>();

    [Header("Sliders")]
    [SerializeField]
    Slider sliderMasterVolume;
    [SerializeField]
    Slider sliderMusicVolume;
    [SerializeField]
    Slider sliderSoundEffectsVolume;

    [Header("Texts")]
    [SerializeField]
    TextMeshProUGUI textMasterVolume;
    [SerializeField]
    TextMeshProUGUI textMusicVolume;
    [SerializeField]
    TextMeshProUGUI textSoundEffectsVolume;

    [Header("Dropdowns")]
    [SerializeField]
    TMP_Dropdown dropdownLanguage;

    [SerializeField]
    AudioMixer audioMixer;

    void Start()
    {
        // Listeners are attached before the prefs are loaded, so a slider value set below reaches
        // the mixer and label through these handlers.
        sliderMasterVolume.onValueChanged.AddListener(ApplyMasterVolume);
        sliderMusicVolume.onValueChanged.AddListener(ApplyMusicVolume);
        sliderSoundEffectsVolume.onValueChanged.AddListener(ApplySoundEffectsVolume);
        dropdownLanguage.onValueChanged.AddListener(ChangeLanguage);

        //Check for prefs
        if (PlayerPrefs.HasKey("masterVolume"))
        {
            LoadMasterVolume();
        }
        else
        {
            SetMasterVolume();
        }

        if (PlayerPrefs.HasKey("musicVolume"))
        {
            LoadMusicVolume();
        }
        else
        {
            SetMusicVolume();
        }
        
        if (PlayerPrefs.HasKey("sfxVolume"))
        {
            LoadSfxVolume();
        }
        else
        {
            SetSfxVolume();
        }
        
        //Language List

        languageOptions.Add("English");
        languageOptions.Add("Spanish");
        languageOptions.Add("Portuguese");
        languageOptions.Add("Polish");
        languageOptions.Add("Turkish");

        //Populate options to our dropdown

        dropdownLanguage.ClearOptions();
        dropdownLanguage.AddOptions(languageOptions);

        // Selects the entry whose text equals the current localization language; since the
        // listener is already attached, a change here runs ChangeLanguage and saves the id.
        dropdownLanguage.value = dropdownLanguage.options.FindIndex(option => option.text == LeanLocalization.GetFirstCurrentLanguage());
    }

    private void ChangeLanguage(int id)
    {
        // Stays English for any id outside 0 to 4.
        string newLanguage = "English";

        switch (id)
        {
            case 0:
                newLanguage = "English";
                break;

            case 1:
                newLanguage = "Spanish";
                break;

            case 2:
                newLanguage = "Portuguese";
                break;

            case 3:
                newLanguage = "Polish";
                break;

            case 4:
                newLanguage = "Turkish";
                break;
        }

        LeanLocalization.SetCurrentLanguageAll(newLanguage);
        
        // Stores the dropdown index, not the language name.
        PlayerPrefs.SetInt("language", id);
    }


    private void SetMasterVolume()
    {
        textMasterVolume.text = "100%";
        // Full volume: log10(1) * 20 = 0 dB, the mixer's unattenuated level.
        audioMixer.SetFloat("master", Mathf.Log10(1f) * 20f);
        sliderMasterVolume.value = 1;
    }

    private void LoadMasterVolume()
    {
        sliderMasterVolume.value = PlayerPrefs.GetFloat("masterVolume");
    }

    private void SetMusicVolume()
    {
        textMusicVolume.text = "100%";
        audioMixer.SetFloat("music", Mathf.Log10(1f) * 20f);
        sliderMusicVolume.value = 1;
    }

    private void LoadMusicVolume()
    {
        sliderMusicVolume.value = PlayerPrefs.GetFloat("musicVolume");
    }

    private void SetSfxVolume()
    {
        textSoundEffectsVolume.text = "100%";
        audioMixer.SetFloat("sfx", Mathf.Log10(1f) * 20f);
        sliderSoundEffectsVolume.value = 1;
    }

    private void LoadSfxVolume()
    {
        sliderSoundEffectsVolume.value = PlayerPrefs.GetFloat("sfxVolume");
    }

    private void ApplyMasterVolume(float value)
    {
        // Truncates to a whole percent, e.g. 0.756 shows "75%".
        textMasterVolume.text = ((int) (value*100f)).ToString() + "%";
        // Converts the linear 0..1 slider value to decibels, e.g. 0.5 gives about -6 dB; the floor
        // of 0.0001 keeps 0 from reaching log10(0) and caps the bottom at -80 dB.
        audioMixer.SetFloat("master", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f);
        // Saved under the key Start checks, so the next session restores it.
        PlayerPrefs.SetFloat("masterVolume", value);
    }

    private void ApplyMusicVolume(float value)
    {
        textMusicVolume.text = ((int)(value * 100f)).ToString() + "%";
        audioMixer.SetFloat("music", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f);
        PlayerPrefs.SetFloat("musicVolume", value);
    }

    private void ApplySoundEffectsVolume(float value)
    {
        textSoundEffectsVolume.text = ((int)(value * 100f)).ToString() + "%";
        audioMixer.SetFloat("sfx", Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f);
        PlayerPrefs.SetFloat("sfxVolume", value);
    }
}
