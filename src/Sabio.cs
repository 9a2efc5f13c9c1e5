/*
 * Draws three different non-blank lines at random from the sabiduria text resource and joins them,
 * trimmed, into a poem. Each line ends with a newline.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sabio : MonoBehaviour
{
    // tres líneas distintas, al azar, de Resources/sabiduria.txt
    public string Sabiduria()
    {
        List<string> lineas = new List<string>(Resources.Load<TextAsset>("sabiduria").text.Split('\n'));
        lineas.RemoveAll(l => l.Trim().Length == 0);
        string poema = "";
        for (int i = 0; i < 3; i++)
        {
            int cual = Random.Range(0, lineas.Count);
            poema += lineas[cual].Trim() + "\n";
            lineas.RemoveAt(cual);
        }
        return poema;
    }
}
