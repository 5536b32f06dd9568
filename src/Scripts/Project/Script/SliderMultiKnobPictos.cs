/*
 * Counterpart of SliderMultiKnob for pictogram knobs: it spawns, positions and names knobs on the
 * track, keeps them in knobs, and removes them one at a time or all at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class SliderMultiKnobPictos : MonoBehaviour
{
    public RectTransform track;
    public GameObject knobPrefab;

    public List<SliderKnobPicto> knobs = new List<SliderKnobPicto>();

    public SliderKnobPicto AddKnob(float value, string name)
    {
        GameObject newKnob = Instantiate(knobPrefab, track);

        SliderKnobPicto knob = newKnob.GetComponent<SliderKnobPicto>();

        knob.Init(track);
        newKnob.GetComponent<RectTransform>().anchoredPosition = new Vector2(value * track.rect.width, 0);
        knob.SetValue(value);
        // SetName starts the image load asynchronously, so the returned knob may still show its
        // prefab image.
        knob.SetName(name);

        knobs.Add(knob);

        return knob;
    }

    public void RemoveKnob(SliderKnobPicto knob)
    {
        knobs.Remove(knob);
        Destroy(knob.gameObject);
    }

    public void RemoveAllKnobs()
    {
        foreach (SliderKnobPicto knob in knobs)
        {
            Destroy(knob.gameObject);
        }
        knobs.Clear();
    }

    public List<PictoKnob> GetPictos()
    {
        List<PictoKnob> pictoKnobs = new List<PictoKnob>();

        foreach (SliderKnobPicto knob in knobs)
        {
            // PictoKnob is a class, so the list holds the knobs' own data objects; changing an
            // entry changes that knob's data.
            pictoKnobs.Add(knob.pictoKnob);
        }

        return pictoKnobs;
    }
}
