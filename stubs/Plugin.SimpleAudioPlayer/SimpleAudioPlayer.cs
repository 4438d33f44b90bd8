// Stand-in for Plugin.SimpleAudioPlayer: a silent player that keeps its state. There is no sound
// here, so a sound that does not loop ends as soon as it starts; a looping one plays on until
// paused.
namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Volume { get; set; }
        bool Loop { get; set; }
        bool IsPlaying { get; }

        bool Load(string fileName);
        void Play();
        void Pause();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SilentAudioPlayer();
    }

    class SilentAudioPlayer : ISimpleAudioPlayer
    {
        string _fileName;

        public double Volume { get; set; } = 0.5;
        public bool Loop { get; set; }
        public bool IsPlaying { get; private set; }

        public bool Load(string fileName)
        {
            _fileName = fileName;
            IsPlaying = false;
            return true;
        }

        public void Play()
        {
            IsPlaying = _fileName != null && Loop;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Seek(double position)
        {
            // A silent sound has no length, so every position is its start.
        }
    }
}
