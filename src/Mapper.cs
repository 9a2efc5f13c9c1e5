using System.IO;
using UnityEngine;

/// <summary>
/// The "Map" button toggles between play and map once the world is generated; MakeMap captures the map view.
/// </summary>
public class Mapper : MonoBehaviour
{
    void Update()
    {
        if (!Input.GetButtonDown("Map") || !MazeGenerator.puedeMapear || Game.gameMode == GameMode.think || Game.jugador.moving)
            return;
        Cambia(Game.gameMode == GameMode.map ? GameMode.play : GameMode.map);
    }

    void Cambia(GameMode modo)
    {
        Game.gameMode = modo;
        FindObjectOfType<MazeGenerator>().ChangeMode();
        Game.jugador.ChangeMode();
        Camera.main.GetComponent<FollowPlayer>().ChangeMode();
    }

    // solo la vista del mapa: el juego se deja jugable para la próxima partida
    public void MakeMap()
    {
        Game.gameMode = GameMode.map;
        Camera.main.GetComponent<FollowPlayer>().ChangeMode();
        ScreenCapture.CaptureScreenshot(Path.Combine(Application.persistentDataPath, "map.png"));
    }
}
