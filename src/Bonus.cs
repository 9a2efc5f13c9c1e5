using UnityEngine;

public class Bonus : MonoBehaviour
{
    [SerializeField] AudioClip sonido;

    // se toma una sola vez: queda guardado por su posición
    public void Toma()
    {
        Setup.saveState["bonuses"].SetField(transform.position.ToString(), true);
        Setup.Save();
        Game.PlaySound(sonido);
        Destroy(gameObject);
    }
}
