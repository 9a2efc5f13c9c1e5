// The start: plays the Unity engine's part for the game scripts, and no more. It registers the "setup" and
// "game" scenes, builds the game scene and its prefabs in code with blank art, loads both, then runs the typed
// commands of standard input, one a line, and prints a text view of the game after each.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityRockStudio;

/// <summary>
/// BuildGame fills these fields as it builds the game scene, and View and the idle checks read them
/// back.
/// </summary>
public static class Programa
{
    public static Game game;
    public static Jugador jugador;
    static Image poemPanel;
    static Text poemText;
    static GameObject grilla;
    /// <summary>
    /// Whether the G key is held down now. Each "grid" command flips it and holds or releases the
    /// key to match, so the key stays down between commands.
    /// </summary>
    static bool teclaG;

    public static void Main(string[] args)
    {
        // An optional first argument replaces the save folder; without one the default
        // persistentDataPath is kept.
        Start(args.Length > 0 ? args[0] : null);
        Console.WriteLine(View());
        string linea;
        // The loop ends at the end of input or when a command returns false. The view is printed
        // once more after that last command.
        while ((linea = Console.ReadLine()) != null)
        {
            bool sigue = Command(linea);
            Console.WriteLine(View());
            if (!sigue) break;
        }
    }

    // Loads "setup", then "game", and runs frames until the world is generated. Tests may hand their own packs.
    public static void Start(string carpetaGuardado = null, Packs packs = null)
    {
        if (carpetaGuardado != null) Application.persistentDataPath = carpetaGuardado;
        // The setup scene only creates the Setup object, which loads packs and save state. The
        // game scene is built in full by BuildGame.
        Engine.Register("setup", () => new GameObject("Setup").AddComponent<Setup>());
        Engine.Register("game", BuildGame);
        SceneManager.LoadScene("setup");
        Engine.Frame();
        // This has to come after the setup frame, because Setup.Awake assigns Setup.packs from the
        // packs resource and would overwrite packs given earlier.
        if (packs != null) Setup.packs = packs;
        SceneManager.LoadScene("game");
        Idle();
    }

    // Runs one command until the game is idle again; false when the program ends.
    public static bool Command(string linea)
    {
        // Empty entries are dropped, so "wait   5" gives ["wait", "5"]. A blank line gives no
        // words, FirstOrDefault yields null, and nothing happens.
        string[] p = linea.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (p.FirstOrDefault())
        {
            case "up": Move(0, 1); break;
            case "down": Move(0, -1); break;
            case "left": Move(-1, 0); break;
            case "right": Move(1, 0); break;
            case "undo": Press("Undo"); break;
            case "reset": Press("Reset"); break;
            case "think": Press("ChangeMode"); break;
            case "map": Press("Map"); break;
            case "grid":
                // The assignment flips teclaG and passes its new value, pressing G on one "grid"
                // and releasing it on the next.
                Input.Hold(KeyCode.G, teclaG = !teclaG);
                Idle();
                break;
            case "menu":
                Press("MainMenu");
                // Gives the scene change up to ten frames. The program goes on only if the game
                // scene is still loaded after them.
                for (int i = 0; i < 10 && Engine.scene == "game"; i++) Engine.Frame();
                return Engine.scene == "game";
            case "quit":
                Engine.Quit();
                return false;
            case "wait":
                // Needs a whole number after "wait". A missing or non-numeric count throws.
                for (int i = 0; i < int.Parse(p[1]); i++) Engine.Frame();
                break;
            case null: break;
            default: Console.WriteLine("commands: up down left right undo reset think map grid menu quit wait N"); break;
        }
        return true;
    }

    /// <summary>
    /// Idle means the world is generated and the player is neither walking nor undoing. It also
    /// means no piece tween is running, no spark check is pending and no tween moves the player.
    /// </summary>
    static bool Quieto() => MazeGenerator.puedeMapear && !jugador.moving && !jugador.undoing && Pieza.piezasMoviendo == 0
        && Pieza.checkSteps == 0 && !DOTween.IsTweening(jugador.transform);

    static void Idle()
    {
        int n = 0;
        // At least one frame always runs. It stops once idle, once the scene leaves "game", or
        // after 1000 frames, since n reaches 999 on the last pass. With the frame below, that is
        // at most 1001 frames.
        do Engine.Frame(); while (Engine.scene == "game" && !Quieto() && ++n < 1000);
        Engine.Frame(); // the triggers of where the player came to rest
    }

    static void Press(string boton)
    {
        // One frame with the button down lets GetButtonDown see it once before it is released.
        Input.Hold(boton, true);
        Engine.Frame();
        Input.Hold(boton, false);
        Idle();
    }

    // Holds the axis until a move starts (in map mode, for ten frames of panning), then lets go.
    static void Move(float x, float z)
    {
        Input.SetAxis("Horizontal", x);
        Input.SetAxis("Vertical", z);
        // In map mode this runs ten frames of panning. Otherwise it runs frames only while the
        // game is still idle, so it stops on the first frame after a move starts, or gives up
        // after twelve if the move is blocked.
        for (int i = 0; i < 12 && (Game.gameMode == GameMode.map ? i < 10 : Quieto()); i++) Engine.Frame();
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        Idle();
    }

    // The cells around the player: @ player, O/o island visited or not, H hut, $ bonus, ~ water, a piece's type
    // letter (f fixed, i inert, s slider, r rotator, v snake head), upper case when electrified.
    public static string View()
    {
        // Outside the game scene only the scene name and the left motor's vibration are shown.
        if (Engine.scene != "game") return "scene: " + Engine.scene + ", pad vibration " + XInputDotNetPure.GamePad.leftMotor;
        StringBuilder s = new StringBuilder();
        Vector3 yo = Utils.Discreto(jugador.transform.position);
        yo.y = 0;
        // Rows go from z = 6 down to −6, so north is at the top: 13 rows of 15 cells, with a line
        // break after each row.
        for (int z = 6; z >= -6; z--, s.AppendLine())
            for (int x = -7; x <= 7; x++)
                s.Append(x == 0 && z == 0 ? '@' : Celda(yo + new Vector3(x, 0, z)));
        s.AppendLine("at " + yo + ", mode " + Game.gameMode + (game.lostMessage.gameObject.activeSelf ? ", LOST" : "") + (grilla.activeSelf ? ", grid shown" : ""));
        if (poemPanel.gameObject.activeSelf) s.AppendLine("poem: " + poemText.text.Replace("\n", " / "));
        if (game.solutionText.gameObject.activeSelf) s.AppendLine("solution: " + game.solutionText.text);
        // The nearest non-island piece named "1" stands for the puzzle at hand. Its piezas
        // dictionary lists that puzzle's pieces. A missing piece gives null, which skips the list.
        Pieza uno = UnityEngine.Object.FindObjectsOfType<Pieza>().Where(p => !p.final && p.name == "1").OrderBy(p => (p.transform.position - yo).sqrMagnitude).FirstOrDefault();
        if (uno) foreach (var p in uno.piezas)
        {
            // GetComponentsInChildren leaves out inactive objects by default, so only arrows being
            // shown are counted.
            int flechas = p.Value.GetComponentsInChildren<MeshRenderer>().Count(r => r.name == "hint");
            s.AppendLine("piece " + p.Key + " " + p.Value.tipo + (p.Value.electrificada ? " electrified" : "") + ": "
                + string.Join(" ", p.Value.transform.Cast<Transform>().Select(t => Utils.Discreto(t.position))) + (flechas > 0 ? ", hint arrows " + flechas : ""));
        }
        return s.ToString();
    }

    static char Celda(Vector3 c)
    {
        // The first probe, one unit above the cell, finds bonuses by tag and huts by layer. The
        // first matching collider decides.
        foreach (Collider k in Physics.OverlapSphere(c + Vector3.up, 0.1f))
            if (k.tag == "bonus") return '$';
            else if (k.gameObject.layer == LayerMask.NameToLayer("Chozas")) return 'H';
        foreach (Collider k in Physics.OverlapSphere(c, 0.1f, Jugador.maskUsada))
        {
            Pieza p = k.GetComponentInParent<Pieza>();
            if (p == null) continue;
            // Islands carry a final Pieza, so they show as O or o here, by whether they have been
            // visited.
            if (p.final) return p.GetComponent<Isla>().Visitada ? 'O' : 'o';
            // The letter comes from the TipoPieza order: Fija 0 gives f, Inane i, Slider s,
            // Rotator r, Vibora v.
            char letra = "fisrv"[(int)p.tipo];
            return p.electrificada ? char.ToUpper(letra) : letra;
        }
        // A cell with no piece or island is water.
        return '~';
    }

    /// <summary>
    /// Writes a field by name through reflection, private [SerializeField] fields included, and
    /// returns the object so calls can be nested. Only fields the object's runtime type itself
    /// declares are found; any other name makes GetField return null.
    /// </summary>
    static T Set<T>(T c, string campo, object valor)
    {
        c.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, valor);
        return c;
    }

    static GameObject Nuevo(string nombre, Transform padre = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = new GameObject(nombre);
        // With false the local values are kept, so x, y, z below are relative to padre, or to the
        // world when padre is null.
        g.transform.SetParent(padre, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    // blank art: an object with a renderer
    static GameObject Arte(string nombre, Transform padre = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = Nuevo(nombre, padre, x, y, z);
        g.AddComponent<MeshRenderer>();
        return g;
    }

    static GameObject Caja(GameObject g, string capa, Vector3 tam, bool trigger = false, string tag = "Untagged")
    {
        // The layer is looked up by name, so capa must be a layer the engine knows.
        g.layer = LayerMask.NameToLayer(capa);
        g.tag = tag;
        BoxCollider c = g.AddComponent<BoxCollider>();
        c.size = tam;
        c.isTrigger = trigger;
        return g;
    }

    static GameObject Prefab(GameObject g)
    {
        Engine.Prefab(g);
        return g;
    }

    /// <summary>
    /// Half a second of mono audio: 22050 samples at 44100 Hz.
    /// </summary>
    static AudioClip Clip(string nombre) => AudioClip.Create(nombre, 22050, 1, 44100, false);

    static void BuildGame()
    {
        // a new play starts with the scripts' statics fresh
        MazeGenerator.puedeMapear = false;
        Pieza.piezasMoviendo = Pieza.checkSteps = 0;

        GameObject tile = Caja(Prefab(Arte("tile")), "Tiles", Vector3.one);
        // Four hint arrows, one unit north, east, south and west of the tile, are what View counts
        // as hint arrows.
        Set(tile.AddComponent<Hints>(), "hints", new[] { Arte("hint", tile.transform, 0, 0, 1), Arte("hint", tile.transform, 1, 0, 0),
            Arte("hint", tile.transform, 0, 0, -1), Arte("hint", tile.transform, -1, 0, 0) });
        GameObject pilar = Caja(Prefab(Arte("pilar")), "Tiles", Vector3.one);
        // The label sits on a canvas one unit above the pillar.
        pilar.AddComponent<Pilar>().info = Nuevo("label", Nuevo("canvas", pilar.transform, 0, 1, 0).transform).AddComponent<Text>();
        Pieza pieza = Prefab(Nuevo("pieza")).AddComponent<Pieza>();
        pieza.borde = Prefab(Arte("borde"));

        GameObject pasto = Prefab(Nuevo("pasto"));
        Pasto hojas = Set(pasto.AddComponent<Pasto>(), "hojas", new[] { Nuevo("hoja", pasto.transform).AddComponent<SpriteRenderer>(), Nuevo("hoja", pasto.transform).AddComponent<SpriteRenderer>() });
        Set(Set(hojas, "minColor", new Color(0.3f, 0.6f, 0.2f)), "maxColor", new Color(0.5f, 0.8f, 0.3f));
        Isla isla = Prefab(Nuevo("isla")).AddComponent<Isla>();
        // The island's own Pieza, marked final, makes islands block pieces and lets Celda show
        // them.
        isla.gameObject.AddComponent<Pieza>().final = true;
        Set(Set(Set(isla, "colorFacil", new Color(0.6f, 0.9f, 0.6f)), "colorDificil", new Color(0.9f, 0.4f, 0.3f)), "pastoPrefab", hojas);
        Set(Set(Set(isla, "discoveredSound", Clip("discovered")), "minScaleRocks", Vector3.one * 0.2f), "maxScaleRocks", Vector3.one * 0.6f);
        // The 9×9 island box matches maze.baseLado and the grid's ladoCollider, both 9.
        GameObject visual = Caja(Prefab(Arte("islaVisual")), "Islas", new Vector3(9, 1, 9), false, "isla");
        visual.AddComponent<MeshFilter>();
        visual.AddComponent<Grilla>().ladoCollider = 9;
        visual.AddComponent<RuntimeGenerator>();

        GameObject choza = Prefab(Nuevo("choza"));
        Caja(Arte("casa", choza.transform, 0, 0.5f, 0), "Chozas", Vector3.one);
        // A 3×2×3 trigger around the hut, tagged Sabio.
        Caja(Nuevo("alrededor", choza.transform), "Default", new Vector3(3, 2, 3), true, "Sabio");
        GameObject islenio = Arte("islenio", choza.transform, 0, 1.5f, 0);
        Islenio bamboleo = islenio.AddComponent<Islenio>();
        bamboleo.minAltura = 0.1f;
        bamboleo.maxAltura = 0.3f;
        bamboleo.minPer = 1;
        bamboleo.maxPer = 2;
        Ojea ojea = Set(islenio.AddComponent<Ojea>(), "ojos", new[] { Arte("ojo", islenio.transform, -0.2f, 0.2f, 0.4f).transform, Arte("ojo", islenio.transform, 0.2f, 0.2f, 0.4f).transform });
        Set(Set(ojea, "amplitud", 20f), "tiempo", 1f);

        GameObject bonus = Caja(Prefab(Arte("bonus")), "Default", Vector3.one * 0.5f, true, "bonus");
        Set(bonus.AddComponent<Bonus>(), "sonido", Clip("bonus"));

        GameObject gameGO = Nuevo("Game");
        gameGO.AddComponent<AudioSource>();
        game = gameGO.AddComponent<Game>();
        // All four tile kinds share one tile prefab.
        game.tilePrefab = game.tileRotaPrefab = game.tileInanePrefab = game.tileViboraPrefab = tile;
        game.tileCabezaViboraPrefab = Prefab(Arte("cabeza"));
        game.tileCuerpoViboraPrefab = Prefab(Arte("cuerpo"));
        game.RefeMapPrefab = Prefab(Arte("ref"));
        game.electricidadPrefab = Prefab(Arte("electricidad"));
        game.ejePrefab = Prefab(Arte("eje"));
        game.pilarPrefab = pilar;
        game.islaPrefab = isla.gameObject;
        game.bonusPrefab = bonus;
        game.piezaPrefab = game.inicioPrefab = pieza;
        game.lostMessage = Nuevo("lostMessage", gameGO.transform).AddComponent<Image>();
        game.solutionText = Nuevo("solutionText", gameGO.transform).AddComponent<Text>();
        Set(game, "hintPanel", Nuevo("HintPanel", gameGO.transform).AddComponent<HintPanel>());
        foreach (string p in new[] { "chispas1", "chispas2", "electrocucion", "splash" })
            Set(game, p, Nuevo(p, gameGO.transform).AddComponent<ParticleSystem>());
        Set(Set(game, "sonidoChispas", Clip("chispas")), "sonidoElectrocucion", Clip("electrocucion"));
        // Set hands back game, so GetComponent finds the Mapper just added to the same object.
        Mapper mapper = Set(game, "mapper", gameGO.AddComponent<Mapper>()).GetComponent<Mapper>();

        Nuevo("rockgenerator").AddComponent<RuntimeGenerator>();
        // A 1000×10×1000 box on the EspacioValido layer.
        Caja(Nuevo("espacio"), "EspacioValido", new Vector3(1000, 10, 1000));
        MazeGenerator maze = Nuevo("MazeGenerator").AddComponent<MazeGenerator>();
        maze.game = game;
        maze.baseLado = 9;
        maze.IslaPrefab = isla;
        maze.IslaVisualPrefab = new[] { visual };
        maze.PuentePrefab = Prefab(Arte("puente"));
        maze.ChozaPrefab = choza;
        // Right and forward get weight 3 and left and back weight 1, by index i < 2.
        maze.dirs = new[] { Vector3.right, Vector3.forward, Vector3.left, Vector3.back }.Select((d, i) => new dirPeso { dir = d, peso = i < 2 ? 3 : 1 }).ToArray();
        Set(Set(maze, "mapBackground", new Color(0.2f, 0.3f, 0.5f)), "mapper", mapper);

        GameObject camara = Nuevo("Main Camera");
        camara.AddComponent<Camera>().backgroundColor = Color.white;
        GameObject jug = Caja(Nuevo("Jugador"), "Default", Vector3.one * 0.5f);
        jugador = jug.AddComponent<Jugador>();
        jugador.follower = camara.AddComponent<FollowPlayer>();
        jugador.cuerpo = Arte("cuerpo", jug.transform).transform;
        jugador.indicator = Arte("indicator", jug.transform, 0, 2, 0);
        jugador.indicator.SetActive(false);
        jugador.anima = jug.AddComponent<Animator>();
        jugador.pasos = new[] { Clip("paso1"), Clip("paso2") };
        jugador.undoSound = Clip("undo");
        // The grid sits 0.45 below the player and stays hidden until the G key shows it.
        grilla = Arte("grilla", jug.transform, 0, -0.45f, 0);
        grilla.SetActive(false);
        poemPanel = Nuevo("poemPanel", jug.transform).AddComponent<Image>();
        poemPanel.gameObject.SetActive(false);
        poemText = Nuevo("poemText", poemPanel.transform).AddComponent<Text>();
        Set(Set(Set(Set(jugador, "sabio", jug.AddComponent<Sabio>()), "poemPanel", poemPanel), "poemText", poemText), "grilla", grilla);
        Nuevo("sol").AddComponent<MovingSun>();
    }
}
