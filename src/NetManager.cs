/*
 * Mirror network manager that reports the dedicated match room closed before the base server
 * shutdown runs.
 */
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class NetManager : NetworkManager
{
    public override void OnStopServer()
    {
        GameManager.ReportDedicatedMatchRoomClosed();
        base.OnStopServer();
    }
}
