/*
 * Represents one networked player: it picks a team, connects the shared input panel to pointer
 * handlers, and sends puck selection and shot release to the server. On pointer down, the client
 * selects the nearest puck locally at once. A command then lets the server pick again, and an RPC
 * makes the owning client adopt the server's choice. Drag only records the screen position in the
 * shared static curPosition, from which the selected puck computes its pull line. Pointer up sends
 * that line to the server as the shot, and each pointer command rechecks the turn on the server.
 */
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;

public class NetPlayer : NetworkBehaviour
{
    [SyncVar]
    public Team myTeam;
    public static NetPlayer localPlayer;

    public static Vector2 curPosition;
    public Vector2 startPosition;
    public float curPuckPullForce;

    bool teamAssigned;

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        // The first player counted on this client (one object or none) becomes Red, and any later
        // one becomes Blue. This value is provisional, because the server recomputes the team and
        // the SyncVar then overwrites it.
        if (FindObjectsOfType<NetPlayer>().Length <= 1)
        {
            myTeam = Team.Red;
            CmdSetTeam(myTeam);
        }
        else
        {
            myTeam = Team.Blue;
            CmdSetTeam(myTeam);
        }

        // The Blue player's camera is turned upside down, and Red's is explicitly set back to
        // normal.
        if (myTeam == Team.Blue)
            CameraEffects.instance.SetUpsideDown(true);
        else
            CameraEffects.instance.SetUpsideDown(false);
    }

    [Command]
    void CmdSetTeam(Team team)
    {
        // teamAssigned lives on the server's copy of this player, so repeated commands cannot
        // reassign the team.
        if (teamAssigned)
            return;

        teamAssigned = true;
        // The client's argument is discarded and the server's own player count decides; for
        // example, when a second player's command arrives, two objects exist, so that player
        // becomes Blue.
        team = FindObjectsOfType<NetPlayer>().Length <= 1 ? Team.Red : Team.Blue;
        myTeam = team;

        if (GameManager.instance != null)
            GameManager.instance.OnMatchPlayerTeamAssigned(team);
    }

    void Start()
    {
        if (isLocalPlayer)
        {
            // Only the owning client publishes itself as localPlayer, which Puck reads for marker
            // visibility and camera stretch.
            localPlayer = this;
            SetupInputPanel();
        }
    }

    void OnDestroy()
    {
        if(localPlayer == this)
            localPlayer = null;
    }

    void SetupInputPanel()
    {
        // Three entries are appended to the shared panel, one per pointer event, each routed to
        // this player's handlers.
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(OnPointerDown);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener(OnPointerUp);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drag;
        entry.callback.AddListener(OnDrag);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);
    }

    void OnPointerDown(BaseEventData eventData)
    {
        // Input counts only on this team's turn and while the pucks are at rest.
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        if (GameManager.instance.m_isMoving)
            return;

        var ped = eventData as PointerEventData;
        var touchPos = ped.position;

        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(
            new Vector3(touchPos.x, touchPos.y, Camera.main.nearClipPlane));

        // curPosition keeps raw screen pixels, not the world point; Puck.Update converts it every
        // frame.
        curPosition = touchPos;
        // The local pick lets the line appear at once, before the server's choice arrives through
        // RpcOnPointerDown.
        GameManager.SelectedPuck = GameManager.instance.GetClosestPuck(mousePosition);
        CmdOnPointerDown(mousePosition);
    }

    [Command]
    void CmdOnPointerDown(Vector2 position)
    {
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        // The server repeats the closest-puck search using the world point the client sent.
        Puck closestPuck = GameManager.instance.GetClosestPuck(position);
        GameManager.SelectedPuck = closestPuck;
        RpcOnPointerDown(closestPuck.gameObject);
    }

    [ClientRpc]
    void RpcOnPointerDown(GameObject puckGo)
    {

        if (puckGo == null) return;

        // The RPC runs on this player's object on every client, but only the owning client
        // reconciles its selection.
        if (!isLocalPlayer) return;

        Puck closestPuck = puckGo.GetComponent<Puck>();

        if (closestPuck != GameManager.SelectedPuck)
        {
            Debug.LogError("Selected puck changed on client, This cant happen. Resetting to servers choice", this.gameObject);
        }

        // The server's puck always wins, even when it differs from the local pick.
        GameManager.SelectedPuck = closestPuck;
    }

    void OnDrag(BaseEventData eventData)
    {
        PointerEventData ped = eventData as PointerEventData;
        // Drag has no turn check; it only moves the shared pointer position.
        curPosition = ped.position;
        if (GameManager.SelectedPuck != null)
        {
            // Pull force is the clamped line length from the puck's latest Update, in the puck's
            // local units.
            curPuckPullForce = GameManager.SelectedPuck.lineEnd.magnitude;
        }
    }

    void OnPointerUp(BaseEventData eventData)
    {
        if (GameManager.SelectedPuck == null)
            return;

        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        // lineEnd is the puck-local offset clamped in Puck.Update, and it is sent as the shot
        // vector.
        Vector2 direction = GameManager.SelectedPuck.lineEnd;

        CmdOnPointerUp(direction);
        // The camera stretch is released on this client right after sending, without waiting for
        // the server.
        CameraEffects.instance.ReleaseStretchFactor();
    }

    [Command]
    void CmdOnPointerUp(Vector2 direction)
    {
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        Debug.Log("Pointer up");
        GameManager.instance.OnPointerUp(direction);
        RpcOnPointerUp();
    }

    [ClientRpc]
    void RpcOnPointerUp()
    {
    }
}
