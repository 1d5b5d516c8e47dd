/*
 * Holds the project's music tracks, per-event arrays of sound-effect clips and three scene names
 * in one asset made from the asset menu. It only stores data, so other code reads these fields
 * directly.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioDirectory", menuName = "Scriptable Objects/AudioDirectory")]
public class AudioDirectory : ScriptableObject
{
    [Header("Music")]
    public AudioClip introMusic;
    public AudioClip menuMusic;
    public AudioClip gameMusic;

    /// <summary>
    /// Two headers stack here, so the SFX and Ball labels both appear above ballHits in the
    /// inspector.
    /// </summary>
    [Header("SFX")]
    [Header("Ball")]
    public AudioClip[] ballHits;
    public AudioClip[] puckHits;
    public AudioClip[] wallHits;
    public AudioClip[] ballHitNet;

    [Header("Game")]
    public AudioClip[] timerBeep;
    public AudioClip[] matchMakingBeep;
    public AudioClip[] matchFound;


    [Header("Referee")]
    public AudioClip[] refereeGoal;
    public AudioClip[] refereeWhistle;

    [Header("Crowd")]
    public AudioClip[] crowdAmbientNoise;
    public AudioClip[] crowdAmbientNoiseNearGoal;
    public AudioClip[] crowdCheering;
    public AudioClip[] crowdNoiseMatchStart;

    [Header("Scenes")]
    public string introSceneName = "Intro";
    public string menuSceneName = "MainMenu";
    public string gameSceneName = "Game";
}
