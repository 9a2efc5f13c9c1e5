/*
 * Runs a puzzle scene. Awake seeds a shared random source from the saved seed and caches the
 * player and the audio source in static fields. Update then routes undo, reset, mode switching and
 * return-to-menu input. SelectProblem and MakeProblem must be called as a pair: the first picks an
 * unused puzzle from a difficulty pack, and the second, given that same index, builds its tiles
 * and pieces under a dock, links snake segments, places a bonus and restores progress from
 * Setup.saveState. Particle effects, sounds and the lost state are exposed for other components to
 * trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Seeded in each Awake from the saved seed, so the same seed and the same call sequence give
    /// the same puzzle picks.
    /// </summary>
    public static System.Random randomSource;

    public GameObject tilePrefab;
    public GameObject tileRotaPrefab;
    public GameObject tileInanePrefab;
    public GameObject tileViboraPrefab;
    public GameObject tileCabezaViboraPrefab;
    public GameObject tileCuerpoViboraPrefab;
    public GameObject RefeMapPrefab;
    public GameObject electricidadPrefab;
    public GameObject pilarPrefab;
    public GameObject islaPrefab;
    public GameObject ejePrefab;
    public GameObject bonusPrefab;
    public Pieza piezaPrefab;
    public Pieza inicioPrefab;

    [SerializeField] HintPanel hintPanel;

    [SerializeField] ParticleSystem chispas1;
    [SerializeField] ParticleSystem chispas2;
    [SerializeField] ParticleSystem electrocucion;
    [SerializeField] ParticleSystem splash;
    [SerializeField] AudioClip sonidoChispas;
    [SerializeField] AudioClip sonidoElectrocucion;
    float timeNextChispa;
    [SerializeField] Mapper mapper;

    public Image lostMessage;
    public Text solutionText;
    public bool lost;

    //para llamar el generador de laberintos mandando la dificultad máxima
    public static int MaxDificultad()
    {
        // The number of usable packs is the saved percentage of all packs, truncated: 20 packs
        // with a size of 50 gives 10, so valid pack indices run from 0 to 9.
        return (int)(Setup.packs.packs.Length * size / 100f);
    }

    //chispas para el sonido eléctrico
    public void AplicaChispas(Vector3 pos1, Vector3 pos2)
    {
        StartCoroutine(AplicaChispasR(pos1, pos2));
    }

    IEnumerator AplicaChispasR(Vector3 pos1, Vector3 pos2)
    {
        // Sparks are throttled to one burst per length of the spark sound; calls made during that
        // window do nothing.
        if (Time.time < timeNextChispa)
        {
            yield break;
        }
        timeNextChispa = Time.time + sonidoChispas.length;
        Game.PlaySound(sonidoChispas, 0.333f);
        // Both emitters are moved to the two points at a fixed height, and emission is deferred
        // two frames after the move.
        pos1.y = 0.55f;
        pos2.y = 0.55f;
        chispas1.transform.position = pos1;
        chispas2.transform.position = pos2;
        yield return null;
        yield return null;
        chispas1.Emit(40);
        chispas2.Emit(40);
    }

    //aplica la electrocución
    public void AplicaElectrocucion(Vector3 pos)
    {
        StartCoroutine(AplicaElectrocucionR(pos));
    }

    IEnumerator AplicaElectrocucionR(Vector3 pos)
    {
        // Unlike sparks, this effect is not throttled; it is placed below the surface at y -0.5
        // and emitted two frames later.
        Game.PlaySound(sonidoElectrocucion, 0.75f);
        pos.y = -0.5f;
        electrocucion.transform.position = pos;
        yield return null;
        yield return null;
        electrocucion.Emit(100);
    }

    // apagar la vibración del control del xbox al salir del juego
    void OnApplicationQuit()
    {
        XInputDotNetPure.GamePad.SetVibration(XInputDotNetPure.PlayerIndex.One, 0f, 0f);
    }

    // variables
    private static Dictionary<int, int> puzzlesUsed;
    /// <summary>
    /// Percentage read from the save in Awake, used by MaxDificultad.
    /// </summary>
    private static float size;
    /// <summary>
    /// Pieces of the puzzle most recently built by MakeProblem, keyed by id; this same dictionary
    /// is handed to every piece.
    /// </summary>
    private Dictionary<int, Pieza> piezas;

    public static Jugador jugador;
    private static AudioSource audioSource;
    public static GameMode gameMode;

    // cosas que acontecen antes del juego
    void Awake()
    {
        size = Setup.saveState["size"].f;
        int seed;
        // A missing or non-numeric seed falls back to 0.
        if (!int.TryParse(Setup.saveState["seed"].str, out seed))
            seed = 0;
        randomSource = new System.Random(seed);

        // These static references are reassigned on every scene load, and other classes reach the
        // player and the sound source through Game.
        jugador = FindObjectOfType<Jugador>();
        audioSource = GetComponent<AudioSource>();
        // Counts, per pack, the puzzles already built; SelectProblem reads it and MakeProblem
        // increments it.
        puzzlesUsed = new Dictionary<int, int>();
        gameMode = GameMode.play;
    }

    void Start()
    {
        Camera.main.GetComponent<FollowPlayer>().ChangeMode();
        hintPanel.ChangeMode();
        lostMessage.gameObject.SetActive(false);
        solutionText.gameObject.SetActive(false);
    }

    // cosas que acontecen de continuo
    void Update()
    {
        // importa que estén ordenados de este modo, que el undo controla todo
        if (Input.GetButtonUp("Undo"))
        {
            // Releasing Undo ends the undo. While Undo is held, Undo runs every frame and returns
            // early, so reset, mode change and menu input are all ignored during it.
            jugador.EndUndo();
            return;
        }
        if (Input.GetButton("Undo"))
        {
            jugador.Undo();
            return;
        }
        if (Input.GetButtonDown("Reset"))
        {
            jugador.Reset();
            return;
        }
        // Mode change and main menu are not exclusive and can both fire in the same frame.
        if (Input.GetButtonDown("ChangeMode")) ChangeMode();
        if (Input.GetButtonDown("MainMenu")) MainMenu();
    }

    // volver al menú
    void MainMenu()
    {
        // Ignored while the player is moving; otherwise the map is made first when MazeGenerator
        // allows it, and the setup scene loads three frame ends later.
        if (jugador.moving) return;
        if (MazeGenerator.puedeMapear) mapper.MakeMap();
        StartCoroutine(MainMenuRT());
    }
    IEnumerator MainMenuRT()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        SceneManager.LoadScene("setup");
    }


    // cambiar entre el modo de juego y el de pensar
    void ChangeMode()
    {
        // Switching is refused in play mode when the player cannot move or has lost, and in either
        // mode while the player is moving.
        if (gameMode == GameMode.play && !jugador.puedeMover)
            return;

        if (jugador.moving) return;
        if (gameMode == GameMode.play && lost)
            return;

        // Toggles between play and think modes. The particle effects below are enabled only in
        // play mode, and then the player, camera and hint panel are told to switch as well.
        gameMode = gameMode == GameMode.play ? GameMode.think : GameMode.play;

        // activar o desactivar las chispas
        chispas1.gameObject.SetActive(gameMode == GameMode.play);
        chispas2.gameObject.SetActive(gameMode == GameMode.play);
        electrocucion.gameObject.SetActive(gameMode == GameMode.play);

        jugador.ChangeMode();
        Camera.main.GetComponent<FollowPlayer>().ChangeMode();
        hintPanel.ChangeMode();

    }

    /// <summary>
    /// Picks the next puzzle of pack difIndex without repeats. cual is the count already built from
    /// that pack, and a random puzzle from the unused tail is swapped into slot cual; this is an
    /// in-place partial Fisher–Yates shuffle on the shared Setup.packs array. Example: 5 puzzles
    /// with 2 used draws r from 2 to 4 and swaps puzzles[2] with puzzles[r]. The count is not
    /// advanced here; MakeProblem must receive this cual.
    /// </summary>
    public resultSelect SelectProblem(int difIndex, out int cual, out int rio)
    {
        // si el pack está mal
        if (difIndex < 0 || difIndex >= MaxDificultad())
        {
            cual = -1;
            rio = -1;
            return resultSelect.malRango;
        }

        // A pack seen for the first time starts with zero used.
        if (!puzzlesUsed.ContainsKey(difIndex))
            puzzlesUsed[difIndex] = 0;

        //ya usaste todos los puzzles
        if (puzzlesUsed[difIndex] == Setup.packs.packs[difIndex].puzzles.Length)
        {
            cual = -1;
            rio = -1;
            return resultSelect.agotados;
        }

        // puzzlesUsed es la memoria de selectproblem
        cual = puzzlesUsed[difIndex];
        // When only the last puzzle remains, no swap is needed; the upper bound of Next is
        // exclusive.
        if (cual < Setup.packs.packs[difIndex].puzzles.Length - 1)
        {
            int r = randomSource.Next(cual, Setup.packs.packs[difIndex].puzzles.Length);
            puzzle temp = Setup.packs.packs[difIndex].puzzles[cual];
            Setup.packs.packs[difIndex].puzzles[cual] = Setup.packs.packs[difIndex].puzzles[r];
            Setup.packs.packs[difIndex].puzzles[r] = temp;
        }

        rio = Setup.packs.packs[difIndex].puzzles[cual].rio;

        return resultSelect.pudo;
    }

    //creación de puzzle
    public Pieza MakeProblem(Transform dock, int difIndex, int cual, out int dificultad)
    {
        // Builds puzzle cual of pack difIndex under dock and returns piece 1, the start piece.
        // cual must equal the pack's used count left by SelectProblem, and the count is then
        // incremented, so each selection can be built only once.
        dificultad = 0;
        if (difIndex >= MaxDificultad())
            throw new UnityException("mal difIndex: " + difIndex);

        if (cual != puzzlesUsed[difIndex])
            throw new UnityException("bad puzzle index: " + cual);
        puzzlesUsed[difIndex]++;

        //guarda dónde estaba el dock y lo pone en el origen para armar el puzzle
        Vector3 posDock = dock.position;
        Quaternion rotDock = dock.rotation;
        dock.position = Vector3.zero;
        dock.rotation = Quaternion.identity;

        puzzle actual = Setup.packs.packs[difIndex].puzzles[cual];

        string[] tab = actual.tab;
        piezas = new Dictionary<int, Pieza>();
        int width = 0;
        Pilar info = null;
        Vector3 posInfo = Vector3.zero;

        for (int fila = 0; fila < tab.Length; fila++)
        {
            string filaS = tab[fila];

            int columna = -1;
            // Each row is a list of two-character tokens separated by spaces, where "__" marks an
            // empty cell. The token's index in the row becomes x and the row number becomes -z.
            foreach (string st in filaS.Split(' '))
            {
                columna++;
                if (st == "__") continue;

                //se parsea: el primer caracter es el tipo y el segundo el número de pieza
                int idPieza = st[1] - '0';
                //miramiento del tipo de rotador
                bool rotadorCentral = st[0] == 'R';
                //miramiento del tipo de vibora
                bool cabezaVibora = st[0] == 'v';

                // posición de la pieza, no de la isla
                Vector3 posPieza = new Vector3(columna, 0f, -fila);

                //la pieza 1 fija marca el origen del puzzle
                if (idPieza == 1 && st[0] == 'f')
                    posInfo = posPieza;

                GameObject bloque;

                switch (st[0])
                {
                    case 'f'://fija con pilar
                        bloque = Instantiate(pilarPrefab);
                        break;
                    case 'g'://fija
                    case 'i'://inane
                        bloque = Instantiate(tileInanePrefab);
                        break;
                    case 's'://slider
                        bloque = Instantiate(tilePrefab);
                        break;
                    case 'R':
                    case 'r'://rotador
                        bloque = Instantiate(tileRotaPrefab);
                        break;
                    case 'v'://vibora
                    case 'w':
                    case 'x':
                    case 'y':
                    case 'z':
                        bloque = Instantiate(tileViboraPrefab);
                        // Snake tiles get a compound id of the digit times 1000 plus the letter's
                        // character code, so "v2" becomes 2118 and "w2" becomes 2119. Consecutive
                        // letters of one snake therefore get consecutive ids, which the chaining
                        // loop relies on.
                        idPieza = idPieza * 1000 + st[0];
                        break;
                    default:
                        throw new UnityException("tipo de pieza inválido: " + st[0]);
                }
                bloque.transform.SetParent(dock);
                bloque.transform.localPosition = posPieza;
                bloque.transform.localRotation = Quaternion.identity;

                // The fixed tile of piece 1 carries the pillar, whose label shows the puzzle's dif
                // and comp values.
                if (idPieza == 1 && st[0] == 'f')
                {
                    info = bloque.GetComponent<Pilar>();
                    info.info.text = actual.dif.ToString() + ":" + actual.comp.ToString();
                }
                if (columna > width)
                    width = columna;
                //crea la pieza
                if (!piezas.ContainsKey(idPieza))
                {
                    // A piece object is created at the position of its first tile; piece 1 uses
                    // the start prefab and all others use the generic one. Every tile is then
                    // parented to its piece.
                    piezas[idPieza] = Instantiate(idPieza == 1 ? inicioPrefab : piezaPrefab);
                    piezas[idPieza].name = idPieza.ToString();
                    piezas[idPieza].transform.SetParent(dock);
                    piezas[idPieza].transform.localPosition = posPieza;
                    piezas[idPieza].transform.localRotation = Quaternion.identity;
                }
                bloque.transform.SetParent(piezas[idPieza].transform);

                //asigna el tipo de pieza
                switch (st[0])
                {
                    case 'f':
                    case 'g':
                        piezas[idPieza].tipo = TipoPieza.Fija;
                        break;
                    case 'i':
                        piezas[idPieza].tipo = TipoPieza.Inane;
                        break;
                    case 's':
                        piezas[idPieza].tipo = TipoPieza.Slider;
                        break;
                    case 'R':
                    case 'r':
                        piezas[idPieza].tipo = TipoPieza.Rotator;
                        // Only an 'R' tile marks the rotation centre and receives the axle; plain
                        // 'r' tiles just belong to the rotator.
                        if (rotadorCentral)
                        {
                            piezas[idPieza].centroRotacion = bloque.transform;
                            GameObject eje = Instantiate(ejePrefab);
                            eje.transform.SetParent(bloque.transform);
                            eje.transform.localPosition = Vector3.zero;
                            eje.transform.localRotation = Quaternion.identity;
                        }
                        break;
                    case 'v':
                    case 'w':
                    case 'x':
                    case 'y':
                    case 'z':
                        // Only the 'v' tile heads a snake and makes its piece a Vibora; segments w
                        // to z become Inane pieces with body visuals.
                        if (cabezaVibora)
                        {
                            piezas[idPieza].tipo = TipoPieza.Vibora;
                            // le pegamos una bolita
                            GameObject cabeza = Instantiate(tileCabezaViboraPrefab);
                            cabeza.transform.SetParent(bloque.transform);
                            cabeza.transform.localPosition = Vector3.zero;
                            cabeza.transform.localRotation = Quaternion.identity;
                        }
                        else
                        {
                            piezas[idPieza].tipo = TipoPieza.Inane;
                            GameObject cuerpo = Instantiate(tileCuerpoViboraPrefab);
                            cuerpo.transform.SetParent(bloque.transform);
                            cuerpo.transform.localPosition = Vector3.zero;
                            cuerpo.transform.localRotation = Quaternion.identity;
                        }
                        break;
                    default:
                        throw new UnityException("tipo de pieza inválido: " + st[0]);
                }

            }
        }

        // Piece 1 holds the undo history and the solution for the whole puzzle.
        piezas[1].undoInfo = new JSONObject();
        piezas[1].solution = actual.sol;

        dificultad = actual.dif;
        JSONObject levelJSON;
        // An interno string of length 1 means there is no per-piece data, so no piece is
        // electrified.
        if (actual.interno.Length == 1) levelJSON = null;
        else levelJSON = new JSONObject(actual.interno);

        foreach (KeyValuePair<int, Pieza> p in piezas)
        {
            if (levelJSON != null)
            {
                int indice = p.Key;
                // Snake ids are reduced back to their digit, so 2118 reads entry 1 of the level
                // data; index 3 of each entry is the electrified flag.
                if (indice > 999)
                    indice /= 1000;
                p.Value.electrificada = levelJSON[indice - 1][3].b;
            }
            else p.Value.electrificada = false;
            p.Value.piezas = piezas;

            // Shifts every piece so that piece 1's fixed tile sits at the dock's origin.
            p.Value.transform.localPosition -= posInfo;

            // Borders are skipped for piece 1 and for Inane pieces.
            if (p.Key != 1 && p.Value.tipo != TipoPieza.Inane)
                p.Value.MakeBorders();

            //alinea los rotadores
            if (p.Value.tipo == TipoPieza.Rotator)
            {
                // The centre tile's offset is subtracted from every tile and added to the piece,
                // so the tiles stay where they are but the piece's pivot becomes the centre.
                // Example: a centre at local (2,0,0) moves to (0,0,0), and the piece shifts by
                // (2,0,0).
                Vector3 diffTransform = p.Value.centroRotacion.localPosition;
                foreach (Transform t in p.Value.transform)
                {
                    t.localPosition -= diffTransform;
                }
                p.Value.transform.localPosition += diffTransform;
            }

            if (p.Value.electrificada)
            {
                // Each tile of an electrified piece gets an electricity marker half a unit above
                // it.
                foreach (Transform t in p.Value.transform)
                {
                    GameObject flecha = Instantiate(electricidadPrefab);
                    flecha.transform.SetParent(t);
                    flecha.transform.localPosition = Vector3.up * 0.5f;
                    flecha.transform.localRotation = Quaternion.identity;
                }
            }
        }

        //se encadenan las piezas
        foreach (KeyValuePair<int, Pieza> p in piezas)
        {
            // For snake ids, madre is the id one lower and hija the id one higher when they exist.
            // A 'v' head links to 'w', 'w' links back to 'v', and so on; a gap in the letters ends
            // the chain.
            if (p.Key > 1000)
            {
                int clave = p.Key - 1;
                int hija = p.Key + 1;
                if (piezas.ContainsKey(clave))
                    p.Value.madre = piezas[clave];
                if (piezas.ContainsKey(hija))
                    p.Value.hija = piezas[hija];
            }
        }

        //los bonus...
        GameObject bonus = null;
        // Bonuses appear only from pack index 5 upward, and the bonus's y maps to -z in the same
        // way as tile rows.
        if (difIndex > 4)
        {
            Vector3? bon = eligeBonus(actual.bon, actual.rio);
            if (bon != null)
            {
                bonus = Instantiate(bonusPrefab);
                bonus.transform.SetParent(dock);
                bonus.transform.localPosition = new Vector3(bon.Value.x, 1f, -bon.Value.y);
            }
        }

        dock.position = posDock;
        dock.rotation = rotDock;

        foreach (KeyValuePair<int, Pieza> p in piezas)
        {
            //guarda dónde estaría la pieza al inicio del puzzle
            p.Value.posOrig = Utils.Discreto(p.Value.transform.position);
            p.Value.rotOrig = p.Value.transform.rotation;

        }

        // acomodar según jsons guardados
        string posPiezaMadre = piezas[1].transform.position.ToString();

        // The start piece's world position string is the key for this puzzle's saved undo history
        // and saved piece states.
        if (Setup.saveState["puzzleUndos"].HasField(posPiezaMadre))
            piezas[1].undoInfo = Setup.saveState["puzzleUndos"][posPiezaMadre].Copy();

        if (Setup.saveState["puzzleStates"].HasField(posPiezaMadre))
        {
            JSONObject state = Setup.saveState["puzzleStates"][posPiezaMadre];
            foreach (KeyValuePair<int, Pieza> p in piezas)
            {
                string indiceS = p.Key.ToString();
                // Each saved state holds a world position followed by Euler angles, six floats per
                // piece id.
                Vector3 pos = new Vector3(state[indiceS][0].f, state[indiceS][1].f, state[indiceS][2].f);
                Vector3 rot = new Vector3(state[indiceS][3].f, state[indiceS][4].f, state[indiceS][5].f);
                p.Value.transform.position = pos;
                p.Value.transform.rotation = Quaternion.Euler(rot);
            }
        }

        foreach (KeyValuePair<int, Pieza> p in piezas)
        {
            // Finds a snake head (no madre, but a hija) and walks its chain calling
            // AcomodaCuerposAux after the saved positions are applied; the loop stops after the
            // first head it finds.
            if (p.Value.madre == null && p.Value.hija != null)
            {
                for (Pieza pe = p.Value; pe != null; pe = pe.hija) pe.AcomodaCuerposAux();
                break;
            }
        }

        //se fija si bonus ya activó
        if (bonus)
        {
            // The bonus is detached so it stays in the world, then destroyed when the save holds a
            // true entry for its world position.
            bonus.transform.SetParent(null);
            if (Setup.saveState["bonuses"].GetField(bonus.transform.position.ToString()))
                Destroy(bonus);
        }

        foreach (KeyValuePair<int, Pieza> p in piezas)
        {
            foreach (Transform t in p.Value.transform)
            {
                // Every tile gets a child named "ref" at its centre.
                GameObject refe = Instantiate(RefeMapPrefab);
                refe.name = "ref";
                refe.transform.SetParent(t);
                refe.transform.localPosition = Vector3.zero;
            }
        }

        // Resets the label's parent rotation so the label is level whatever the dock's rotation.
        info.info.transform.parent.rotation = Quaternion.identity;

        return piezas[1];
    }


    /// <summary>
    /// Candidates with x below rio - 1 are valid. The highest z among them sets a threshold of 90%
    /// of that value, at least 1, and its y seeds centro. The result is the last valid candidate
    /// with z at or above the threshold and |y| at least |centro|. centro updates with each pick,
    /// so later picks need an equal or larger |y|. Example: a best z of 50 at y 3 gives a threshold
    /// of 45, and a later candidate with z 46 and y -4 wins. Returns null if none qualify.
    /// </summary>
    Vector3? eligeBonus(Vector3[] bonuses, int rio)
    {
        int maximo = 0;
        int centro = 0;
        Vector3? res = null;
        foreach (Vector3 v in bonuses)
        {
            if (v.x < rio - 1) //bonus válido siempre y cuando su index vaya ANTES de terminar el rio
            {
                if ((int)v.z > maximo)
                {
                    maximo = (int)v.z;
                    centro = (int)v.y;
                }
            }
        }
        maximo = maximo * 90 / 100;
        if (maximo == 0) maximo = 1;
        foreach (Vector3 v in bonuses)
        {
            if (v.x < rio - 1 && (int)v.z >= maximo && Mathf.Abs((int)v.y) >= Mathf.Abs(centro))
            {
                res = v;
                centro = (int)v.y;
            }
        }
        return res;
    }
    //esta función no se usa
    private int sortRandom(JSONObject x, JSONObject y)
    {
        if (randomSource.NextDouble() < 0.5)
            return -1;
        else
            return 1;
    }

    /// <summary>
    /// Plays through the single AudioSource cached in Awake, so it works only after a Game has
    /// awoken.
    /// </summary>
    public static void PlaySound(AudioClip clip, float volumen = 1f, bool loop = false)
    {
        audioSource.loop = loop;
        audioSource.PlayOneShot(clip, volumen);
    }

    /// <summary>
    /// While lost is set, the player cannot switch from play to think mode.
    /// </summary>
    public void Lost() { lost = true; lostMessage.gameObject.SetActive(true); }
    public void ResumeLost() { lost = false; lostMessage.gameObject.SetActive(false); }
}
