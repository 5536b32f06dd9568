using UnityEngine;
using UnityEngine.UI;

public class MovementBeatHandler : MonoBehaviour
{
    [SerializeField] private Button buttonAdd;
    // Start is called before the first frame update
    void Start()
    {
        buttonAdd.onClick.AddListener(AddMovementClip);
    }

    private void AddMovementClip() {
        // This needs a BeatData component on the same GameObject.
        int beatId = GetComponent<BeatData>().beatId;
        CreationEvents.current.DoAddMovementClip(beatId);
    }
}
