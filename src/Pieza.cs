/*
 * Moves puzzle pieces on the grid and checks that each move is legal. A slider moves all its tiles
 * one cell, a snake moves head first with each body part taking the place of the one before it,
 * and a rotator turns a quarter around its centre when pushed. A move counts its running tweens in
 * the static piezasMoviendo and its pending spark checks in checkSteps, so other code can wait for
 * both to reach zero. One frame after a move, any touch between a moved piece and an electrified
 * piece of the same puzzle loses the game. The piece also builds its tile borders and writes its
 * puzzle's poses and undos into the shared save state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A puzzle piece; its tiles are its direct children. Islands carry one too, marked final.
/// </summary>
public class Pieza : MonoBehaviour
{
    /// <summary>
    /// Shared by every piece. Each tween started in Mueve adds one, and each tween's completion
    /// takes it away again.
    /// </summary>
    public static int piezasMoviendo = 0;
    /// <summary>
    /// The number of RevisaChispas coroutines that have started but not finished. It is above zero
    /// during the frame those coroutines wait.
    /// </summary>
    public static int checkSteps = 0;

    public TipoPieza tipo;
    public bool final;
    public bool electrificada;
    public bool cayo;
    public Transform centroRotacion;
    public Pieza madre;
    public Pieza hija;
    /// <summary>
    /// The pieces of this piece's puzzle, keyed by number. RevisaChispas uses it to limit sparks to
    /// pieces of the same puzzle.
    /// </summary>
    public Dictionary<int, Pieza> piezas;
    public JSONObject undoInfo;
    public string solution;
    public Vector3 posOrig;
    public Quaternion rotOrig;
    public GameObject borde;

    /// <summary>
    /// The four sides of a cell: north, east, south and west.
    /// </summary>
    static readonly Vector3[] lados = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

    /// <summary>
    /// Rounds a position to its grid cell and flattens it to y = 0, so that cells of pieces and of
    /// the player compare equal whatever their height.
    /// </summary>
    static Vector3 Celda(Vector3 pos)
    {
        Vector3 celda = Utils.Discreto(pos);
        celda.y = 0;
        return celda;
    }

    // una celda está ocupada por otra pieza (las islas cuentan)
    bool Ocupada(Vector3 celda)
    {
        // Islands count as occupied because each one carries a final Pieza. The piece's own tiles
        // are skipped, so a slider may move into cells it is leaving.
        foreach (Collider c in Physics.OverlapSphere(celda, 0.1f, Jugador.maskUsada))
        {
            Pieza otra = c.GetComponentInParent<Pieza>();
            if (otra != null && otra != this)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Any type not listed, fixed or inert, can never be pushed.
    /// </summary>
    public bool MovidaValida(Vector3 dir)
    {
        switch (tipo)
        {
            case TipoPieza.Slider:
                foreach (Transform t in transform)
                    if (Ocupada(Celda(t.position) + dir))
                        return false;
                return true;
            case TipoPieza.Vibora:
                return !Ocupada(Celda(transform.position) + dir);
            case TipoPieza.Rotator:
                // A rotator turns only when the player stands on one of its tiles other than the
                // centre.
                Vector3 jugador = Celda(Game.jugador.transform.position);
                bool encima = false;
                foreach (Transform t in transform)
                    if (t != centroRotacion && Celda(t.position) == jugador)
                        encima = true;
                int sentido = DireccionRotacion(dir);
                if (!encima || sentido == 0)
                    return false;
                Vector3 centro = Celda(centroRotacion.position);
                foreach (Transform t in transform)
                    if (Ocupada(centro + Quaternion.Euler(0, 90 * sentido, 0) * (Celda(t.position) - centro)))
                        return false;
                return true;
            default:
                return false;
        }
    }

    // el sentido del cuarto de vuelta (1 horario visto desde arriba) que daría un empujón desde donde está el jugador
    public int DireccionRotacion(Vector3 dir)
    {
        // The y component of the cross product of the player's offset r and the push. With the
        // player at (1,0,0) from the centre pushing forward (0,0,1), c = 1·1 − 0·0 = 1, which
        // gives −1, counter-clockwise. A push along r gives c = 0, and 0 means no turn.
        Vector3 r = Celda(Game.jugador.transform.position) - Celda(centroRotacion.position);
        float c = r.x * dir.z - r.z * dir.x;
        return c > 0 ? -1 : (c < 0 ? 1 : 0);
    }

    public void Mueve(Vector3 dir)
    {
        Jugador jugador = Game.jugador;
        List<Pieza> movidas = new List<Pieza>();
        // The chain from this piece through each hija: the body parts behind a snake head, or this
        // piece alone when it has no hija.
        for (Pieza p = this; p != null; p = p.hija)
            movidas.Add(p);
        Tween tween = null;
        // Head at (0,0,0), body at (0,0,-1), pushed right: the head goes to (1,0,0), then destino
        // becomes (0,0,0), where the body goes.
        Vector3 destino = transform.position + dir;
        foreach (Pieza p in movidas)
        {
            Jugador.AddPieceTransformState(p);
            piezasMoviendo++;
            if (tipo == TipoPieza.Rotator)
            {
                Vector3 giro = transform.localRotation.eulerAngles + Vector3.up * 90 * DireccionRotacion(dir);
                // The player is parented to the rotator so it rides along with the turn. It is
                // unparented when the last tween completes.
                jugador.transform.SetParent(transform);
                tween = transform.DOLocalRotate(giro, jugador.moveTimeNormal);
            }
            else
            {
                // cada cuerpo de la víbora va a donde estaba su madre
                tween = p.transform.DOMove(destino, jugador.moveTimeNormal);
                destino = p.transform.position;
            }
            // Each tween's completion balances the increment above.
            tween.SetEase(Ease.Linear).OnComplete(() => piezasMoviendo--);
        }
        // OnComplete replaces the callback set just above on the last tween, which is why this one
        // decrements piezasMoviendo itself. The finishing steps run only when that last tween
        // ends.
        tween.OnComplete(() => {
            piezasMoviendo--;
            if (tipo == TipoPieza.Rotator)
            {
                jugador.transform.SetParent(null);
                jugador.Acomoda();
                jugador.UpdatePuzzleInfo();
            }
            AcomodaCuerpos();
            StartCoroutine(RevisaChispas(movidas));
        });
    }

    // un cuadro después de moverse: el contacto con una pieza electrificada electrocuta al jugador
    IEnumerator RevisaChispas(List<Pieza> movidas)
    {
        checkSteps++;
        // The probe waits one frame after the move ends. checkSteps stays raised meanwhile so that
        // waiters see the check as still pending.
        yield return null;
        Game game = FindObjectOfType<Game>();
        bool toco = false;
        foreach (Pieza p in movidas)
            foreach (Transform t in p.transform)
                foreach (Vector3 lado in lados)
                    foreach (Collider c in Physics.OverlapSphere(Celda(t.position) + lado, 0.1f, Jugador.maskUsada))
                    {
                        Pieza otra = c.GetComponentInParent<Pieza>();
                        // A touch counts only with a piece of this puzzle that did not move, and
                        // only if at least one side of it is electrified. Every such touch shows
                        // sparks, and any touch loses the game.
                        if (otra == null || movidas.Contains(otra) || !piezas.ContainsValue(otra) || !(p.electrificada || otra.electrificada))
                            continue;
                        game.AplicaChispas(t.position, c.transform.position);
                        toco = true;
                    }
        if (toco)
        {
            game.AplicaElectrocucion(Game.jugador.transform.position);
            game.Lost();
        }
        checkSteps--;
    }

    public void Reset()
    {
        // Running tweens are dropped without being completed, so they neither jump to their end
        // pose nor run their callbacks, before the saved pose is restored.
        transform.DOKill();
        transform.position = posOrig;
        transform.rotation = rotOrig;
        cayo = false;
    }

    public void AcomodaCuerpos()
    {
        // Walks up to the head first, so the whole snake is realigned whichever part moved.
        Pieza cabeza = this;
        while (cabeza.madre != null)
            cabeza = cabeza.madre;
        for (Pieza p = cabeza; p != null; p = p.hija)
            p.AcomodaCuerposAux();
    }

    // el cuerpo mira a su madre; la cabeza da la espalda a su hija
    public void AcomodaCuerposAux()
    {
        if (madre != null)
            Mira(madre.transform.position);
        else if (hija != null)
            Mira(2 * transform.position - hija.transform.position);
    }

    void Mira(Vector3 punto)
    {
        // The height is levelled so the piece turns only about the vertical axis.
        punto.y = transform.position.y;
        transform.LookAt(punto);
    }

    // bordes en cada lado de cada cuadro que no da a otro cuadro de la pieza
    public void MakeBorders()
    {
        // Local cells are used, so borders follow the piece's shape whatever its place or
        // rotation. Two tiles side by side get six borders.
        List<Vector3> celdas = new List<Vector3>();
        foreach (Transform t in transform)
            celdas.Add(Utils.Discreto(t.localPosition));
        foreach (Transform t in transform)
            foreach (Vector3 lado in lados)
            {
                Vector3 vecina = Utils.Discreto(t.localPosition + lado);
                if (celdas.Exists(c => c == vecina))
                    continue;
                GameObject b = Instantiate(borde);
                b.transform.SetParent(t);
                b.transform.localPosition = lado * 0.5f;
                b.transform.localRotation = Quaternion.LookRotation(lado, Vector3.up);
            }
    }

    // guarda la pose de cada pieza y los undos, con la posición de la pieza 1 como clave
    public void SavePuzzleState()
    {
        // The puzzle's key is this piece's world position as text. Each piece stores six numbers
        // under its name: position x, y, z, then Euler angles x, y, z. Nothing is written to disk
        // here. That happens only when Setup.Save runs.
        string clave = transform.position.ToString();
        JSONObject estado = new JSONObject();
        foreach (Pieza p in piezas.Values)
        {
            Vector3 pos = p.transform.position;
            Vector3 rot = p.transform.rotation.eulerAngles;
            JSONObject pose = new JSONObject();
            pose.Add(pos.x);
            pose.Add(pos.y);
            pose.Add(pos.z);
            pose.Add(rot.x);
            pose.Add(rot.y);
            pose.Add(rot.z);
            estado.SetField(p.name, pose);
        }
        Setup.saveState["puzzleStates"].SetField(clave, estado);
        Setup.saveState["puzzleUndos"].SetField(clave, undoInfo.Copy());
    }
}
