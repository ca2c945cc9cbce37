// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip: prepares over a frame, plays for its clip's length, then reports its end.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; private set; }
        public Texture texture { get; private set; }

        public VideoPlayer() { Animator.s_playing.Add(this); }

        public void Prepare()
        {
            if (isPrepared) return;
            new AsyncOperation(() => { isPrepared = true; texture = new Texture(); prepareCompleted?.Invoke(this); });
        }

        public void Play() { Prepare(); isPlaying = true; }

        public void Stop() { isPlaying = isPrepared = false; time = 0; texture = null; }

        internal void Tick(float dt)
        {
            if (!isPlaying || !isPrepared) return;
            time += dt;
            if (time < (clip?.length ?? 0)) return;
            // Playback always stops at the clip's end here, as Unity's does only when isLooping is
            // off.
            isPlaying = false;
            time = 0;
            loopPointReached?.Invoke(this);
        }
    }
}
