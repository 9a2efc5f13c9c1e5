/*
 * Holds the game's shared enums and the rounding that turns positions into whole-number grid
 * cells; Mathf.Round takes halves to even, so 2.5 gives 2.
 */
using UnityEngine;

public enum GameMode { play, think, map }
public enum resultSelect { pudo, agotados, malRango }
public enum TipoPieza { Fija, Inane, Slider, Rotator, Vibora }

public static class Utils
{
    // redondea cada coordenada a un número entero
    public static Vector3 Discreto(Vector3 v)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }
}
