/*
 * Shows this machine's private IPv4 address, both in full and as its last number, when the object
 * is enabled, and plays its AudioSource one second later. It then asks MenuEvents to check for and
 * connect Joy-Cons and shows the players panel. Start wires the QR button to open a download page
 * in the browser.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net;
using System.Net.Sockets;
using DG.Tweening;
using System;


public class ConnectionInfoMenu : MonoBehaviour
{
    public TMP_Text ipText;
    public TMP_Text textLocalIp;
    [SerializeField]
    GameObject panelPlayers;

    [SerializeField]
    Button buttonQr;


    void Start()
    {

        buttonQr.onClick.AddListener(OpenUrl);

    }
    void OnEnable()
    {
        // The DOTween sequence delays the sound by one second. It needs an AudioSource on this
        // same object when the callback runs.
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(1f);
        sequence.AppendCallback(() =>
        {
            this.GetComponent<AudioSource>().Play();
        });
        string localIp = GetLocalIPAddress();
        ipText.text = localIp != null ? IPAddress.Parse(localIp).GetAddressBytes()[3].ToString() : "";
        textLocalIp.text = localIp ?? "";
        Debug.Log("Contected players: " + StateDataController.connectedPlayers.Count);
        MenuEvents.current.CheckConnectedJoycons();
        MenuEvents.current.ConnectJoycons();

        panelPlayers.SetActive(true);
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


}
