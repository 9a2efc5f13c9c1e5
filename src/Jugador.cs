/*
 * Drives the player token: LateUpdate reads input, and in play mode PlayWithInput picks one grid
 * axis and calls Mueve, which either steps onto the floor ahead or pushes the piece underneath.
 * Moves are DOTween tweens whose completion calls UpdatePuzzleInfo and Acomoda to find the nearby
 * puzzle and snap to the grid. Undo and Reset work on the static undoInfo list, a stack of
 * snapshots that PushState opens and AddPieceTransformState fills, so a snapshot must exist before
 * pieces record into it. In map mode the token slides freely, and ChangeMode brings it back to a
 * visited island or pillar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Jugador : MonoBehaviour {

    /// <summary>
    /// When true, FindNearestValidPuzzle also accepts pillars on unvisited islands.
    /// </summary>
    bool cheats = false;

    [SerializeField] Sabio sabio;
    [SerializeField] Image poemPanel;
    [SerializeField] Text poemText;
    [SerializeField] GameObject grilla;
    public FollowPlayer follower;

    public float moveTimeNormal = 0.15f;
    public float sensibility=0.05f;
    public float movCoolDown=0.1f;

    public float maxUndoCoolDown = 0.2f;
    /// <summary>
    /// Each undo multiplies the wait before the next one by this, so held undos speed up: 0.2,
    /// 0.198, 0.196 seconds and so on, until EndUndo restores maxUndoCoolDown.
    /// </summary>
    public float undoCoolDownMult = 0.99f;
    float undoCoolDown=0;
    float nextUndoTime=0;
    public float rotCoolDown=0.2f;
    public float mapSpeed = 3;
    /// <summary>
    /// Seconds spent pushing against a piece; it must reach sensibility before the push happens,
    /// and it restarts on every move or axis change.
    /// </summary>
    float tiempoEmpuje=0;
    float tiempoNextMov=0;
    float tiempoNextRot=0;
    public Transform cuerpo;
    public GameObject indicator;
    /// <summary>
    /// Points at the undo list of piece 1 of the current puzzle (set in UpdatePuzzleInfo), so each
    /// puzzle keeps its own history; it stays null until a puzzle is found.
    /// </summary>
    static JSONObject undoInfo;
    public string solution = string.Empty;
    public AudioClip[] pasos;
    public AudioClip undoSound;
    public bool undoing = false;
    public bool moving = false;
    public bool rotating = false;
    public bool puedeMover = true;
    Game game;
    Dictionary<int, Pieza> piezas;

    public static int maskUsada;
    public static int maskChoza;
    public Animator anima;
    Vector3 lastPosition;

    // Use this for initialization
    void Start () {
        EndUndo();
        // The grid is detached so it stays put while the player moves; Acomoda later moves it on x
        // and z only.
        grilla.transform.SetParent(null);
        maskUsada=LayerMask.GetMask("Islas","Tiles");
        maskChoza = LayerMask.GetMask("Chozas");
        undoInfo = null;
        game = GameObject.Find("Game").GetComponent<Game>();
        Input.ResetInputAxes();
        lastPosition = transform.position;
        // The hint text changes once more than one island has been visited.
        if (Setup.saveState.GetField("visited").list.Count>1)
            poemText.text = "\n\nYou can return quickly to any\nvisited island using the map.\nPress M in the keyboard\nor X in the controller.\n";
    }
		
	/// <summary>
	/// Appends a snapshot holding the reset flag and the player position under "Jug"; pieces then
	/// add their entries to this newest snapshot. undoInfo must not be null here.
	/// </summary>
	public void PushState (bool reset) {
        JSONObject state = new JSONObject();
        state.SetField("reset", reset);
        JSONObject posJ = new JSONObject();
        posJ.Add(transform.position.x);
        posJ.Add(transform.position.y);
        posJ.Add(transform.position.z);
        state["Jug"] = posJ;
        undoInfo.Add(state);
    }

    /// <summary>
    /// Records a piece's position and local Euler rotation under its name in the newest snapshot,
    /// keeping only the first record per snapshot. Undo turns the name back into a key with
    /// int.Parse, so it must be the piece's integer key in piezas.
    /// </summary>
    public static void AddPieceTransformState(Pieza p){
        int state = undoInfo.Count - 1;
        if (undoInfo[state].HasField(p.name))
            return;
        JSONObject piezaJ = new JSONObject();
        piezaJ.Add(p.transform.position.x);
        piezaJ.Add(p.transform.position.y);
        piezaJ.Add(p.transform.position.z);
        piezaJ.Add(p.transform.localRotation.eulerAngles.x);
        piezaJ.Add(p.transform.localRotation.eulerAngles.y);
        piezaJ.Add(p.transform.localRotation.eulerAngles.z);
        undoInfo[state][p.name] = piezaJ;
    }


    public void EndUndo(){
        nextUndoTime=0;
        undoCoolDown=maxUndoCoolDown;
    }

    public void Undo () {
        // The cooldown is checked and shrunk before the other guards, so blocked calls also use up
        // a cooldown step.
        if (Time.time<nextUndoTime)
            return;
        nextUndoTime=Time.time+undoCoolDown;
        undoCoolDown*=undoCoolDownMult;
        if (!MazeGenerator.jugable || Game.gameMode == GameMode.map || moving || Pieza.checkSteps>0)
            return;
        if (piezas == null || undoInfo == null || undoInfo.Count <= 0)
            return;
        undoing=true;
        game.ResumeLost();
        // Pops the newest snapshot; every entry except "reset" is a transform to tween back to.
        JSONObject state = undoInfo[undoInfo.Count-1];
        undoInfo.list.RemoveAt(undoInfo.Count-1);
        bool huboCambios = false;
        foreach (var key in state.keys){
            if (key=="reset")
                continue;
            Vector3 dest = new Vector3(state[key][0].f,state[key][1].f,state[key][2].f);
            if (key=="Jug"){
                // Finishing any running tween first makes the new tween start from its end
                // position; undoing clears only when this tween completes.
                transform.DOComplete(true);
                transform.DOMove(dest,moveTimeNormal).OnComplete(()=>{
                    undoing=false;
                    Acomoda();
                }).SetEase(Ease.InOutQuad);
            }
            else{
                Vector3 rot = new Vector3(state[key][3].f,state[key][4].f,state[key][5].f);
                Pieza pieza = piezas[int.Parse(key)];
                pieza.transform.DOComplete(true);
                pieza.transform.DOLocalRotate(rot,moveTimeNormal);
                pieza.transform.DOMove(dest,moveTimeNormal).SetEase(Ease.InOutQuad).OnComplete(()=>{
                    pieza.AcomodaCuerpos();
                });
                // The piece is marked as not fallen because it is returning to a recorded place.
                pieza.cayo=false;
                huboCambios=true;
            }
        }
        // The sound plays only when a piece changed, so a snapshot holding just the player is
        // silent.
        if (huboCambios)
        Game.PlaySound(undoSound,0.25f);
    }

    /// <summary>
    /// Entering the map saves the current position. Leaving it snaps the map position to the grid
    /// and returns there if a visited island lies below; otherwise the nearest valid pillar is
    /// used, and if none exists the saved position stays.
    /// </summary>
    public void ChangeMode () {
        if (Game.gameMode == GameMode.map) {
            indicator.SetActive(true);
            indicator.transform.rotation = Quaternion.identity;
            lastPosition = transform.position;
            HidePoem();
        } else {
            indicator.SetActive(false);
            Vector3 placeGood = Utils.Discreto(transform.position);
            placeGood.y = 0;
            Collider[] caigo = Physics.OverlapSphere(placeGood, 0.1f, maskUsada);
            if (caigo.Length > 0){
                Isla isla = caigo[0].GetComponentInParent<Isla>();
                if (isla!=null && isla.Visitada)
                    lastPosition = placeGood;
                else
                    FindNearestValidPuzzle();
            }
            else
                FindNearestValidPuzzle();
            // Keeps the current height so the return tween is horizontal.
            lastPosition.y = transform.position.y;
            transform.DOMove(lastPosition, 0.25f).OnComplete(() => {
                Acomoda();
            });
        }
    }

    /// <summary>
    /// Snaps the position with Utils.Discreto and each Euler angle to the nearest multiple of 90:
    /// 134 gives 90 (134/90 rounds to 1), 136 gives 180. The grid then follows on x and z.
    /// </summary>
    public void Acomoda(){
        transform.position = Utils.Discreto(transform.position);
        Vector3 angulo = transform.rotation.eulerAngles;
        angulo.x=90*Mathf.RoundToInt(angulo.x/90);
        angulo.y=90*Mathf.RoundToInt(angulo.y/90);
        angulo.z=90*Mathf.RoundToInt(angulo.z/90);
        transform.rotation=Quaternion.Euler(angulo);
        Vector3 posAux = transform.position;
        posAux.y = grilla.transform.position.y;
        grilla.transform.position=posAux;
    }

    void FindNearestValidPuzzle () {
        float dist = float.MaxValue;
        Pilar pilar = null;
        foreach (Pilar p in FindObjectsOfType<Pilar>()) {
            if (!p.GetComponentInParent<Isla>().Visitada && !cheats)
                continue;
            // Squared distance is enough here because it is only compared.
            float newDist = (transform.position - p.transform.position).sqrMagnitude;
            if (newDist < dist) {
                dist = newDist;
                pilar = p;
            }
        }
        if (pilar == null)
            return;
        lastPosition = pilar.transform.position;
    }

    internal void Reset () {
        // Nothing happens while moving, undoing, in map mode, or without a current puzzle.
        if (!MazeGenerator.jugable || Game.gameMode == GameMode.map || moving || undoing || piezas==null || undoInfo==null)
            return;
        transform.DOKill();
        // If the newest snapshot is already a reset, the call returns, so repeated resets do not
        // stack identical snapshots.
        if (undoInfo!=null && undoInfo.Count > 0 && undoInfo[undoInfo.Count-1].GetField("reset")!=null && undoInfo[undoInfo.Count-1].GetField("reset").b)
            return;
        if (!game.lost && undoInfo) 
            PushState(true);
        game.ResumeLost();
        foreach (KeyValuePair<int, Pieza> pieza in piezas) {
            pieza.Value.Reset();
            // The player is placed one unit above the piece with key 1.
            if (pieza.Key == 1)
                transform.position = pieza.Value.transform.position + Vector3.up;
        }
        // This loop runs only after every piece has been reset.
        foreach (KeyValuePair<int, Pieza> pieza in piezas) {
            pieza.Value.AcomodaCuerposAux();
        }
    }

    /// <summary>
    /// Returns the piece dictionary of the first non-final piece within radius 2; with several, the
    /// overlap result order decides. It returns null when none is found.
    /// </summary>
    Dictionary<int,Pieza> buscaPuzzleCercano () {
        Collider[] caigo = Physics.OverlapSphere(transform.position, 2, maskUsada);
        foreach (Collider c in caigo) {
            Pieza maybeParent = c.transform.GetComponentInParent<Pieza>();
            if (maybeParent != null && !maybeParent.final) {
                return maybeParent.piezas;
            }
        }
        return null;
    }

    private void LateUpdate () {
        if (!puedeMover) {
            Camina(false);
            return;
        }
        // Holding G or Submit shows the grid; it is hidden while moving, undoing, lost or in map
        // mode.
        if (Input.GetKeyDown(KeyCode.G) || Input.GetButtonDown("Submit"))
            grilla.SetActive(true);
        if(moving || undoing || Input.GetKeyUp(KeyCode.G) || Input.GetButtonUp("Submit") || game.lost || Game.gameMode==GameMode.map)
			grilla.SetActive(false);
        
        float fx = Input.GetAxisRaw("Horizontal");
        float fz = Input.GetAxisRaw("Vertical");
        // Input under 0.5 on both axes counts as no input.
        if (Mathf.Abs(fx) < 0.5f && Mathf.Abs(fz) < 0.5f) {
            Camina(false);
            return;
        }

        switch (Game.gameMode) {
            case GameMode.play:
                PlayWithInput(fx, fz);
                break;
            case GameMode.map:
                MapWithInput(fx, fz);
                break;
        }
    }

    void MapWithInput (float fx, float fz) {
        Vector3 pos = transform.position;
        // Speed scales with the follower's height: mapSpeed 3 at height 10 with full input gives
        // 30 units per second.
        pos.x += fx * mapSpeed * follower.transform.position.y * Time.deltaTime;
        pos.z += fz * mapSpeed * follower.transform.position.y * Time.deltaTime;
        transform.position = pos;
    }

    /// <summary>
    /// The held direction; at most one of the two is nonzero, giving four-way movement.
    /// </summary>
    int yendox=0;
    int yendoz=0;

    void PlayWithInput (float fx, float fz) {
        if (!MazeGenerator.jugable || game.lost || Pieza.piezasMoviendo>0 || Pieza.checkSteps > 0)
            return;

        int leyendox = fx > 0.5f ? 1 : (fx<-0.5f ? -1 : 0);
        int leyendoz = fz > 0.5f ? 1 : (fz<-0.5f ? -1 : 0);
        // While moving along x, pressing z switches axis and restarts the push timer: holding
        // right (yendox 1) and adding up gives yendoz 1 and yendox 0. From rest, diagonal input is
        // ignored.
        if (yendox!=0){
            if (leyendoz != 0){
                yendox=0;
                tiempoEmpuje=0;
                yendoz=leyendoz;
            }
            else
                yendox=leyendox;
        }
        else if (yendoz!=0){
            if (leyendox != 0){
                yendoz=0;
                tiempoEmpuje=0;
                yendox=leyendox;
            }
            else
                yendoz=leyendoz;
        }
        else{
            if (leyendox!=0 && leyendoz==0)
            yendox=leyendox;
            else if (leyendoz!=0 && leyendox==0)
            yendoz=leyendoz;
        }
        
        if (yendox==0 && yendoz==0){
            tiempoEmpuje=0;
            return;
        }

        if (moving || undoing || DOTween.IsTweening(transform)){
            return;
        }
        // Snapping first keeps the target exactly one cell away.
        transform.position = Utils.Discreto(transform.position);
        Vector3 dirMovida = new Vector3(yendox,0,yendoz);
        Vector3 posFinal = transform.position + dirMovida;
        // The body turns toward the target even when the move is then blocked.
        cuerpo.DOLookAt(posFinal,moveTimeNormal);
        tiempoEmpuje += Time.deltaTime;
        Vector3 posAux = transform.position;
        posAux.y = 0;
        // A hut one unit above the cell ahead blocks the move.
        Collider[] hayChoza = Physics.OverlapSphere(posAux + dirMovida + Vector3.up, 0.1f, maskChoza);
        if (hayChoza.Length>0){
            return;
        }
        // At height 0 these probe island and tile colliders ahead and under the player; with
        // neither, there is nothing to stand on or push.
        Collider[] hayPiezaAdelante = Physics.OverlapSphere(posAux + dirMovida, 0.1f, maskUsada);
        Collider[] hayPiezaAqui = Physics.OverlapSphere(posAux, 0.1f, maskUsada);
        if (hayPiezaAdelante.Length == 0 && hayPiezaAqui.Length == 0)
            return;

        // No floor ahead means pushing the piece underneath, after pushing for sensibility seconds
        // (about 3 frames at 60 fps with 0.05) and if the piece accepts the direction.
        if (hayPiezaAdelante.Length == 0) {
            Pieza piezaMovida = hayPiezaAqui[0].GetComponentInParent<Pieza>();
            if (piezaMovida == null)
                return;
            if (tiempoEmpuje >= sensibility && piezaMovida.MovidaValida(dirMovida))
                Mueve(dirMovida, piezaMovida, piezaMovida);
        } else {
            Pieza piezaUnder = hayPiezaAdelante[0].GetComponentInParent<Pieza>();
            // With floor ahead the player steps onto it without pushing anything.
            Mueve(dirMovida, null, piezaUnder, piezaUnder.final);
        }
    }

    /// <summary>
    /// Stops footstep sounds from overlapping; each plays a random clip and re-arms after 1.25 to 2
    /// times moveTimeNormal, which is 0.1875 to 0.3 seconds with 0.15.
    /// </summary>
    private bool pasoSonando;
    public void SonidoPaso () {
        if (pasoSonando)
            return;
        pasoSonando = true;
        Game.PlaySound(pasos[Random.Range(0, pasos.Length)], 0.025f);
        StartCoroutine(coolDownSonidoPaso());
    }

    IEnumerator coolDownSonidoPaso () {
        yield return new WaitForSeconds(moveTimeNormal * Random.Range(1.25f, 2));
        pasoSonando = false;
    }

    /// <summary>
    /// Rotators and sliders or snakes keep separate cooldowns: after a rotation, the next one is
    /// allowed after 0.15 + 0.2 = 0.35 seconds with the defaults.
    /// </summary>
    void Mueve (Vector3 dirMovida, Pieza piezaMovida, Pieza piezaUnder, bool enIsla = false) {
        if (game.lost || moving || undoing || DOTween.IsTweening(transform)){
            return;
        }
        if (piezaMovida != null) {
            if (piezaMovida.tipo == TipoPieza.Rotator || piezaMovida.tipo == TipoPieza.Slider || piezaMovida.tipo == TipoPieza.Vibora){
                if (piezaMovida.tipo == TipoPieza.Rotator){
                    if (Time.time>tiempoNextRot)
                        tiempoNextRot=Time.time+moveTimeNormal+rotCoolDown;
                    else
                        return;
                }
                else if (piezaMovida.tipo == TipoPieza.Slider || piezaMovida.tipo == TipoPieza.Vibora){
                    if (Time.time>tiempoNextMov)
                        tiempoNextMov=Time.time+moveTimeNormal+movCoolDown;
                    else 
                        return;
                }
            }
        }
        tiempoEmpuje = 0;
        Vector3 destino = transform.position + dirMovida;
        // Walking onto a piece hides the poem unless it is an island; an unvisited island becomes
        // visited unless the game is lost.
        if (piezaMovida == null && piezaUnder != null) {
            Isla isla = piezaUnder.GetComponent<Isla>();
            if (isla == null)
                HidePoem();
            if (isla != null && !isla.Visitada && !game.lost) {
                isla.Visitada = true;
            }
        }
        if (piezaMovida != null){
            // The snapshot is pushed before the piece moves, so it holds the player's position
            // from before the step.
            PushState(false);
            piezaMovida.Mueve(dirMovida);
        }
        
        // Pushing a rotator leaves the player in place; every other move tweens the player one
        // cell.
        if (piezaMovida == null || piezaMovida.tipo != TipoPieza.Rotator) {
            moving=true;
            Camina(true);
            transform.DOMove(destino, moveTimeNormal).OnComplete(() => {
                moving=false;
                // On arrival the current puzzle is looked up again, which switches the undo list
                // and solution text.
                UpdatePuzzleInfo();
                Acomoda();
            }).SetEase(Ease.Linear);
        }
    }

    public void Camina(bool camina){
        if (anima)
            anima.SetBool("walk",camina);
        if (camina)
            SonidoPaso();
    }

    /// <summary>
    /// Piece 1 holds the puzzle's undo list and solution; without a puzzle the solution text is
    /// emptied but undoInfo keeps its last value.
    /// </summary>
    public void UpdatePuzzleInfo () {
        piezas = buscaPuzzleCercano();
        if (piezas != null) {
            undoInfo = piezas[1].undoInfo;
            solution = piezas[1].solution;
        } else
            solution = string.Empty;
        game.solutionText.text = solution;
    }

    private void OnTriggerEnter(Collider other) {
        if (Game.gameMode != GameMode.play || !MazeGenerator.jugable)
            return;
        if (other.tag == "Sabio") {
            ShowPoem(other.GetComponentInParent<Isla>());
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.tag == "Sabio") {
            HidePoem();
        }
    }

    void OnTriggerStay(Collider other) {
        if (Game.gameMode != GameMode.play || !MazeGenerator.jugable)
            return;
        string tag = other.tag;
        // A bonus is collected only while standing still and not lost.
        if (tag == "bonus" && !moving && !game.lost) {
            other.GetComponent<Bonus>().Toma();
        }
    }

    void ShowPoem(Isla isla){
        string poem;
        // "-" marks an island without a poem yet; the first visit makes one and saves it.
        if (isla.poem=="-"){
            poem = sabio.Sabiduria();
            isla.SavePoem(poem);
        }
        else
            poem=isla.poem;
        poemText.text = "<size=20>You can barely read this old graffiti:\n\n</size>"+poem;
        poemPanel.gameObject.SetActive(true);
    }

    void HidePoem(){
        poemPanel.gameObject.SetActive(false);
    }
}
