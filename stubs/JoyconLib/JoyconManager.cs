// Stand-in for JoyconLib's JoyconManager (Looking-Glass JoyconLib for Unity): the list of connected Joy-Cons.
// No HID devices are read here: Joy-Cons are absent until the host or a test calls Attach().
using System.Collections.Generic;
using UnityEngine;

public class JoyconManager : MonoBehaviour
{
    private static JoyconManager instance;

    public List<Joycon> j = new List<Joycon>();

    static JoyconManager()
    {
        EngineLoop.OnBeginFrame += () => { if (instance != null) foreach (var jc in instance.j) jc.BeginFrame(); };
        EngineLoop.OnEndFrame += () => { if (instance != null) foreach (var jc in instance.j) jc.EndFrame(); };
    }

    /// <summary>The scene's manager; without one in the scene a hidden, persistent one is made on first use.</summary>
    public static JoyconManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("JoyconManager") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                instance = go.AddComponent<JoyconManager>();
            }
            return instance;
        }
    }

    /// <summary>Connects a stand-in Joy-Con (right unless isLeft) and returns it.</summary>
    public static Joycon Attach(bool isLeft = false)
    {
        var jc = new Joycon(isLeft);
        Instance.j.Add(jc);
        return jc;
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
}
