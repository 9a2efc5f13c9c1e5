/*
 * Loads the puzzle packs from the packs text resource into a static that the game scene reads. The
 * save state comes from save.json under persistentDataPath; if that file is missing, a new state
 * is built with size 100, seed "0", variety 3 and five empty object fields. Save writes the whole
 * state back, creating the folder first.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// The menu scene's script: loads the puzzle packs and the saved progress, and saves it.
/// </summary>
public class Setup : MonoBehaviour
{
    public static Packs packs;
    public static JSONObject saveState;

    static string SavePath { get { return Path.Combine(Application.persistentDataPath, "save.json"); } }

    void Awake()
    {
        packs = JsonUtility.FromJson<Packs>(Resources.Load<TextAsset>("packs").text);
        if (File.Exists(SavePath))
        {
            saveState = new JSONObject(File.ReadAllText(SavePath));
            return;
        }
        // un juego nuevo
        saveState = new JSONObject();
        saveState.SetField("size", 100);
        saveState.SetField("seed", "0");
        saveState.SetField("variety", 3);
        foreach (string campo in new[] { "visited", "poems", "puzzleUndos", "puzzleStates", "bonuses" })
            saveState.SetField(campo, new JSONObject("{}"));
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, saveState.ToString());
    }
}
