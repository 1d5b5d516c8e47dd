/*
 * Runs goal triggers on the server only. A collider tagged Player that enters reports a score for
 * this goal's team to GameManager. A collider tagged Puck schedules a puck reset at its entry
 * point half a second later, and leaving the trigger first cancels that reset.
 */
using UnityEngine;
using Mirror;

public class Goal : NetworkBehaviour
{
    public Team team;

    void OnTriggerEnter2D(Collider2D collision)
    {

        // Clients also get trigger callbacks, so returning here stops them from scoring or
        // resetting anything.
        if (!isServer) return;

        if (collision.gameObject.CompareTag("Player"))
        {
            Debug.Log($"GOAL! {team}", gameObject);
            Debug.Log(collision.gameObject.GetComponent<Ball>().name);

            // Tell GameManager someone scored
            GameManager.instance.OnGoal(team);
        }
        else if (collision.gameObject.CompareTag("Puck"))
        {
            Debug.Log("Puck goal", gameObject);
            Puck puck = collision.gameObject.GetComponent<Puck>();
            Debug.Log(puck.name);
            // The reset waits 0.5 s, so a puck that leaves the goal within that window is not
            // reset, because OnTriggerExit2D unschedules it.
            puck.ScheduleReset(collision.transform.position, 0.5f);
        }
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        if (!isServer) return;
        if (collision.gameObject.CompareTag("Puck"))
        {
            Debug.Log("Puck exit goal", gameObject);
            Puck puck = collision.gameObject.GetComponent<Puck>();
            Debug.Log(puck.name);
            puck.UnscheduleReset();
        }


    }
}
