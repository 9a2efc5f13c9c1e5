// Stand-in for UnityRockStudio's runtime rock generator asset: a rock is a simple box mesh of the given size and rotation.
using UnityEngine;

namespace UnityRockStudio
{
    public class RuntimeGenerator : MonoBehaviour
    {
        public GameObject GenerateRock(string name, int vertices, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            GameObject roca = new GameObject(name);
            Vector3[] esquinas = new Vector3[8];
            for (int i = 0; i < 8; i++)
                esquinas[i] = position + Quaternion.Euler(rotation) * Vector3.Scale(scale, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f));
            roca.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = esquinas };
            roca.AddComponent<MeshRenderer>();
            return roca;
        }
    }
}
