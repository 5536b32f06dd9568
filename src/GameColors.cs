/*
 * Copies the inspector-set menu colors into colorMap at Awake, keyed "menu-" plus the menu id. A
 * repeated id keeps its last color, and current points to the most recently awakened instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameColors : MonoBehaviour
{
    [System.Serializable]
    public class MenuColor
    {
        public string menuId;
        public Color color;
    }

    public static GameColors current;

    [SerializeField] private List<MenuColor> menuColors = new List<MenuColor>();

    public Dictionary<string, Color> colorMap = new Dictionary<string, Color>();

    private void Awake()
    {
        current = this;
        foreach (MenuColor menuColor in menuColors)
        {
            colorMap["menu-" + menuColor.menuId] = menuColor.color;
        }
    }
}
