/*
 * Serializable holder for player count limits and a waiting time.
 */
using UnityEngine;

[System.Serializable]
public class CupidSettings
{
    public int minimum_players;
    public int maximum_players;
    public int waiting_time;
}
