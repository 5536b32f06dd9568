/*
 * Spawns dialog windows (info, error, confirm and wait) from prefabs under one holder transform,
 * through a single instance kept across scene loads. Each call instantiates a fresh copy and
 * writes the message. It replaces a button label only when a non-empty label is given. It wires
 * the buttons to caller callbacks, which receive the dialog itself. The two-argument info window
 * closes itself; every other window is closed by the caller or its callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PopupsHandler : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later instances destroy their own GameObject, so callers
    /// always reach the handler through this field.
    /// </summary>
    public static PopupsHandler current;

    [Header("Popups Windows Prefabs")]
    [SerializeField] private GameObject dialogWindowsInfo;
    [SerializeField] private GameObject dialogWindowsConfirm;
    [SerializeField] private GameObject dialogWindowsError;
    [SerializeField] private GameObject dialogWindowsWait;

    [Header("Popups Holder")]
    [SerializeField] private Transform popupsHolder;


    private void Awake()
    {
        if (current != null)
        {
            Destroy(gameObject);
            return;
        }
        current = this;

        // Keeps the handler alive across scene loads, so current stays valid after a scene change.
        DontDestroyOnLoad(this);
    }

    public void ShowInfoWindow(string windowText, string okButtonText, Action<DialogWindowComponent> OnAccept)
    {
        GameObject dialogWindowInfo = Instantiate(this.dialogWindowsInfo, popupsHolder);
        var dialog = dialogWindowInfo.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = windowText;
        // A null or empty label keeps whatever text the prefab's confirm button already has.
        if(!string.IsNullOrEmpty(okButtonText))
        {
            dialog.textButtonConfirm.text = okButtonText;
        }
        // The button does not close the window here. OnAccept receives the dialog so it can close
        // it, and a null OnAccept leaves the window open.
        dialog.buttonConfirm.onClick.AddListener(() =>
        {
            OnAccept?.Invoke(dialog);
        });
    }

    public DialogWindowComponent ShowWaitWindow(string windowText)
    {
        GameObject dialogWindowWait = Instantiate(this.dialogWindowsWait, popupsHolder);
        var dialog = dialogWindowWait.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = windowText;
        // Returned so the caller can close the wait window when its work finishes, since nothing
        // in this handler closes it.
        return dialog;
    }

    public void ShowInfoWindow(string windowText, string okButtonText)
    {
        GameObject dialogWindowInfo = Instantiate(this.dialogWindowsInfo, popupsHolder);
        var dialog = dialogWindowInfo.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = windowText;
        if (!string.IsNullOrEmpty(okButtonText))
        {
            dialog.textButtonConfirm.text = okButtonText;
        }
        dialog.buttonConfirm.onClick.AddListener(() =>
        {
            // Needs an AudioSource on the info prefab's root. The click sound starts before the
            // window closes itself.
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        });
    }

    public void ShowErrorWindow(string windowText, string okButtonText, Action<DialogWindowComponent> OnAccept)
    {
        GameObject dialogWindowError = Instantiate(this.dialogWindowsError, popupsHolder);
        var dialog = dialogWindowError.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = windowText;
        if (!string.IsNullOrEmpty(okButtonText))
        {
            dialog.textButtonConfirm.text = okButtonText;
        }
        dialog.buttonConfirm.onClick.AddListener(() =>
        {
            OnAccept?.Invoke(dialog);
        });
    }

    public void ShowConfirmWindow(string windowText, string confirmButtonText, string cancelButtonText,
        Action<DialogWindowComponent> OnConfirm, Action<DialogWindowComponent> OnCancel)
    {
        GameObject dialogWindowConfirm = Instantiate(dialogWindowsConfirm, popupsHolder);
        var dialog = dialogWindowConfirm.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = windowText;
        if (!string.IsNullOrEmpty(confirmButtonText))
        {
            dialog.textButtonConfirm.text = confirmButtonText;
        }
        if (!string.IsNullOrEmpty(cancelButtonText))
        {
            dialog.textButtonCancel.text = cancelButtonText;
        }
        dialog.buttonConfirm.onClick.AddListener(() =>
        {
            OnConfirm?.Invoke(dialog);
        });
        // Each button passes the same dialog to its own callback, so either callback decides
        // whether and how to close it.
        dialog.buttonCancel.onClick.AddListener(() =>
        {
            OnCancel?.Invoke(dialog);
        });

    }
}
