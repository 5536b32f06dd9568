/*
 * Manages the gold move knobs on one track. AddKnob spawns a knob under the track, positions and
 * initialises it, and records it in knobs, which the remove methods and GetGoldMoves then read.
 */
using System.Collections.Generic;
using UnityEngine;

public class SliderMultiKnob : MonoBehaviour
{
    public RectTransform track;
    public GameObject knobPrefab;

    public List<SliderKnobGoldMove> knobs = new List<SliderKnobGoldMove>();

    public SliderKnobGoldMove AddKnob(float value, float pitch, string type)
    {
        GameObject newKnob = Instantiate(knobPrefab, track);

        SliderKnobGoldMove knob = newKnob.GetComponent<SliderKnobGoldMove>();

        knob.Init(track);
        // Value is a 0–1 fraction, so 0.5 on a 300-wide track places the knob at x 150.
        newKnob.GetComponent<RectTransform>().anchoredPosition = new Vector2(value * track.rect.width, 0);
        knob.SetValue(value);
        knob.SetPitch(pitch);
        knob.SetType(type);

        knobs.Add(knob);

        return knob;
    }

    public void RemoveKnob(SliderKnobGoldMove knob)
    {
        knobs.Remove(knob);
        Destroy(knob.gameObject);
    }

    public void RemoveAllKnobs()
    {
        // Destroy does not change the list, so the loop can run to the end before Clear empties
        // it.
        foreach (SliderKnobGoldMove knob in knobs)
        {
            Destroy(knob.gameObject);
        }
        knobs.Clear();
    }

    public List<GoldMoveKnob> GetGoldMoves()
    {
        List<GoldMoveKnob> goldMoveKnobs = new List<GoldMoveKnob>();

        foreach (SliderKnobGoldMove knob in knobs)
        {
            goldMoveKnobs.Add(knob.goldMoveKnob);
        }

        return goldMoveKnobs;
    }
}
