/*
 * Keeps a networked 2D ball from sticking to walls and drives its audio. Every instance finds the
 * nearest Goal each frame and tells AudioManager whether the ball is within nearGoalThreshold.
 * Only the server refreshes the four touching flags with short axis-aligned linecasts.
 * OnCollisionEnter2D reads those flags to push the ball away from each touched wall, and plays a
 * hit sound scaled by impact speed for walls and pucks. Reset eases the ball back to the position
 * captured in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Ball : NetworkBehaviour
{
    [HideInInspector] public Rigidbody2D rb;
    private Vector3 startPosition;
    public LayerMask wallLayerMask;

    public float wallDetectionLength = 0.5f;
    public float wallStuckFixForce = 1f;
    public float maxWallStuckVelocity = 5f;
    public float nearGoalThreshold = 2.5f;
    public float distToGoal;

    public bool touchingB;
    public bool touchingL;
    public bool touchingR;
    public bool touchingT;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Captured once here, so Reset returns the ball to where it sat when it woke.
        startPosition = transform.position;
    }

    public void Reset(float duration)
    {
        StartCoroutine(CoroutineReset(duration));
    }

    IEnumerator CoroutineReset(float duration)
    {
        float t = 0f;
        Vector3 pos1 = transform.position;
        Quaternion rot1 = transform.rotation;
        // Lerp clamps t / duration to 1, so the frame that overshoots still lands exactly on
        // startPosition and identity. A duration of zero or less skips the loop and moves nothing.
        // The rigidbody's velocity is left unchanged.
        while (t < duration)
        {
            t += Time.deltaTime;
            transform.position = Vector3.Lerp(pos1, startPosition, t / duration);
            transform.rotation = Quaternion.Lerp(rot1, Quaternion.identity, t / duration);
            yield return null;
        }
    }

    void Update()
    {
        CheckNearGoal();

        if (!isServer) return;

        WallDetection();
    }

    private void CheckNearGoal()
    {
        Goal[] goals = FindObjectsByType<Goal>(FindObjectsSortMode.None);
        // With no Goal in the scene this stays float.MaxValue, so the ball never counts as near a
        // goal.
        float nearest = float.MaxValue;
        foreach(var g in goals)
        {
            float d = Vector3.Distance(transform.position, g.transform.position);
            if (d < nearest)
                nearest = d;
        }

        distToGoal = nearest;
        AudioManager.instance.SetIsBallNearGoal(distToGoal < nearGoalThreshold);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        float relativeVelocity = collision.relativeVelocity.magnitude;

        // Slower balls get a stronger push: at speed 2 with maxWallStuckVelocity 5 this is 1 - 0.4
        // = 0.6, and at speed 5 or more it is 0.
        float velocityOppositeToWall = 1f - Mathf.Clamp01(rb.linearVelocity.magnitude / maxWallStuckVelocity);

        int wallsTouched = 0;
        if (touchingB) wallsTouched++;
        if (touchingT) wallsTouched++;
        if (touchingL) wallsTouched++;
        if (touchingR) wallsTouched++;

        // Scaling by the count strengthens the push in corners. Two walls turn 0.6 into 1.2, so
        // with relativeVelocity 3 and wallStuckFixForce 1, each touched wall adds a push of 3.6
        // away from it.
        velocityOppositeToWall *= wallsTouched;

        if (touchingR)
        {
            rb.AddForce(Vector3.left * relativeVelocity * wallStuckFixForce * velocityOppositeToWall);
        }
        if (touchingL)
        {
            rb.AddForce(Vector3.right * relativeVelocity * wallStuckFixForce * velocityOppositeToWall);
        }
        if (touchingT)
        {
            rb.AddForce(Vector3.down * relativeVelocity * wallStuckFixForce * velocityOppositeToWall);
        }
        if (touchingB)
        {
            rb.AddForce(Vector3.up * relativeVelocity * wallStuckFixForce * velocityOppositeToWall);
        }

        float maxVelocity = 5f;
        // An impact speed of 3 gives volume 0.6, and 5 or faster plays at full volume.
        float volume = Mathf.Clamp01(relativeVelocity / maxVelocity);

        // Clients, a host included, hear the hit through the RPC.
        if (collision.collider.CompareTag("wall"))
        {
            // A server without a local client never receives the RPC, so it plays the sound
            // itself.
            if (!isClient) AudioManager.instance.PlayWallHit(volume);
            RpcWallHitAudio(volume);
        }
        else if (collision.collider.CompareTag("Puck"))
        {
            if (!isClient) AudioManager.instance.PlayBallHit(volume);
            RpcBallHitAudio(volume);
        }


    }

    [ClientRpc]
    private void RpcWallHitAudio(float vol)
    {
        AudioManager.instance.PlayWallHit(vol);
    }
    [ClientRpc]
    private void RpcBallHitAudio(float vol)
    {
        AudioManager.instance.PlayBallHit(vol);
    }

    void WallDetection()
    {
        Vector3 origin = transform.position;

        RaycastHit2D hitL = Physics2D.Linecast(origin, origin + Vector3.left * wallDetectionLength, wallLayerMask);
        touchingL = hitL.collider != null;

        RaycastHit2D hitR = Physics2D.Linecast(origin, origin + Vector3.right * wallDetectionLength, wallLayerMask);
        touchingR = hitR.collider != null;

        RaycastHit2D hitT = Physics2D.Linecast(origin, origin + Vector3.up * wallDetectionLength, wallLayerMask);
        touchingT = hitT.collider != null;

        RaycastHit2D hitB = Physics2D.Linecast(origin, origin + Vector3.down * wallDetectionLength, wallLayerMask);
        touchingB = hitB.collider != null;
    }

    void OnDrawGizmos()
    {
        // Red marks a direction whose flag is set, green a clear one.
        Gizmos.color = touchingL ? Color.red : Color.green;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.left * wallDetectionLength);

        Gizmos.color = touchingR ? Color.red : Color.green;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.right * wallDetectionLength);

        Gizmos.color = touchingT ? Color.red : Color.green;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * wallDetectionLength);

        Gizmos.color = touchingB ? Color.red : Color.green;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.down * wallDetectionLength);
    }
}
