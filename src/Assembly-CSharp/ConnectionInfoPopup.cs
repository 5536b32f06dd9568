/*
 * Works as a popup version of the connection info screen. It shows the same local IPv4 address and
 * plays the same delayed sound. While it is open, it lifts the players panel above other UI by
 * adding a Canvas with override sorting order 50 and a GraphicRaycaster, and OnDisable removes
 * both again. The popup fades and grows in on enable. The close button fades it out and scales it
 * up, then deactivates it, which triggers that cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net;
using System.Net.Sockets;
using DG.Tweening;
using System;


public class ConnectionInfoPopup : MonoBehaviour
{
    public TMP_Text ipText;
    public TMP_Text textLocalIp;
    [SerializeField]
    GameObject panelPlayers;

    [SerializeField]
    Button buttonQr;

    [SerializeField]
    Button buttonClose;


    void Start()
    {

        buttonQr.onClick.AddListener(OpenUrl);
        buttonClose.onClick.AddListener(CloseWindow);

    }
    void OnEnable()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(1f);
        sequence.AppendCallback(() =>
        {
            this.GetComponent<AudioSource>().Play();
        });
        string localIp = GetLocalIPAddress();
        ipText.text = localIp != null ? IPAddress.Parse(localIp).GetAddressBytes()[3].ToString() : "";
        textLocalIp.text = localIp ?? "";
        // The nested Canvas with override sorting draws the panel above sibling UI. The
        // GraphicRaycaster is needed so the panel's controls still receive clicks on that separate
        // canvas.
        panelPlayers.AddComponent<Canvas>();
        panelPlayers.GetComponent<Canvas>().overrideSorting = true;
        panelPlayers.GetComponent<Canvas>().sortingOrder = 50;
        panelPlayers.AddComponent<GraphicRaycaster>();
        // The popup starts invisible at half size, fades to full over 0.5 s and grows to full size
        // over 0.35 s. A CanvasGroup is required on this object.
        this.GetComponent<CanvasGroup>().alpha =0;
        this.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        this.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        this.transform.DOScale(1f, 0.35f).SetEase(Ease.OutQuad);
    }

    public string GetLocalIPAddress()
    {
    var host = Dns.GetHostEntry(Dns.GetHostName());
    foreach (var ip in host.AddressList)
    {
        if (ip.AddressFamily == AddressFamily.InterNetwork)
        {
            if(ip.GetAddressBytes()[0] == 192 || ip.GetAddressBytes()[0] == 172 || ip.GetAddressBytes()[0] == 10 ){
                if(ip.GetAddressBytes()[3] != 1){
                    return ip.ToString();
                }
            }
        }
    }
    Debug.LogWarning("No network adapters with an IPv4 address in the system!");
    return null;
    }


    void OpenUrl(){
        
        Application.OpenURL("https://download.studio.example/jdexe-controllerapp");
    }
    /// <summary>
    /// The fade takes 0.35 s, but deactivation waits for the 1.2 s scale tween to complete.
    /// </summary>
    void CloseWindow()
    {
        this.GetComponent<CanvasGroup>().DOFade(0, 0.35f);
        this.transform.DOScale(1.2f, 1.2f).SetEase(Ease.OutQuad).OnComplete(()  =>
        {
            this.gameObject.SetActive(false);
        });



    }

    /// <summary>
    /// This only removes the components if a Canvas is present. Destroy takes effect at the end of
    /// the frame.
    /// </summary>
    void OnDisable()
    {
        if(panelPlayers.GetComponent<Canvas>() != null){
        Destroy( panelPlayers.GetComponent<GraphicRaycaster>());
        Destroy( panelPlayers.GetComponent<Canvas>());
        }
    }

}
