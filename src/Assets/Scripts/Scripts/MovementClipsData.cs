/*
 * List of the clip data that the overlap checks scan.
 */
using UnityEngine;
using System.Collections.Generic; 

public class MovementClipsData : MonoBehaviour
{
    public List<ClipData> allClips = new List<ClipData>();
}
