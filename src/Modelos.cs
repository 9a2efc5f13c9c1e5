using System;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Serializable containers. A pack holds a list of puzzle sets.
/// </summary>
[Serializable]
public class Puzzles {
    public puzzle[] puzzles;
}

[Serializable]
public class Packs {
    public Puzzles[] packs;
}
