/*
 * Builds the world when the scene starts: a coroutine grows a tree of islands outward from this
 * object, and each new island gets a bridge from its parent that carries a puzzle from Game.
 * Parents are drawn from the madres list, which is kept no longer than branchingFactor; a parent's
 * depth sets the search direction and the difficulty asked of SelectProblem. Each round tries up
 * to 50 placements, and generation ends when enough islands exist, the list empties, or too many
 * rounds fail in a row. ChangeMode switches playability and the background colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MazeGenerator : MonoBehaviour{

    /// <summary>
    /// cuantas is the target number of islands; maxFallos is the number of consecutive failed
    /// rounds tolerated.
    /// </summary>
    public int cuantas = 10;
    public int maxFallos = 30;
    public Game game;
    public float baseLado = 9.5f;

    public Isla IslaPrefab;
    public GameObject[] IslaVisualPrefab;
    public GameObject PuentePrefab;
    public GameObject ChozaPrefab;
    public GameObject RuinaPrefab;
    public bool UsaEspacioValido = true;

    /// <summary>
    /// Read from the saved "variety" value; it caps how many islands can still be parents.
    /// </summary>
    int branchingFactor;
    public int variability = 5;

    public dirPeso[] dirs;
    int totalPesos = 0;

    /// <summary>
    /// Becomes true only after generation finishes.
    /// </summary>
    public static bool puedeMapear = false;
    public static bool jugable = true;

    Jugador jugador;

    int islasCreadas = 0;

    int maskEspacioValido;
    int maskIslas;

    [SerializeField] Color mapBackground;

    [SerializeField] Mapper mapper;


    private void Awake(){
        // The sum of direction weights is computed in Awake, before ChooseDir draws from it.
        totalPesos=0;
        foreach (dirPeso w in dirs) totalPesos += w.peso;
    }

    // Use this for initialization
    void Start () {
        branchingFactor=(int)Setup.saveState["variety"].f;
        maskEspacioValido = LayerMask.GetMask("EspacioValido");
        maskIslas = LayerMask.GetMask("Islas");

        Generar(cuantas);
		jugador = FindObjectOfType<Jugador>();
        jugador.transform.position = transform.position + Vector3.up;
        jugador.transform.localRotation = Quaternion.identity;
    }

    public void ChangeMode () {
        if (Game.gameMode == GameMode.play) {
            jugable = true;
            Camera.main.backgroundColor = Color.white;
            Game.jugador.UpdatePuzzleInfo();
        } else {
            jugable = false;

            Camera.main.backgroundColor = mapBackground;
        }
    }

    Isla NuevaIsla (Vector3 pos, float lado) {
        Isla isla = Instantiate(IslaPrefab, Vector3.zero, Quaternion.identity);
        GameObject visualIsla = Instantiate(IslaVisualPrefab[Random.Range(0, IslaVisualPrefab.Length)]);
        visualIsla.transform.SetParent(isla.transform);
        visualIsla.transform.localPosition = Vector3.zero;
        visualIsla.transform.localRotation = Quaternion.Euler(Vector3.up * 90 * Random.Range(0,4));
        isla.MakeMaterials();
        isla.transform.localRotation = Quaternion.Euler(0, Game.randomSource.Next(0, 4) * 90, 0);
        isla.transform.position = pos;
        islasCreadas++;
        // Saved visits and poems are keyed by the position string, so they depend on the snapped
        // position.
        if (Setup.saveState["visited"].GetField(pos.ToString()))
            isla.Visitada=true;
        JSONObject poem = Setup.saveState["poems"].GetField(pos.ToString());
        if (poem)
            isla.poem=poem.str;
        else 
            isla.poem="-";
        isla.lado=lado;
        return isla;
    }

    bool Choca(Vector3 pos, float lado){
        // The half extent (lado+2)/2 is 5.75 for side 9.5, so islands need one unit of spare space
        // on each side.
        return Physics.CheckBox(pos, Vector3.one * (lado+2)/2, Quaternion.identity, maskIslas);
    }

    bool EnEspacioValido(Vector3 pos){
        return Physics.CheckSphere(pos, 0.1f, maskEspacioValido);
    }

    public void Generar (int cuantas) {
        StartCoroutine(GenerarCo(cuantas));
    }

    public IEnumerator GenerarCo (int cuantas) {
        List<Isla> madres = new List<Isla>();
        madres.Add(NuevaIsla(transform.position, baseLado));
        madres[0].Dificultad = 0;
        madres[0].difIndex = 0;
        madres[0].Visitada = true;
        yield return null;
        int generadas = 1;
        int fallos = 0;

        while (madres.Count > 0 && generadas < cuantas && fallos <= maxFallos) {
            bool puedoCrear = false;
            Vector3 pos = Vector3.zero;
            Isla padre = null;
            int rio = -1;
            int cual=-1;
            int choice = 0;
            int difIndex = -1;
            Vector3 dir = Vector3.zero;

            float lado = baseLado;
            Vector3 pPos = Vector3.zero;

            bool noHayPrim = false;
            int intentos=0;
            while (true){
                if (++intentos>50)
                break;
                choice=Game.randomSource.Next(0,madres.Count);
                padre = madres[choice];
                difIndex = padre.difIndex;

                // The first three depths use fixed directions (right, forward, right); depths 3
                // and 4 pick uniformly from dirs; deeper ones use the weighted ChooseDir.
                if (difIndex < 1)
                    dir = Vector3.right;
                else if (difIndex < 2)
                    dir = Vector3.forward;
                else if (difIndex < 3)
                    dir = Vector3.right;
                else if (difIndex < 5)
                    dir = dirs[Game.randomSource.Next(0, dirs.Length)].dir;
                else
                    dir = ChooseDir();

                lado = baseLado;
                // The bridge sits half a unit beyond the parent's edge.
                pPos = padre.transform.position + (dir * (padre.lado/2+0.5f));
                resultSelect resSel;
                noHayPrim = false;

                while (true) {
                    // If the difficulty cannot be served, it is raised and the call retried;
                    // malRango gives up this attempt.
                    resSel = game.SelectProblem(difIndex, out cual, out rio);
                    if (resSel == resultSelect.pudo)
                        break;

                    if (resSel == resultSelect.malRango) {
                        noHayPrim = true;
                        break;
                    }
                    difIndex++;

                }
                if (noHayPrim)
                    continue;
                // The gap between island edges equals rio, e.g. two sides of 9.5 with
                // rio 3 give centres 12.5 apart before snapping.
                pos = padre.transform.position + (dir * ((padre.lado + lado)/2 + rio));
                pos = Utils.Discreto(pos);
                // A spot is accepted when it overlaps no island and, if required, lies inside the
                // valid space.
                if (!Choca(pos, lado) && (!UsaEspacioValido || EnEspacioValido(pos))) {
                    puedoCrear = true;
                    break;
                }
            }
            if (puedoCrear) {
                padre.DeleteChoza();

                GameObject puente = Instantiate(PuentePrefab);
                puente.transform.position = pPos;
                // The bridge is aimed at the parent, then turned 90 degrees.
                puente.transform.LookAt(padre.transform.position, Vector3.up);
                puente.transform.Rotate(0, 90, 0);
                puente.transform.SetParent(padre.transform);
                int dificultadReal;
                Pieza prim = game.MakeProblem(puente.transform, difIndex, cual, out dificultadReal);
                Isla nueva = NuevaIsla(pos,lado);
                // Dificultad keeps the possibly raised difficulty, while difIndex is the depth,
                // one below the parent.
                nueva.Dificultad = difIndex;
                nueva.Vecinas = 1;
                nueva.difIndex = padre.difIndex + 1;
                nueva.name = "isla " + islasCreadas + " dif " + dificultadReal;
                padre.Vecinas++;

                // Parents shallower than 3 give one child; others keep giving until they have 4
                // neighbours.
                if (padre.difIndex < 3 || padre.Vecinas >= 4)
                    madres.RemoveAt(choice);
                madres.Add(nueva);
                // Beyond branchingFactor the oldest parent is dropped.
                if (madres.Count > branchingFactor){
                    madres.RemoveAt(0);
                }
                GameObject choza = Instantiate(ChozaPrefab);
                choza.transform.position = nueva.transform.position + Vector3.up * 0.5f;
                choza.transform.rotation = Quaternion.identity;
                choza.GetComponentInChildren<Renderer>().material.color = Color.HSVToRGB((float)Game.randomSource.NextDouble(), 0.25f, 0.75f);
                nueva.choza = choza;
                choza.transform.SetParent(nueva.transform);
                nueva.puzzle = prim;
                generadas++;
                // Resetting on success makes maxFallos count only consecutive failures.
                fallos = 0;
            } else
                fallos++;
            yield return new WaitForEndOfFrame();
        }

        Setup.saveState.SetField("totalIslands", islasCreadas);
        Setup.Save();
        puedeMapear = true;
    }

    /// <summary>
    /// Weighted pick: with weights 3 and 1 (total 4), draws 0 to 2 give the first direction and 3
    /// gives the second.
    /// </summary>
    Vector3 ChooseDir () {
        int peso = Game.randomSource.Next(0, totalPesos);
        int rem = peso;
        foreach (dirPeso w in dirs) {
            rem -= w.peso;
            if (rem < 0)
                return w.dir;
        }
        throw new UnityException("bad direction: " + peso);
    }
}
