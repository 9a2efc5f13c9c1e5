/*
 * Rocks each eye forever: it starts amplitud degrees back on x, then tweens to amplitud forward
 * and back again with yoyo loops.
 */
using UnityEngine;
using DG.Tweening;

public class Ojea : MonoBehaviour {

    [SerializeField] Transform[] ojos;
    [SerializeField] float amplitud;
    [SerializeField] float tiempo;

    void Start () {

        foreach (Transform ojo in ojos) {
            Vector3 rot = ojo.localRotation.eulerAngles;
            rot.x -= amplitud;
            ojo.localRotation = Quaternion.Euler(rot);
            rot.x += 2 * amplitud;
            ojo.DOLocalRotate(rot, tiempo).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }
    }
}
