/*
 * Holds inspector references for the video preview screen: pictogram rails with their start
 * points, device and status images, and recording feedback elements. It has no behaviour of its
 * own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoPlayerPreview : MonoBehaviour
{
    [Header("Pictograms")]
    public GameObject rielPictograms;
    public Transform startPosition;
    public GameObject rielPictogramsLeft;
    public Transform startPositionLeft;

    [Header("Device")]
    public Image imageDevice;
    public Image imageDeviceStatus;

    [Header("Recording Feedback")]
    public GameObject animationFeedbackRecorded;
    public TextMeshProUGUI textFeedbackRecordedLabel;
    public Image imageLabelRecordedBackground;
    public GameObject imageRecording;
}
