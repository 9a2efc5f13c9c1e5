/*
 * Shows arrows around a piece for the directions it can move. Each of the four world directions is
 * tested against the parent Pieza, and the hint object lying one unit that way is shown or hidden.
 */
using UnityEngine;

public class Hints : MonoBehaviour
{
    [SerializeField] GameObject[] hints;

    Pieza pieza;

    // Start is called before the first frame update
    void Start()
    {
        pieza = GetComponentInParent<Pieza>();
        HideHints();
    }

    public void HideHints()
    {
        // Hides the first four hints, so the array needs at least four entries.
        for (int i = 0; i < 4; i++)
            hints[i].SetActive(false);
    }


    public void ShowHints()
    {
        UpdateHint(Vector3.forward);
        UpdateHint(Vector3.right);
        UpdateHint(Vector3.back);
        UpdateHint(Vector3.left);
    }

    void UpdateHint(Vector3 dir)
    {
        // Pieces of other types are left unchanged. Rotator hints are scaled on x by minus the
        // rotation direction, which flips them.
        switch (pieza.tipo)
        {
            case TipoPieza.Slider:
            case TipoPieza.Vibora:
                ActivarDirAbs(dir, pieza.MovidaValida(dir));
                break;
            case TipoPieza.Rotator:
                if (pieza.MovidaValida(dir))
                {
                    int rot = pieza.DireccionRotacion(dir);
                    ActivarDirAbs(dir, true, -rot);
                }
                else
                    ActivarDirAbs(dir, false);
                break;
        }
    }

    public void ActivarDirAbs(Vector3 v, bool activo, float scale = 1f)
    {
        
        foreach (GameObject hint in hints)
        {
            // Matching uses world positions within about 0.32 units (squared distance 0.1), so v
            // is a world direction, not a local one.
            if ((transform.position + v - hint.transform.position).sqrMagnitude < 0.1f)
            {
                hint.SetActive(activo);
                hint.transform.localScale = new Vector3(scale, 1, 1);
            }
        }
    }
}
