using UnityEngine;

/// <summary>
/// The camera: follows the player at an offset that depends on the game mode.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    public Vector3 offsetPlay = new Vector3(0, 8, -6);
    public Vector3 offsetThink = new Vector3(0, 12, -2);
    public Vector3 offsetMap = new Vector3(0, 20, -1);
    Vector3 offset;

    public void ChangeMode()
    {
        if (Game.gameMode == GameMode.play) offset = offsetPlay;
        else if (Game.gameMode == GameMode.think) offset = offsetThink;
        else offset = offsetMap;
    }

    void LateUpdate()
    {
        transform.position = Game.jugador.transform.position + offset;
        transform.LookAt(Game.jugador.transform.position);
    }
}
