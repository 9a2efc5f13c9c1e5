using UnityEngine;

public class MovingSun : MonoBehaviour
{
    [SerializeField]
    private float speed = 1f;//speed in degree per sec
    private Vector3 angulo;//euler rotation
    void Start()
    {
        angulo = transform.rotation.eulerAngles;//initialize euler rotation
    }

    void Update()
    {
        angulo.y += speed * Time.deltaTime;//modify y rotation
        transform.rotation = Quaternion.Euler(angulo.x, angulo.y, angulo.z);//converts again to quaternion each frame
    }
}
