/*
 * Plays the game as a player would, through Programa.Start and comma-separated Programa.Command
 * strings, then checks the scene objects and the save.json written to a temporary folder. Helpers
 * reduce world positions to "x,z" cell strings so each step can be checked against the puzzle
 * boards that the tests build. The game keeps its state in static members such as Programa, Setup
 * and Game.gameMode, so the tests share that state and parallel runs are turned off for the
 * assembly. Calling Empieza again inside a test reuses the same folder, and that second start is
 * how the tests check what gets saved.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the start, typing its commands as a player does.
public class JuegoTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder and never reads
    /// another test's save.
    /// </summary>
    readonly string carpeta = Directory.CreateTempSubdirectory("islas").FullName;
    /// <summary>
    /// Five steps right from the start cell 0,0 reach 5,0, the cell that reset returns the player
    /// to.
    /// </summary>
    const string AlPilar = "right,right,right,right,right";

    /// <summary>
    /// Builds a puzzle with no bonuses and the fixed solution text "cruza", which the think test
    /// looks for. In the tests' boards, row r sits at z = -r and column c at x = 5 + c, so "s2 s2"
    /// in the second row takes cells 5,-1 and 6,-1.
    /// </summary>
    static puzzle P(int rio, string interno, params string[] tab) =>
        new puzzle { tab = tab, rio = rio, interno = interno, sol = "cruza", bon = new Vector3[0] };
    /// <summary>
    /// The position of each array sets its pack index, which SelectProblem takes as its first
    /// argument.
    /// </summary>
    static Packs Packs(params puzzle[][] packs) => new Packs { packs = packs.Select(p => new Puzzles { puzzles = p }).ToArray() };
    static readonly Packs Deslizador = Packs(new[] { P(3, "-", "f1 __ __", "s2 s2 __") });

    /// <summary>
    /// A null packs argument is passed on as is; afterwards Setup.packs holds the packs in use.
    /// </summary>
    void Empieza(Packs packs = null) => Programa.Start(carpeta, packs);
    /// <summary>
    /// Each comma-separated part is one command, so a command can't contain a comma. A space may
    /// separate an argument, as in "wait 6". Command's return value is dropped here.
    /// </summary>
    static void Haz(string comandos) { foreach (string c in comandos.Split(',')) Programa.Command(c); }
    /// <summary>
    /// Keeps x and z and drops the height. A point that snaps to (6, 1, -1) reads "6,-1".
    /// </summary>
    static string Celda(Vector3 v) { v = Utils.Discreto(v); return (int)v.x + "," + (int)v.z; }
    static string Yo => Celda(Programa.jugador.transform.position);
    /// <summary>
    /// Skips pieces flagged final and throws if no piece matches the name.
    /// </summary>
    static Pieza Pieza(string nombre) => Object.FindObjectsOfType<Pieza>().First(p => p.name == nombre && !p.final);
    /// <summary>
    /// Sorts the child cells so the result doesn't depend on the order of the children.
    /// </summary>
    static string Celdas(string pieza) => string.Join(" ", Pieza(pieza).transform.Cast<Transform>().Select(t => Celda(t.position)).OrderBy(c => c));
    /// <summary>
    /// Matches the x coordinate exactly, as in Isla(12).
    /// </summary>
    static Isla Isla(float x) => Object.FindObjectsOfType<Isla>().First(i => i.transform.position.x == x);
    /// <summary>
    /// Reads the file again on each use, so it shows what is on disk at that moment.
    /// </summary>
    JSONObject Guardado => new JSONObject(File.ReadAllText(Path.Combine(carpeta, "save.json")));

    [Fact]
    public void ElMundoCreceDesdeLaSemillaConLosPuzzlesDeLosPacks()
    {
        Empieza();
        Isla[] islas = Object.FindObjectsOfType<Isla>();
        Pilar[] pilares = Object.FindObjectsOfType<Pilar>();
        Assert.True(islas.Length >= 5);
        // One pillar fewer than islands. Each pillar's label must be the "dif:comp" of some puzzle
        // in the packs.
        Assert.Equal(islas.Length - 1, pilares.Length);
        string[] etiquetas = Setup.packs.packs.SelectMany(p => p.puzzles).Select(z => z.dif + ":" + z.comp).ToArray();
        Assert.All(pilares, p => Assert.Contains(p.info.text, etiquetas));
        Assert.Equal(72, islas[0].GetComponentInChildren<MeshFilter>().sharedMesh.vertices.Length);
        // The island vertices stay within 7 units of the island's own origin in x and z.
        Assert.All(islas, i => Assert.All(i.GetComponentInChildren<MeshFilter>().sharedMesh.vertices, v => Assert.True(Mathf.Abs(v.x) < 7 && Mathf.Abs(v.z) < 7))); // en el espacio de la isla
        Transform sol = GameObject.Find("sol").transform;
        float giro = sol.rotation.eulerAngles.y;
        Haz("wait 6");
        Assert.Equal(giro + 0.1f, sol.rotation.eulerAngles.y, 0.001f); // un grado por segundo, sin saltos
        Assert.Equal(islas.Length, (int)Guardado["totalIslands"].f);
        // Visited islands are keyed by Vector3.ToString of their position.
        Assert.True(Guardado["visited"].HasField("(0.0, 0.0, 0.0)"));

        // Unity's Vector3.ToString rounds to one decimal, so tiny float differences between the
        // two starts don't fail the comparison.
        string[] lugares = islas.Select(i => i.transform.position.ToString()).ToArray();
        Empieza();
        Assert.Equal(lugares, Object.FindObjectsOfType<Isla>().Select(i => i.transform.position.ToString()));
    }

    [Fact]
    public void CruzarElRioVisitaLaIslaNueva()
    {
        Empieza(Deslizador);
        Assert.False(Isla(12).Visitada);
        // The player steps down onto the slider and rides it right, ending past the board at 8,-1.
        Haz(AlPilar + ",down,right,right,right");
        Assert.Equal("8,-1", Yo);
        Assert.True(Isla(12).Visitada);
        Assert.True(Guardado["visited"].HasField("(12.0, 0.0, 0.0)"));
    }

    [Fact]
    public void ElDeslizadorLlevaAlJugadorYNoEntraEnCeldasOcupadas()
    {
        Empieza(Deslizador);
        // "right" walks along the slider without moving it, and "up" then leaves the player where
        // they were.
        Haz(AlPilar + ",down,right,up");
        Assert.Equal("6,-1", Yo);
        Assert.Equal("5,-1 6,-1", Celdas("2"));
        // From the slider's end cell, "right" carries the slider and the player one cell together.
        Haz("right");
        Assert.Equal("7,-1", Yo);
        Assert.Equal("6,-1 7,-1", Celdas("2"));
    }

    [Fact]
    public void UndoDesandaPasoAPasoYResetVuelveAlInicio()
    {
        Empieza(Deslizador);
        // The last "down" moves the slider and the player stands on it, so the slider ends at 6,-2
        // and 7,-2.
        Haz(AlPilar + ",down,right,right,down");
        Assert.Equal("6,-2 7,-2", Celdas("2"));
        // Each undo takes back exactly one move, slider and player together.
        Haz("undo");
        Assert.Equal("7,-1", Yo);
        Assert.Equal("6,-1 7,-1", Celdas("2"));
        Haz("undo");
        Assert.Equal("6,-1", Yo);
        Assert.Equal("5,-1 6,-1", Celdas("2"));
        // Reset restores the board and puts the player back on the pillar at 5,0.
        Haz("right,down,reset");
        Assert.Equal("5,0", Yo);
        Assert.Equal("5,-1 6,-1", Celdas("2"));
    }

    static readonly Packs Rotador = Packs(new[] { P(3, "-", "f1 i3 __", "r2 R2 __") });

    [Fact]
    public void ElRotadorGiraUnCuartoConElJugadorEnSuBrazo()
    {
        Empieza(Rotador);
        // The second "down" turns the arm at 5,-1 a quarter around the cell at 6,-1, carrying the
        // player to 6,-2. The yaw becomes 270.
        Haz(AlPilar + ",down,down");
        Assert.Equal("6,-2", Yo);
        Assert.Equal("6,-1 6,-2", Celdas("2"));
        Assert.Equal(270f, Pieza("2").transform.rotation.eulerAngles.y, 1);
        Haz("right");
        Assert.Equal("7,-1", Yo);
        Assert.Equal("6,-1 7,-1", Celdas("2"));
        // The arm now lines up with 8,-1, so this step is a plain walk off the board.
        Haz("right");
        Assert.Equal("8,-1", Yo);
    }

    [Fact]
    public void ReglasDelGiroYDeLasPiezasQueNoSeMueven()
    {
        Empieza(Rotador);
        Pieza rotador = Pieza("2");
        Haz(AlPilar);
        // Before the player stands on the rotator, no direction is valid for it.
        Assert.False(rotador.MovidaValida(Vector3.forward)); // el jugador no está en él
        Haz("down");
        // Turning directions with the player on the arm: forward gives 1, back gives -1, right
        // gives 0.
        Assert.Equal(1, rotador.DireccionRotacion(Vector3.forward));
        Assert.Equal(-1, rotador.DireccionRotacion(Vector3.back));
        Assert.Equal(0, rotador.DireccionRotacion(Vector3.right));
        Assert.True(rotador.MovidaValida(Vector3.back));
        Assert.False(rotador.MovidaValida(Vector3.forward)); // i3 está en el camino
        Assert.False(rotador.MovidaValida(Vector3.right));
        Assert.False(Pieza("1").MovidaValida(Vector3.back));
        Assert.False(Pieza("3").MovidaValida(Vector3.back));
        // This puts the player on the pivot cell, and from there the rotator can't turn.
        Haz("right");
        Assert.False(rotador.MovidaValida(Vector3.back)); // sobre el eje
    }

    [Fact]
    public void LaViboraArrastraSuCuerpoYCadaViboraSeEncadenaSola()
    {
        Empieza(Packs(new[] { P(4, "-", "f1 __ __ __", "v2 w2 x2 __", "__ __ __ __", "v3 w3 __ __") }));
        // The second snake, v3 w3, forms its own chain apart from the first.
        Pieza cabeza = Pieza("2118"), cuerpo = Pieza("2119"), cola = Pieza("2120");
        Assert.Equal(new[] { TipoPieza.Vibora, TipoPieza.Inane, TipoPieza.Inane }, new[] { cabeza.tipo, cuerpo.tipo, cola.tipo });
        Assert.True(cabeza.madre == null && cabeza.hija == cuerpo && cuerpo.madre == cabeza && cuerpo.hija == cola && cola.hija == null);
        Assert.True(Pieza("3118").hija == Pieza("3119") && Pieza("3118").madre == null);
        Haz(AlPilar + ",down");
        Assert.False(cabeza.MovidaValida(Vector3.right)); // su propio cuerpo
        // The head moves into 5,-2 and each body part takes the cell the part ahead of it left.
        Haz("down");
        Assert.Equal("5,-2", Yo);
        Assert.Equal(new[] { "5,-2", "5,-1", "6,-1" }, new[] { "2118", "2119", "2120" }.Select(Celdas));
    }

    [Fact]
    public void ElContactoElectricoPierdeHastaElUndo()
    {
        Empieza(Packs(new[] { P(3, "[[1,0,0,false],[2,0,0,false],[3,0,0,true]]", "f1 __ __", "s2 __ __", "__ i3 __") }));
        Assert.True(Pieza("3").electrificada);
        // After "wait 3", touching the electrified piece 3 has lost the game.
        Haz(AlPilar + ",down,right,wait 3");
        Assert.True(Programa.game.lost);
        Assert.Contains("LOST", Programa.View());
        Assert.True(Programa.game.GetComponentsInChildren<ParticleSystem>().Sum(p => p.emitted) > 0);
        // While the game is lost, moves and think are ignored: the player stays at 6,-1 and the
        // mode stays play.
        Haz("right,up,think");
        Assert.Equal("6,-1", Yo);
        Assert.Equal(GameMode.play, Game.gameMode);
        // Undo clears the loss and returns the slider to its start.
        Haz("undo");
        Assert.DoesNotContain("LOST", Programa.View());
        Assert.Equal("5,-1", Celdas("2"));
    }

    /// <summary>
    /// Counts every MeshRenderer named "hint" in the scene.
    /// </summary>
    static int Flechas => Object.FindObjectsOfType<MeshRenderer>().Count(r => r.name == "hint");

    [Fact]
    public void PensarMuestraLasFlechasYLaSolucion()
    {
        Empieza(Deslizador);
        Haz(AlPilar + ",down,think");
        Assert.Equal(GameMode.think, Game.gameMode);
        // Think mode shows four hint arrows and the solution. A second "think" hides both.
        Assert.Equal(4, Flechas);
        Assert.Contains("solution: cruza", Programa.View());
        Haz("think");
        Assert.Equal(0, Flechas);
        Assert.DoesNotContain("solution", Programa.View());
    }

    [Fact]
    public void ElMapaMueveLaVistaYDejaAlJugadorEnLoVisitado()
    {
        Empieza(Deslizador);
        Haz("map,right");
        Assert.Equal(GameMode.map, Game.gameMode);
        // In map mode, moves shift the player transform as the view, here to x > 9.
        Assert.True(Programa.jugador.transform.position.x > 9);
        Haz("left,map");
        Assert.Equal(GameMode.play, Game.gameMode);
        // Leaving the map over a visited island puts the player there.
        Assert.Equal("0,0", Yo); // la isla visitada bajo la vista
        Haz("map,right,map");
        // Leaving it over an unvisited place puts the player on the nearest visited pillar.
        Assert.Equal("5,0", Yo); // fuera de lo visitado: el pilar visitado más cercano
    }

    [Fact]
    public void LaGrillaSeMuestraMientrasSeSostieneG()
    {
        Empieza(Deslizador);
        Haz("grid");
        Assert.Contains("grid shown", Programa.View());
        Haz("grid");
        Assert.DoesNotContain("grid shown", Programa.View());
    }

    [Fact]
    public void ElPoemaDeLaChozaSeGuardaYSeRepite()
    {
        Empieza(Deslizador);
        // Walking on past the crossed board reaches the hut on island 12, where a "poem:" line
        // appears.
        Haz(AlPilar + ",down,right,right,right,right,right,right");
        string poema = Programa.View().Split('\n').Single(l => l.StartsWith("poem:"));
        // The poem has three distinct non-empty lines and is saved under its island's key.
        Assert.Equal(3, Isla(12).poem.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Distinct().Count());
        Assert.Equal(Isla(12).poem, Guardado["poems"]["(12.0, 0.0, 0.0)"].str);
        Haz("left");
        Assert.DoesNotContain("poem:", Programa.View());
        Empieza(Deslizador);
        // The second start restores the solved board, so reset is needed before the same path
        // works again.
        Haz(AlPilar + ",reset,down,right,right,right,right,right,right");
        Assert.Contains(poema, Programa.View());
    }

    [Fact]
    public void ElBonusSeTomaQuietoYNoVuelve()
    {
        puzzle conBonus = P(3, "-", "f1 __ __", "s2 s2 __");
        conBonus.bon = new[] { new Vector3(1, 1, 5) };
        // The bonus puzzle is the only one, in the pack at index 5.
        Packs packs = Packs(new puzzle[0], new puzzle[0], new puzzle[0], new puzzle[0], new puzzle[0], new[] { conBonus });
        Empieza(packs);
        Assert.Single(Object.FindObjectsOfType<Bonus>());
        Haz(AlPilar + ",down,right");
        Assert.Empty(Object.FindObjectsOfType<Bonus>());
        // The bonus is saved by its world position, so the next start doesn't create it again.
        Assert.True(Guardado["bonuses"].HasField("(6.0, 1.0, -1.0)"));
        Empieza(packs);
        Assert.Empty(Object.FindObjectsOfType<Bonus>());
    }

    [Fact]
    public void ElEstadoDelPuzzleSeRestauraAlVolver()
    {
        Empieza(Deslizador);
        Haz(AlPilar + ",down,right,right,right");
        Empieza(Deslizador);
        Assert.True(Isla(12).Visitada);
        Assert.Equal("6,-1 7,-1", Celdas("2"));
        // The undo history comes back with the board: one undo after the restart moves the slider
        // back to its first cells.
        Haz(AlPilar + ",undo");
        Assert.Equal("5,-1 6,-1", Celdas("2"));
    }

    [Fact]
    public void ElMenuCapturaElMapaYVuelveAlSetup()
    {
        Empieza(Deslizador);
        // "menu" returns false, switches the scene to setup and writes map.png.
        Assert.False(Programa.Command("menu"));
        Assert.Equal("setup", Engine.scene);
        Assert.True(File.Exists(Path.Combine(carpeta, "map.png")));
    }

    [Fact]
    public void SalirApagaLaVibracion()
    {
        Empieza(Deslizador);
        XInputDotNetPure.GamePad.SetVibration(XInputDotNetPure.PlayerIndex.One, 1, 1);
        // "quit" returns false and sets the left motor to zero.
        Assert.False(Programa.Command("quit"));
        Assert.Equal(0f, XInputDotNetPure.GamePad.leftMotor);
    }

    [Fact]
    public void SelectProblemNoRepiteHastaAgotarYMakeProblemRechazaLetrasMalas()
    {
        // Pack 1 gets three puzzles with dif 1, 2 and 3.
        puzzle[] segundo = Enumerable.Range(1, 3).Select(i => { puzzle p = P(2, "-", "f1 __", "s2 __"); p.dif = i; return p; }).ToArray();
        Empieza(Packs(new[] { P(2, "-", "f1 __", "s2 __") }, segundo));
        // The dock sits at (100, 0, 100), the spot where MakeProblem builds the chosen problems.
        Transform dock = new GameObject("dock").transform;
        dock.position = new Vector3(100, 0, 100);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(resultSelect.pudo, Programa.game.SelectProblem(1, out int cual, out int rio));
            Programa.game.MakeProblem(dock, 1, cual, out int _);
        }
        // After two problems are built from pack 1, selecting from it returns agotados.
        Assert.Equal(resultSelect.agotados, Programa.game.SelectProblem(1, out int _, out int _));
        // Selecting leaves the pack holding the same three puzzles.
        Assert.Equal(new[] { 1, 2, 3 }, Setup.packs.packs[1].puzzles.Select(p => p.dif).OrderBy(d => d));
        // With two packs, both index 2 and index -1 are out of range.
        Assert.Equal(resultSelect.malRango, Programa.game.SelectProblem(2, out int _, out int _));
        Assert.Equal(resultSelect.malRango, Programa.game.SelectProblem(-1, out int _, out int _));

        // Selection doesn't check the board letters; MakeProblem throws on the unknown "q2".
        Setup.packs.packs[0].puzzles = new[] { Setup.packs.packs[0].puzzles[0], P(2, "-", "f1 q2") };
        Assert.Equal(resultSelect.pudo, Programa.game.SelectProblem(0, out int mala, out int _));
        Assert.Throws<UnityException>(() => Programa.game.MakeProblem(dock, 0, mala, out int _));
    }

    [Fact]
    public void ElBonusElegidoEsElMasAlejadoEntreLosMejores()
    {
        Empieza(Deslizador);
        // eligeBonus is private, so it is called by reflection with the candidates and the river
        // size. It returns a boxed Vector3, or null when there are no candidates.
        MethodInfo elige = typeof(Game).GetMethod("eligeBonus", BindingFlags.Instance | BindingFlags.NonPublic);
        object Elige(int rio, params Vector3[] bon) => elige.Invoke(Programa.game, new object[] { bon, rio });
        Assert.Equal(new Vector3(0, 3, 9), Elige(3, new Vector3(0, 1, 10), new Vector3(0, 3, 9), new Vector3(1, 4, 5)));
        Assert.Equal(new Vector3(1, -2, 4), Elige(3, new Vector3(1, 0, 4), new Vector3(1, -2, 4), new Vector3(2, 0, 50)));
        Assert.Null(Elige(3));
    }
}
