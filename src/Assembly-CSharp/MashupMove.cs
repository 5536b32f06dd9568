/*
 * An asset made in the editor describing one mashup move by code name, title, difficulty and
 * tempo.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MashupMove", menuName = "JDEXE/MashupMove")]
public class MashupMove : ScriptableObject
{
    public string codeName;
    public string title;

    public int difficulty;
    public int bpm;
}
