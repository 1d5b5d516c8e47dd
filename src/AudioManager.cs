using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the game's effects and crowd ambience from the clips of the AudioDirectory. Kept across
/// scenes; a later copy destroys its whole game object.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public AudioDirectory audioDirectory;

    private AudioSource sfxSource;
    private AudioSource crowdSource;
    private bool isBallNearGoal;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        sfxSource = gameObject.AddComponent<AudioSource>();
        crowdSource = gameObject.AddComponent<AudioSource>();
        crowdSource.loop = true;
    }

    /// <summary>
    /// Normal is the only crowd noise there is: the ambience starts.
    /// </summary>
    public void SetCrowdNoiseType(CrowdNoiseType type)
    {
        PlayCrowd();
    }

    /// <summary>
    /// The crowd ambience switches between the normal and the near-goal clips when this changes.
    /// </summary>
    public void SetIsBallNearGoal(bool isNear)
    {
        if (isBallNearGoal == isNear)
            return;
        isBallNearGoal = isNear;
        PlayCrowd();
    }

    private void PlayCrowd()
    {
        crowdSource.clip = RandomClip(isBallNearGoal ? audioDirectory.crowdAmbientNoiseNearGoal : audioDirectory.crowdAmbientNoise);
        crowdSource.Play();
    }

    public void PlayTimerBeep() => PlayRandom(audioDirectory.timerBeep);

    public void PlayRefereeWhistle() => PlayRandom(audioDirectory.refereeWhistle);

    public void PlayWallHit(float volume) => PlayRandom(audioDirectory.wallHits, volume);

    public void PlayBallHit(float volume) => PlayRandom(audioDirectory.ballHits, volume);

    public void PlayPuckHit(float volume) => PlayRandom(audioDirectory.puckHits, volume);

    public void PlayGoalScoredSfxSequence()
    {
        StartCoroutine(CoroutineGoalScoredSfx());
    }

    IEnumerator CoroutineGoalScoredSfx()
    {
        PlayRandom(audioDirectory.refereeGoal);
        // The crowd cheers a second after the referee.
        yield return new WaitForSeconds(1f);
        PlayRandom(audioDirectory.crowdCheering);
    }

    private void PlayRandom(AudioClip[] clips, float volume = 1f)
    {
        AudioClip clip = RandomClip(clips);
        if (clip != null)
            sfxSource.PlayOneShot(clip, volume);
    }

    private static AudioClip RandomClip(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
            return null;
        return clips[Random.Range(0, clips.Length)];
    }
}
