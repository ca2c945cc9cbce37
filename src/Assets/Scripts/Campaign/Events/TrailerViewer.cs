/*
 * Plays a trailer video once the video is prepared and the MasterAudio trailer playlist reports
 * that its song has started. Start begins both loads. OnVideoPrepared and ReceiveEvent each set
 * their flag and call ReadyCheck, which starts the video and voice-over once both flags are set.
 * Skipping or reaching the end calls ClosePlayer, which stops playback, fades the shade, disables
 * the object and tells Parent the trailer is done.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;
using UnityEngine.UI;

public class TrailerViewer : MonoBehaviour, ICustomEventReceiver
{
    public VideoPlayer VideoPlayer;
    public AudioMixer MenuMixer;
    public RawImage VideoViewer;
    public Image Shade;
    
    [HideInInspector] public CampaignMapInteractions Parent;

    /// <summary>
    /// Both must be true before ReadyCheck plays anything; they may arrive in either order.
    /// </summary>
    private bool _videoLoaded;
    private bool _audioLoaded;
    /// <summary>
    /// Set by the first ClosePlayer call, so skip and end-of-video cannot both notify Parent.
    /// </summary>
    private bool _finished;

    private const float FADE_DURATION = 1f;
    private const string MUSIC_CHANNEL = "Music";
    private const string PLAYLIST = "MainMenuPlaylist";
    private const string ON_SONG_STARTED = "OnSongStarted";
    private const string TRAILER_MUSIC = "Trailer";
    private const string TRAILER_VO = "Trailer VO";

    List<AudioEventGroup> _audioEvents = new List<AudioEventGroup>();

    /// <summary>
    /// The mixer parameter is in decibels; this property exposes it as a linear gain using the
    /// conversions below.
    /// </summary>
    private float TrailerVolume
    {
        get
        {
            MenuMixer.GetFloat(MUSIC_CHANNEL, out var x);
            return DBToLinear(x);
        }
        set { MenuMixer.SetFloat(MUSIC_CHANNEL, LinearToDB(value)); }
    }

    private void Awake()
    {
        VideoPlayer.prepareCompleted += OnVideoPrepared;
        VideoPlayer.loopPointReached += OnLoopPointReached;

        // Stays black until ReadyCheck turns it white, so nothing shows before playback starts.
        VideoViewer.color = Color.black;
    }

    private void Start()
    {
        VideoPlayer.Prepare();
        
        MasterAudio.ChangePlaylistByName(PLAYLIST, TRAILER_MUSIC, true);
    }

    private void OnEnable()
    {
        // Declares the song-started event this receiver listens for; GetAllEvents hands this list
        // to MasterAudio.
        _audioEvents.Add(new AudioEventGroup { customEventName = ON_SONG_STARTED});
        RegisterReceiver();
    }

    private void OnDisable()
    {
        UnregisterReceiver();
    }

    public void OnSkipVideo()
    {
        ClosePlayer();
    }

    public void OnVideoPrepared(VideoPlayer source)
    {
        _videoLoaded = true;
        ReadyCheck();
    }

    public void OnLoopPointReached(VideoPlayer source)
    {
        ClosePlayer();
    }

    public void ClosePlayer()
    {
        if (!_finished)
        {
            _finished = true;
            VideoPlayer.Stop();
            MasterAudio.StopAllOfSound(TRAILER_VO);
            VideoViewer.enabled = false;
            // The shade fades to clear over FADE_DURATION seconds, and the object is deactivated
            // only when the tween completes; Parent is told right away, before the fade ends.
            Shade.DOColor(Color.clear,FADE_DURATION).OnComplete(()=>gameObject.SetActive(false));
            Parent.OnTrailerComplete();
        }
    }

    public void ReadyCheck()
    {
        if (_videoLoaded && _audioLoaded)
        {
            // White tint lets the RawImage show the video texture unchanged.
            VideoViewer.color = Color.white;
            VideoViewer.texture = VideoPlayer.texture;
            VideoPlayer.Play();
            MasterAudio.PlaySoundAndForget(TRAILER_VO);
        }

    }

    public void CheckForIllegalCustomEvents()
    {

    }

    public void ReceiveEvent(string customEventName, Vector3 originPoint)
    {
        // The !_audioLoaded check keeps later song starts in the playlist from calling ReadyCheck
        // again.
        if (!_audioLoaded && customEventName.Equals(ON_SONG_STARTED))
        {
            _audioLoaded = true;
            ReadyCheck();
        }
    }

    public bool SubscribesToEvent(string customEventName)
    {
        return customEventName.Equals(ON_SONG_STARTED);
    }

    public void RegisterReceiver()
    {
        MasterAudio.AddCustomEventReceiver(this, transform);
    }

    public void UnregisterReceiver()
    {
        MasterAudio.RemoveCustomEventReceiver(this);
    }

    public IList<AudioEventGroup> GetAllEvents()
    {
        return _audioEvents;
    }

    /// <summary>
    /// Inverse of LinearToDB: e.g. -20 dB gives 10^(-1) = 0.1, and 0 dB gives 1.
    /// </summary>
    private float DBToLinear(float db)
    {
        return Mathf.Pow(10, db / 20f);
    }

    private float LinearToDB(float linear)
    {
        // Log10 of zero or a negative value is undefined, so those inputs map to the -80 dB floor;
        // e.g. 0.5 gives about -6.02 dB.
        if (linear > 0f)
        { 
            return 20f * Mathf.Log10(linear);
        }
        return -80f;
    }
}
