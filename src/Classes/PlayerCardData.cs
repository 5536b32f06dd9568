/*
 * Stored per player id by CoachHover: the chosen coach id and controller type.
 */
using UnityEngine;
public class PlayerCardData
{
    public int coachId { get; set; }
    public string controllerType { get; set; }
}
