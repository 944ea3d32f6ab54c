/*
 * Plays game sounds through the AudioSource components collected in Awake, finding each one by the
 * name of its clip. It also cuts fixed time ranges out of three source clips to make short variant
 * clips for dice, chip discards and timer expiry. Sounds and music each have their own PlayerPrefs
 * flag, and both default to on. Looping sounds started as music are remembered, so SetMusicState
 * can stop them and start them again later.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundSheduler : MonoBehaviour
{
    private AudioSource [] sources;

    [SerializeField] private AudioSource diceSource;
    [SerializeField] private AudioClip diceClip;

    [SerializeField] private AudioSource chipDiscardSource;
    [SerializeField] private AudioClip chipDiscardClip;

    [SerializeField] private AudioSource timerExpireSource;
    [SerializeField] private AudioClip timerExpireClip;

    [SerializeField] private AudioSource gong;

    /// <summary>
    /// Names of music sounds to restart when music is turned back on. A name is removed only by a
    /// StopSound call that does not ask for playback to continue.
    /// </summary>
    private List<string> loopMusicSounds = new List<string>();

    public const string soundStateKey = "soundsEnabled";
    public const string musicStateKey = "musicEnabled";

    private List<AudioClip> discardClips = new List<AudioClip>();
    private List<AudioClip> diceDropClips = new List<AudioClip>();
    private AudioClip expireClip;

    void Awake()
    {
        // The sources are collected once here. Unity leaves out children that are inactive at this
        // moment, so those children cannot be played by name later.
        sources = GetComponentsInChildren<AudioSource>();
        GenerateSounds();
    }

    void  GenerateSounds()
    {
        if (chipDiscardClip != null)
        {
            // Each pair is a start and stop time in seconds within chipDiscardClip, and each pair
            // becomes one of the five discard variants.
            var discTimings = new float[][]
            {
                new float[] {0,  0.5f},
                new float[] {2.2f, 3},
                new float[] {4.2f, 5},
                new float[] {6.3f, 7},
                new float[] {9.3f, 10},
            };

            foreach (var timing in discTimings)
            {
                discardClips.Add(MakeSubclip(chipDiscardClip, timing[0], timing[1]));
            }
        }

        if (diceClip != null)
        {
            var diceTimings = new float[][]
            {
                new float[] {2.5f, 3.4f},
                new float[] {6, 6.4f},
                new float[] {10.4f, 11},
                new float[] {13.3f, 14.3f},
            };

            foreach (var timing in diceTimings)
            {
                diceDropClips.Add(MakeSubclip(diceClip, timing[0], timing[1]));
            }
        }

        if (timerExpireClip != null)
        {
            // The expiry sound is the seven-second range from 18 s to 25 s of timerExpireClip.
            expireClip = MakeSubclip(timerExpireClip, 18, 25);
        }
    }

    public AudioClip PlayOneShotSound(string soundName, float volume = 1)
    {
        return PlaySound(soundName, volume, false);
    }

    public AudioClip PlayMusicSound(string soundName, float volume = 1)
    {
        return PlaySound(soundName, volume, true);
    }

    public AudioClip PlaySound(string soundName, float volume, bool musicSound)
    {
        foreach (AudioSource source in sources)
        {
            // The first source whose clip name matches is used. Its clip is returned even when
            // playback is held back by the enabled flags.
            if (source.clip.name.Equals(soundName))
            {
                if (musicSound)
                {
                    // The name is recorded before the enabled check, so a music sound requested
                    // while music is off still starts once music is turned on.
                    if (!loopMusicSounds.Contains(soundName)) //For saving state during turn off and on
                    {
                        loopMusicSounds.Add(soundName);
                    }
                }

                source.volume = volume;
                source.loop = musicSound;

                // Music plays only when music is enabled, and one-shot sounds only when sounds are
                // enabled. Volume and looping are set either way.
                if ((musicSound & MusicEnabled()) || (!musicSound && SoundsEnabled()))
                {
                    source.Play();
                }

                return source.clip;
            }
        }

        // If no source matches, an error is logged and null is returned.
        Debug.LogError("Can't find " + soundName + " sound");
        return null;
    }

    public void StopSound(string soundName, bool continueOnSoundEnable = false)
    {
        foreach (AudioSource source in sources)
        {
            if (source.clip.name.Equals(soundName))
            {
                // With continueOnSoundEnable true, as SetMusicState passes, playback stops but the
                // name is kept so the sound can resume. A plain stop forgets the name. Unlike
                // PlaySound, this stops every matching source, not just the first.
                if (!continueOnSoundEnable && loopMusicSounds.Contains(soundName))
                {
                    loopMusicSounds.Remove(soundName); //Can't turn on, after user turn off
                }
                source.Stop();
            }
        }
    }

    public bool SoundsEnabled()
    {
        return PlayerPrefs.GetInt(soundStateKey, 1) == 1;
    }

    public void SetSoundsState(bool enabled)
    {
        PlayerPrefs.SetInt(soundStateKey, enabled ? 1 : 0);
    }

    public bool MusicEnabled()
    {
        return PlayerPrefs.GetInt(musicStateKey, 1) == 1;
    }

    public void SetMusicState(bool enabled)
    {
        // The flag is written first because PlayMusicSound checks MusicEnabled before it plays.
        // Neither branch changes the list length during the loop: stopping keeps names, and
        // playing skips names already listed.
        PlayerPrefs.SetInt(musicStateKey, enabled ? 1 : 0);
        for (int i = 0; i < loopMusicSounds.Count; i++)
        {
            if (enabled)
            {
                PlayMusicSound(loopMusicSounds[i]);
            }
            else
            {
                StopSound(loopMusicSounds[i], true);
            }
        }
    }

    public void PlayDiceDropSound()
    {
        // The integer form of Random.Range excludes its upper bound, so any generated dice variant
        // can be chosen.
        diceSource.clip = diceDropClips[Random.Range(0, diceDropClips.Count)];
        diceSource.Play();
    }

    public void PlayTimerExpireSound()
    {
        timerExpireSource.clip = expireClip;
        timerExpireSource.Play();
    }

    public void StopTimerExpireSound()
    {
        timerExpireSource.Stop();
    }

    public void PlayChipDiscardSound()
    {
        chipDiscardSource.clip = discardClips[Random.Range(0, discardClips.Count)];
        chipDiscardSource.Play();
    }

    public void PlayGong()
    {
        gong.Play();
    }

    /// <summary>
    /// Copies the samples between start and stop seconds into a new one-channel clip at the source
    /// frequency. For example, at 44100 Hz the range 2.5 s to 3.4 s gives 39690 samples, read from
    /// sample 110250 onward.
    /// </summary>
    AudioClip MakeSubclip(AudioClip clip, float start, float stop)
    {
        /* Create a new audio clip */
        int frequency = clip.frequency;
        float timeLength = stop - start;
        int samplesLength = (int)(frequency * timeLength);
        AudioClip newClip = AudioClip.Create(clip.name + "-sub", samplesLength, 1, frequency, false);
        /* Create a temporary buffer for the samples */
        float[] data = new float[samplesLength];
        /* Get the data from the original clip */
        clip.GetData(data, (int)(frequency * start));
        /* Transfer the data to the new clip */
        newClip.SetData(data, 0);
        /* Return the sub clip */
        return newClip;
    }
}
