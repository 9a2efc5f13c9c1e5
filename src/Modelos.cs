/*
 * Serializable shapes for puzzle packs, each holding puzzles, and for the weighted direction
 * entries that MazeGenerator draws from.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
public class Puzzles {
    public puzzle[] puzzles;
}

[Serializable]
public class Packs {
    public Puzzles[] packs;
}

[Serializable]
public class puzzle {
    public string[] tab;
    public int dif, comp;
    public string sol, interno;
    public Vector3[] bon;
    public int rio;
}

[Serializable]
public class dirPeso {
    public Vector3 dir;
    public int peso;
}
