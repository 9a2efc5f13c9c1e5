/*
 * Builds an island floor from rocks. Construct lays out a square grid of generated rock meshes,
 * each tilted slightly at random and given a random quarter-turn yaw. It then sizes the box
 * collider to the full side length and merges every child into one mesh. Because of
 * ExecuteInEditMode, Start also rebuilds it in the editor.
 */
using UnityEngine;
using UnityRockStudio;

[ExecuteInEditMode]
public class Grilla : MonoBehaviour
{
    public float ladoCollider;
    public int radioCubos = 1;
    public int visualVertices = 100;
    public float offset = 0.1f;
    public float randOffset = 0.1f;
    public float randAngle = 5f;

    private void Start()
    {
        Construct();
    }

    public void Construct()
    {
        //el generador de rocas
        RuntimeGenerator gr = GetComponent<RuntimeGenerator>();
        // With radioCubos 1 the grid is 3 by 3, and a ladoCollider of 3 gives cubes of side 1.
        int gridSize = 2 * radioCubos + 1;
        float cubesize = ladoCollider / gridSize;
        Vector3 blockSize = new Vector3(cubesize, 1, cubesize);
        for (int i = -radioCubos; i <= radioCubos; i++)
        {
            for (int j = -radioCubos; j <= radioCubos; j++)
            {
                Vector3 rot = Random.onUnitSphere * randAngle;
                // Integer Random.Range excludes 4, so the yaw is 0, 90, 180 or 270 degrees.
                rot.y += Random.Range(0, 4) * 90;
                GameObject iso = gr.GenerateRock("isla", visualVertices, Vector3.zero, rot, blockSize);
                iso.transform.SetParent(this.transform);
                // Each rock is pulled toward the centre by offset so neighbours overlap; the centre
                // row and column stay put.
                iso.transform.localPosition = new Vector3(i * blockSize.x - System.Math.Sign(i) * offset, 0, j * blockSize.z - System.Math.Sign(j) * offset);
                iso.layer = LayerMask.NameToLayer("Islas");
            }
        }

        GetComponent<BoxCollider>().size = new Vector3(ladoCollider, 1, ladoCollider);

        UnificaMeshes();
    }

    private void UnificaMeshes()
    {
        CombineInstance[] combine = new CombineInstance[transform.childCount];

        // Runs backwards so that destroying child i leaves the lower indices, still to be read,
        // unchanged. Each matrix maps the child into this object's local space.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            combine[i].mesh = transform.GetChild(i).GetComponent<MeshFilter>().sharedMesh;
            combine[i].transform = transform.worldToLocalMatrix * transform.GetChild(i).localToWorldMatrix;
            DestroyImmediate(transform.GetChild(i).gameObject);
        }

        MeshFilter mf = GetComponent<MeshFilter>();

        mf.mesh = new Mesh();
        mf.mesh.CombineMeshes(combine);
    }

}
