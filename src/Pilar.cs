using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pillar at the start of each puzzle; its label shows "difficulty:complexity".
/// </summary>
public class Pilar : MonoBehaviour
{
    public Text info;
}
