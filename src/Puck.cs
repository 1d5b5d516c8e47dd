/*
 * Drives one networked puck: it shows a team marker, draws a pull line toward the pointer while
 * selected, animates a selection marker, plays collision sounds and can glide back to a position.
 * In Start it registers with GameManager and subscribes to static selection and team events, and
 * OnDestroy undoes both. Each frame it reads the screen position NetPlayer stores in curPosition
 * and turns it into a clamped local offset, lineEnd, which NetPlayer later sends as the shot.
 * Resets are coroutines that interpolate the transform, optionally waiting first until play stops.
 */
using Mirror;
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class Puck : NetworkBehaviour
{
    [HideInInspector]
    public Rigidbody2D rb;

    [SyncVar]
    public bool isSelected;

    public LineRenderer lineRenderer;

    [SyncVar]
    public Team team;

    public GameObject redTeamMarker;
    public GameObject blueTeamMarker;

    public Transform selectedMarker;

    public float markerRotateSpeed;
    public float markerBounceIntensity;
    public float markerBounceSpeed;
    Vector3 markerStartScale;

    Vector3 startPosition;
    float bounceSinA;

    public Vector3 lineEnd;

    private void OnValidate()
    {
        // Running this in OnValidate keeps the team markers matching the team field while editing.
        UpdateTeam();
    }

    void Awake()
    {
        UpdateTeam();
        // This is the base scale that the bounce in Update oscillates around.
        markerStartScale = selectedMarker.localScale;
        rb = GetComponent<Rigidbody2D>();
        // This spawn position is used by Reset when no position is given.
        startPosition = transform.position;
    }

    void UpdateTeam()
    {
        redTeamMarker.SetActive(team == Team.Red);
        blueTeamMarker.SetActive(team == Team.Blue);
    }

    void Start()
    {
        GameEvents.OnSelectedPuckChanged += OnSelectedPuckChanged;
        GameManager.OnTeamChanged += OnTeamChanged;

        GameManager.instance.RegisterPuck(this);
    }

    void OnDestroy()
    {
        GameEvents.OnSelectedPuckChanged -= OnSelectedPuckChanged;
        GameManager.OnTeamChanged -= OnTeamChanged;

        GameManager.instance.DisposePuck(this);
    }

    void Update()
    {
        // Update line
        if (isSelected && lineRenderer != null)
        {
            // The pointer is in screen pixels; the resulting world point is then moved into this
            // puck's local space.
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(new Vector3(
                NetPlayer.curPosition.x, NetPlayer.curPosition.y, Camera.main.nearClipPlane));

            lineEnd = transform.InverseTransformPoint(mousePosition);

            // Clamp
            float maxMagnitude = GameManager.instance.puckDragClampMax;
            // Example: with a clamp of 3, a pointer 4.5 local units away gives a lineEnd of length
            // 3 in the same direction.
            lineEnd = Vector2.ClampMagnitude(lineEnd, maxMagnitude);

            // Only the local player's own puck on its turn stretches the camera, with a factor
            // from 0 to 1; for example, length 1.5 against a clamp of 3 gives 0.5.
            if (NetPlayer.localPlayer != null
            && team == NetPlayer.localPlayer.myTeam
            && GameManager.instance.SelectedTeam == team
            )
            {
                CameraEffects.instance.SetStretchFactor(lineEnd.magnitude / maxMagnitude);
            }

            lineRenderer.positionCount = 2;

            // The line runs from the puck's origin to lineEnd, both given as local offsets.
            lineRenderer.SetPosition(0, Vector3.zero);
            lineRenderer.SetPosition(1, new Vector3(lineEnd.x, lineEnd.y, 0f));
        }

        selectedMarker.gameObject.SetActive(GetMarkerVisibility());

        // The marker animates on its team's turn even while hidden, since its visibility is set
        // separately above.
        if (GameManager.instance.SelectedTeam == team)
        {
            selectedMarker.Rotate(new Vector3(0f, 0f, 1f), markerRotateSpeed * Time.deltaTime);

            // The angle grows without reset; with an intensity of 0.1, each scale axis swings
            // between the start value minus 0.1 and plus 0.1.
            bounceSinA += Time.deltaTime * markerBounceSpeed;
            Vector3 markerBounce = Vector3.one * Mathf.Sin(bounceSinA) * markerBounceIntensity;
            selectedMarker.localScale = markerStartScale + markerBounce;
        }
    }


    /// <summary>
    /// The marker shows only to the player whose team owns this puck, and only while pucks rest. On
    /// that team's turn, every puck shows it until one is selected, after which only the selected
    /// one does.
    /// </summary>
    bool GetMarkerVisibility()
    {
        if (GameManager.instance.m_isMoving)
            return false;

        if (NetPlayer.localPlayer == null)
            return false;

        if (NetPlayer.localPlayer.myTeam != team)
            return false;

        // Current team
        if (GameManager.instance.SelectedTeam == team)
        {
            // No puck selected at game switch
            // So we gotta show the selectable markers
            if (GameManager.NoPuckSelected)
                return true;

            return isSelected;
        }

        return false;
    }

    void OnSelectedPuckChanged(Puck puck)
    {
        // Every puck receives this event, so only the new puck becomes selected and the rest
        // clear; a null puck clears them all.
        isSelected = puck == this;

        lineRenderer.enabled = isSelected;

        // For the opponents team, hide the line
        if (NetPlayer.localPlayer == null) return;

        if (team != NetPlayer.localPlayer.myTeam)
        {
            // The opponent's line still updates but is drawn with zero width, so it stays
            // invisible.
            lineRenderer.widthMultiplier = 0f;
        }
    }

    void OnTeamChanged(Team team)
    {
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Only puck-against-puck contacts play this sound.
        if (!collision.collider.CompareTag("Puck"))
            return;

        // Avoid double hit
        // We only play audio from one puck aka the one with lowest instanceID
        if (gameObject.GetInstanceID() >= collision.gameObject.GetInstanceID())
            return;

        // Relative velocity seems to contain data of speed before... which is better to get audio cue
        float speed = collision.relativeVelocity.magnitude;
        Debug.Log("Puck collision speed: " + speed);

        float maxSpeedForPuck = 5f;
        // Volume scales linearly up to 5 units per second: speed 2 gives 0.4, speed 0.2 is raised
        // to the 0.1 floor, and speed 8 caps at 1.
        float volume = Mathf.Clamp(speed / maxSpeedForPuck, 0.1f, 1f);

        if (AudioManager.instance != null)
        {
            // The server forwards the volume so clients, a host included, hear the hit once; a
            // client simulating physics does not play it from its own collision too.
            if (!isClient) AudioManager.instance.PlayPuckHit(volume);
            if (isServer) RpcPuckHitAudio(volume);
        }
    }

    [ClientRpc]
    void RpcPuckHitAudio(float vol)
    {
        if (AudioManager.instance != null)
            AudioManager.instance.PlayPuckHit(vol);
    }

    public void Reset(Vector3? position = null, float duration = 0.5f)
    {
        // With no position given, the puck returns to where it stood in Awake.
        var pos = position.GetValueOrDefault(startPosition);

        StartCoroutine(CoroutineReset(pos, duration));
    }

    Coroutine coroutineScheduleReset;
    public void ScheduleReset(Vector3 position, float duration = 0.5f)
    {
        // Only the latest scheduled reset is kept, so an earlier one is stopped first.
        UnscheduleReset();
        coroutineScheduleReset = StartCoroutine(CoroutineScheduleReset(position, duration));
    }

    public void UnscheduleReset()
    {
        if (coroutineScheduleReset != null)
            StopCoroutine(coroutineScheduleReset);
    }

    IEnumerator CoroutineScheduleReset(Vector3 position, float duration)
    {
        // Wait until movement stops
        while (GameManager.isMoving)
            yield return null;

        Debug.Log("Resetting puck", this.gameObject);

        // Push the position 1.25 units further away from the puck
        var offset = position - transform.position;
        // Example: a puck at (0,0,0) with target (2,0,0) gives a unit offset (1,0,0), so the
        // target becomes (3.25,0,0). A target equal to the puck's position normalizes to zero and
        // is not pushed.
        offset = offset.normalized;
        position += offset * 1.25f;

        Reset(position, duration);
    }

    IEnumerator CoroutineReset(Vector3 pos, float duration)
    {
        float t = 0f;
        Vector3 pos1 = transform.position;
        Quaternion rot1 = transform.rotation;

        // Position and rotation are lerped from their starting values, and Lerp clamps the ratio,
        // so the last frame lands exactly on the target. A duration of zero or less skips the loop
        // and leaves the transform untouched.
        while (t < duration)
        {
            t += Time.deltaTime;

            transform.position = Vector3.Lerp(pos1, pos, t / duration);
            // Rotation is always brought back to identity, whatever the target position.
            transform.rotation = Quaternion.Lerp(rot1, Quaternion.identity, t / duration);

            yield return null;
        }
    }
}
