// Stand-in for Zenlavan.Audio.FFmpegAudioPlayer, the tagger's audio renderer (native FFmpeg + XAudio2, not available):
// a plain player state with the members the tagger calls. It checks that the file exists, then reports the file as
// playing, paused or stopped with the same events; no sound is produced.
namespace Zenlavan.Audio
{
    public sealed class PlayerEventArgs(string path) : EventArgs
    {
        public string Path { get; } = path;
    }

    public sealed class FFmpegAudioPlayer : IDisposable
    {
        private bool disposed;

        public event EventHandler<PlayerEventArgs> PlayerStarted;

        public event EventHandler<PlayerEventArgs> PlayerStopped;

        /// <summary>The file being played (paused or not); null when stopped.</summary>
        public string PlayingFile { get; private set; }

        public bool Paused { get; set; }

        /// <summary>Stops the file being played, then plays path.</summary>
        public void Play(string path)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            if (!File.Exists(path))
                throw new FileNotFoundException("The file to play does not exist.", path);

            Stop();
            PlayingFile = path;
            Paused = false;
            PlayerStarted?.Invoke(this, new PlayerEventArgs(path));
        }

        public void Stop()
        {
            string path = PlayingFile;
            if (path == null)
                return;

            PlayingFile = null;
            Paused = false;
            PlayerStopped?.Invoke(this, new PlayerEventArgs(path));
        }

        public void Dispose()
        {
            if (disposed)
                return;
            Stop();
            disposed = true;
        }
    }
}
