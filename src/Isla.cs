/*
 * Handles one island's look and save data. Setting Dificultad tints an unvisited island with one
 * of a shared set of shades running from easy to hard, and scatters grass and rocks whose number
 * grows with difficulty. Marking the island visited turns it white, records it and saves its
 * puzzle state, while SavePoem stores a poem once. MakeMaterials must run before Dificultad is set
 * on an unvisited island.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityRockStudio;

public class Isla : MonoBehaviour
{
    [SerializeField] Color colorFacil;
    [SerializeField] Color colorDificil;
    [SerializeField] int numTonos = 5;
    [SerializeField] Pasto pastoPrefab;
    static RuntimeGenerator rockGenerator;
    private bool visitada;
    [SerializeField] AudioClip discoveredSound;

    public float lado;
    public GameObject choza;
    [HideInInspector]
    public string poem;
    public Pieza puzzle;

    public int difIndex;
    private int dificultad;
    private static List<Material> materiales;
    [SerializeField] Vector3 minScaleRocks = Vector3.one;
    [SerializeField] Vector3 maxScaleRocks = Vector3.one;

    private int vecinas;


    private void Awake()
    {
        // All islands share one rock generator, found by object name.
        if (rockGenerator == null)
            rockGenerator = GameObject.Find("rockgenerator").GetComponent<RuntimeGenerator>();
    }


    public void MakeMaterials()
    {
        // The shade list is static and built once from the first caller's material; with numTonos
        // 5, t runs 0, 0.25, 0.5, 0.75 and 1.
        if (materiales == null)
        {
            Material baseMat = GetComponentInChildren<Renderer>().material;
            materiales = new List<Material>();
            for (int i = 0; i < numTonos; i++)//genera los materiales de las islas no visitadas, del color fácil al difícil
            {
                materiales.Add(new Material(baseMat));
                float t = (float)i / (numTonos - 1);
                materiales[i].color = Color.Lerp(colorFacil, colorDificil, t);
            }
        }
    }

    public void HacePasto()
    {
        // The count is 1 plus a random integer below floor(ln(dificultad + 1)). Difficulty 20
        // gives ln 21 ≈ 3.04, so 1 to 3 tufts; difficulties up to 6 always give one.
        int log = Mathf.FloorToInt(Mathf.Log(dificultad + 1));
        int amount = Random.Range(0, log) + 1;
        for (int i = 0; i < amount; i++)
        {
            Pasto p = Instantiate(pastoPrefab);
            p.transform.SetParent(transform);
            // The height is overridden, so positions fall within a disc of radius 0.45 lado.
            Vector3 pos = Random.insideUnitSphere * (lado * 0.45f);
            pos.y = 0.4f;
            p.transform.localPosition = pos;
            p.Set();
        }
    }

    public void HaceRocas()
    {
        int log = Mathf.FloorToInt(Mathf.Log(dificultad + 1));
        // Uses the same count rule as grass. Each rock gets a random yaw and per-axis scale, a
        // low-saturation colour and no shadows.
        int amount = Random.Range(0, log) + 1;
        for (int i = 0; i < amount; i++)
        {
            Vector3 pos = Random.insideUnitSphere * (lado * 0.45f);
            Vector3 scale = new Vector3(Random.Range(minScaleRocks.x, maxScaleRocks.x),
                Random.Range(minScaleRocks.y, maxScaleRocks.y),
                Random.Range(minScaleRocks.z, maxScaleRocks.z));

            GameObject roca = rockGenerator.GenerateRock("rock", 20, Vector3.zero, Vector3.up * Random.value * 360, scale);
            roca.transform.SetParent(transform);
            pos.y = 0.5f;
            roca.transform.localPosition = pos;
            Renderer rend = roca.GetComponentInChildren<Renderer>();
            rend.material.color = Color.HSVToRGB(Random.value, 0.1f, 0.75f);
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            roca.layer = LayerMask.NameToLayer("Tiles");
        }
    }


    public int Dificultad
    {
        get { return dificultad; }
        set
        {
            dificultad = value;
            if (!Visitada)
            {
                // Maps difficulty to a shade index: with numTonos 5 and MaxDificultad 9,
                // difficulty 9 gives 45 / 10 = 4, the hardest shade.
                int mat = (numTonos) * dificultad / (Game.MaxDificultad() + 1);
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                    if(r.tag=="isla")
                        r.material = materiales[mat];
             
            }
            // Each assignment adds more grass and rocks on top of any already placed.
            HacePasto();
            HaceRocas();
        }
    }

    
    public int Vecinas
    {
        get { return vecinas; }
        set { vecinas = value; }
    }

    public void DeleteChoza()
    {
        if (choza != null)
        {
            Destroy(choza);
            choza = null;
        }
    }

    public void SavePoem(string s)
    {
        // Only an island whose poem is still "-" takes one, so a poem is recorded once, keyed by
        // world position.
        if (poem != "-") return;
        poem = s;
        Game.PlaySound(discoveredSound, 0.25f);
        Setup.saveState["poems"].SetField(transform.position.ToString(), poem);
        Setup.Save();
    }
    

    public bool Visitada
    {
        get { return visitada; }
        set
        {
            // Only the change from not visited to visited tints the island and saves.
            if (!visitada && value)
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                    if (r.tag == "isla")
                        r.material.color = Color.white;
                Setup.saveState["visited"].SetField(transform.position.ToString(), true);
                if (puzzle)
                    puzzle.SavePuzzleState();
                Setup.Save();
            }
            visitada = value;
        }
    }
}
