/*
 * Drives play-space music through MasterAudio and an AudioMixer. On enable it queues a random
 * track, different from the last, on both the main and carnivore playlists, silences the carnivore
 * mixer parameter and registers for the playlist-complete custom event so each finished track is
 * replaced by another random one. Volumes are tweened with DOTween through properties that convert
 * between linear volume and the mixer's decibels; a carnivore reveal ducks the music under the
 * carnivore layer, and the end of the game fades into the end track and stops rotation.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Evo;
using UnityEngine;
using UnityEngine.Audio;

public class PlaySpaceMusicSync : MonoBehaviour, ICustomEventReceiver
{
    private const string MUSIC = "PlaySpacePlaylist";
    private const string CARNI = "CarnivorePlaylist";

    private const string MUSIC_SUFFIX = "Music";
    private const string CARNI_SUFFIX = "Carnivore";

    private const string ON_PLAYLIST_COMPLETE = "OnPlaylistComplete";

    public AudioMixer PlaySpaceMixer;

    private readonly string[] TRACKS = new string[]
    {
        "Becoming",
        "Canopy",
        "Nest",
        "Myrmecology"
    };
    private List<AudioEventGroup> _audioEvents = new List<AudioEventGroup>();

    /// <summary>
    /// Static, so it outlives this component being destroyed and re-created; -1 matches no index,
    /// so the first pick is unrestricted.
    /// </summary>
    private static int _lastSong = -1;

    private bool _endGame = false;

    /// <summary>
    /// Carnivore-reveal ducking: down to 0.2 over 0.5 s, hold 1.5, back to 1 over 3, 5 seconds in
    /// all.
    /// </summary>
    private const float MUSIC_FADE_OUT_DURATION = 0.5f;
    private const float MUSIC_FADE_HOLD_DURATION = 1.5f;
    private const float MUSIC_FADE_IN_DURATION = 3.0f;
    private const float MUSIC_FADE_OUT_VOLUME = 0.2f;
    private const float MUSIC_FADE_IN_VOLUME = 1.0f;

    /// <summary>
    /// Carnivore layer: up to 1 over 0.5 s, hold 4, down to 0 over 0.5, also 5 seconds, so both
    /// reveal sequences end together.
    /// </summary>
    private const float CARNI_FADE_IN_DURATION = 0.5f;
    private const float CARNI_FADE_HOLD_DURATION = 4.0f;
    private const float CARNI_FADE_OUT_DURATION = 0.5f;
    private const float CARNI_FADE_IN_VOLUME = 1.0f;
    private const float CARNI_FADE_OUT_VOLUME = 0.0f;

    /// <summary>
    /// End game: music falls to 0 over 4.5 s, holds 1, the end track starts, then it rises to 1
    /// over 0.25, 5.75 seconds in all.
    /// </summary>
    private const float END_FADE_IN_DURATION = 0.25f;
    private const float END_FADE_HOLD_DURATION = 1.0f;
    private const float END_FADE_OUT_DURATION = 4.5f;
    private const float END_FADE_IN_VOLUME = 1.0f;
    private const float END_FADE_OUT_VOLUME = 0.0f;

    private const string END_GAME_MUSIC = "Evolve";

    void OnEnable()
    {
        // Shuffle the track on open so it doesn't always start
        // with the same track
        PlayRandomSong();

        // Prevent carnivore from fading in when loading into Playspace
        // Without this, sometimes the carnivore track will play when
        // the task card opens or when the first round begins
        PlaySpaceMixer.SetFloat(CARNI_SUFFIX, LinearToDB(0f));

        // Listening for the playlist completion custom events to keep the
        // tracks rotation going
        _audioEvents.Add(new AudioEventGroup()
        {
            customEventName = ON_PLAYLIST_COMPLETE
        });

        RegisterReceiver();
    }

    void OnDisable()
    {
        UnregisterReceiver();
    }

    /// <summary>
    /// Reads the exposed mixer parameter in decibels and converts it to linear so DOTween
    /// interpolates on a 0 to 1 scale; -6 dB reads as about 0.5.
    /// </summary>
    private float CarnivoreVolume
        {
            get
            {
                float actualValue;
                PlaySpaceMixer.GetFloat(CARNI_SUFFIX, out actualValue);
                return DBToLinear(actualValue);
            }
            set
            {
                PlaySpaceMixer.SetFloat(CARNI_SUFFIX, LinearToDB(value));
            }
        }

        private float MusicVolume
        {
            get
            {
                float actualValue;
                PlaySpaceMixer.GetFloat(MUSIC_SUFFIX, out actualValue);
                return DBToLinear(actualValue);
            }
            set
            {
                PlaySpaceMixer.SetFloat(MUSIC_SUFFIX, LinearToDB(value));
            }
        }

    /// <summary>
    /// Both sequences start together and run independently; each tween takes its start value from
    /// the current volume when it begins.
    /// </summary>
    public void OnCarnivoreReveal()
    {
        Sequence carnivoreFadeSequence = DOTween.Sequence();
        carnivoreFadeSequence.Append(DOTween.To(() => CarnivoreVolume, x => CarnivoreVolume = x, CARNI_FADE_IN_VOLUME, CARNI_FADE_IN_DURATION));
        carnivoreFadeSequence.AppendInterval(CARNI_FADE_HOLD_DURATION);
        carnivoreFadeSequence.Append(DOTween.To(() => CarnivoreVolume, x => CarnivoreVolume = x, CARNI_FADE_OUT_VOLUME, CARNI_FADE_OUT_DURATION));

        Sequence musicFadeSequence = DOTween.Sequence();
        musicFadeSequence.Append(DOTween.To(() => MusicVolume, x => MusicVolume = x, MUSIC_FADE_OUT_VOLUME, MUSIC_FADE_OUT_DURATION));
        musicFadeSequence.AppendInterval(MUSIC_FADE_HOLD_DURATION);
        musicFadeSequence.Append(DOTween.To(() => MusicVolume, x => MusicVolume = x, MUSIC_FADE_IN_VOLUME, MUSIC_FADE_IN_DURATION));
    }

    /// <summary>
    /// _endGame makes repeat calls return at once; PlayEndGame runs as a callback at the silent
    /// point, after the hold and before the fade-in.
    /// </summary>
    public void OnEndGame()
    {
        if (_endGame)
        {
            return;
        }
        _endGame = true;

        Sequence endFadeSequence = DOTween.Sequence();
        endFadeSequence.Append(DOTween.To(() => MusicVolume, x => MusicVolume = x, END_FADE_OUT_VOLUME, END_FADE_OUT_DURATION));
        endFadeSequence.AppendInterval(END_FADE_HOLD_DURATION);
        endFadeSequence.AppendCallback(PlayEndGame);
        endFadeSequence.Append(DOTween.To(() => MusicVolume, x => MusicVolume = x, END_FADE_IN_VOLUME, END_FADE_IN_DURATION));
    }

        /// <summary>
        /// Int Random.Range excludes its upper bound, so indices run 0 to 3; the loop rerolls until
        /// the pick differs from _lastSong.
        /// </summary>
        private void PlayRandomSong()
        {
            // Make sure the new song is a different one compared to the last song played
            int track;
            do
            {
                track = UnityEngine.Random.Range(0, TRACKS.Length);
            } while (_lastSong == track);
            _lastSong = track;

            // Requeue the playlists to accommodate the new tracks
            MasterAudio.ChangePlaylistByName(MUSIC, TRACKS[track]);
            MasterAudio.ChangePlaylistByName(CARNI, TRACKS[track] + CARNI_SUFFIX);
        }

        private void PlayEndGame()
        {
            MasterAudio.ChangePlaylistByName(MUSIC, END_GAME_MUSIC);
            MasterAudio.StopPlaylist(CARNI);
        }

        public void CheckForIllegalCustomEvents() { }

        /// <summary>
        /// Events are ignored until EvoManager reports the game initialized and once the end game
        /// has begun.
        /// </summary>
        public void ReceiveEvent(string customEventName, Vector3 originPoint)
        {
            if (!EvoManager.Instance.IsGameInitialized || _endGame)
            {
                return;
            }

            if (customEventName.Equals(ON_PLAYLIST_COMPLETE))
            {
                PlayRandomSong();
            }
        }

        public bool SubscribesToEvent(string customEventName)
        {
            return customEventName.Equals(ON_PLAYLIST_COMPLETE);
        }

    public void RegisterReceiver() { MasterAudio.AddCustomEventReceiver(this, transform); }
    public void UnregisterReceiver() { MasterAudio.RemoveCustomEventReceiver(this); }
    public IList<AudioEventGroup> GetAllEvents() { return _audioEvents; }

    /// <summary>
    /// Inverse of LinearToDB: 0 dB gives 1, -20 dB gives 0.1, -80 dB gives 0.0001.
    /// </summary>
    private float DBToLinear(float db)
    {
        return Mathf.Pow(10, db / 20f);
    }

    /// <summary>
    /// Zero and negatives map to -80 dB instead of Log10's negative infinity or NaN; 0.5 gives
    /// about -6.02 dB, and 0 reads back through DBToLinear as 0.0001, not 0.
    /// </summary>
    private float LinearToDB(float linear)
    {
        if (linear > 0)
            return 20 * Mathf.Log10(linear);
        else
            return -80f;
    }

}
