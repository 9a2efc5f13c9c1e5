/*
 * Makes an object bob up and down forever between its start height and a random extra height, over
 * a random period. Each frame, the tween's speed is set by the distance to the player.
 */
using UnityEngine;
using DG.Tweening;

public class Islenio : MonoBehaviour
{
    public float minAltura;
    public float maxAltura;
    public float minPer;
    public float maxPer;

    Jugador jugador;
    Tween tween;

    void Start()
    {
        jugador = FindObjectOfType<Jugador>();
        float alt = Random.Range(minAltura, maxAltura);
        float per = Random.Range(minPer, maxPer);
        //declaramos la tween que creamos en el Start
        tween = transform.DOMoveY(
            transform.position.y + alt,
            per)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.OutQuad);
    }

    void Update()
    {
        // por si acaso desapareció
        if (jugador == null) return;

        float dist = 1 + Vector3.Distance(transform.position, jugador.transform.position);
        // The speed is 5 at distance 0 and 0.5 at distance 9, so nearby objects bob faster.
        tween.timeScale = 5 / dist;
    }
}
