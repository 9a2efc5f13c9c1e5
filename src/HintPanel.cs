using UnityEngine;

/// <summary>
/// Think mode's panel: shows itself, the solution and every piece's hint arrows in think mode only.
/// </summary>
public class HintPanel : MonoBehaviour
{
    public void ChangeMode()
    {
        bool pensando = Game.gameMode == GameMode.think;
        gameObject.SetActive(pensando);
        FindObjectOfType<Game>().solutionText.gameObject.SetActive(pensando);
        foreach (Hints h in FindObjectsOfType<Hints>())
        {
            if (pensando) h.ShowHints();
            else h.HideHints();
        }
    }
}
