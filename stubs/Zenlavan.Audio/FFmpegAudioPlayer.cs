// Stand-in for Zenlavan.Audio.FFmpegAudioPlayer, the tagger's audio renderer (native FFmpeg + XAudio2, not available):
// a player clock with the members the tagger calls; no sound is produced. Play reads the file's duration with ffprobe
// (Debian package ffmpeg) and refuses a file ffprobe cannot read; the file then plays until Stop, or until its duration
// has elapsed (time paused not counted), when the player stops by itself. That stop is raised on the synchronization
// context of the Play call (the UI thread in the tagger), or on a timer thread when there is none.
using System.Diagnostics;
using System.Globalization;

namespace Zenlavan.Audio
{
    public sealed class PlayerEventArgs(string path) : EventArgs
    {
        public string Path { get; } = path;
    }

    public sealed class FFmpegAudioPlayer : IDisposable
    {
        private readonly object gate = new();
        private readonly Stopwatch clock = new();
        private Timer endTimer;
        private TimeSpan duration;
        private SynchronizationContext context;
        private bool paused;
        private bool disposed;

        public event EventHandler<PlayerEventArgs> PlayerStarted;

        public event EventHandler<PlayerEventArgs> PlayerStopped;

        /// <summary>The file being played (paused or not); null when stopped.</summary>
        public string PlayingFile { get; private set; }

        public bool Paused
        {
            get => paused;
            set
            {
                lock (gate)
                {
                    paused = value;
                    if (PlayingFile == null)
                        return;
                    if (paused)
                        clock.Stop();
                    else
                        clock.Start();
                    endTimer.Change(paused ? Timeout.InfiniteTimeSpan : (duration > clock.Elapsed ? duration - clock.Elapsed : TimeSpan.Zero), Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>Stops the file being played, then plays path.</summary>
        public void Play(string path)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            if (!File.Exists(path))
                throw new FileNotFoundException("The file to play does not exist.", path);
            TimeSpan length = Probe(path);

            Stop();
            lock (gate)
            {
                PlayingFile = path;
                paused = false;
                duration = length;
                context = SynchronizationContext.Current;
                clock.Restart();
                // This constructor makes the timer its own state: End knows which play it ends.
                endTimer = new Timer(End);
                endTimer.Change(length, Timeout.InfiniteTimeSpan);
            }
            PlayerStarted?.Invoke(this, new PlayerEventArgs(path));
        }

        public void Stop() => Stop(null);

        private void End(object timer)
        {
            SynchronizationContext target;
            lock (gate)
                target = context;
            if (target != null)
                target.Post(_ => Stop(timer), null);
            else
                Stop(timer);
        }

        /// <summary>Stops the file being played; with timer set, only the play of that timer and only unpaused.</summary>
        private void Stop(object timer)
        {
            string path;
            lock (gate)
            {
                path = PlayingFile;
                if (path == null || timer != null && (timer != endTimer || paused))
                    return;

                endTimer.Dispose();
                endTimer = null;
                clock.Reset();
                PlayingFile = null;
                paused = false;
            }
            PlayerStopped?.Invoke(this, new PlayerEventArgs(path));
        }

        /// <summary>The duration ffprobe reads; a file it cannot read (not audio, damaged) is refused.</summary>
        private static TimeSpan Probe(string path)
        {
            var start = new ProcessStartInfo("ffprobe")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (string argument in new[] { "-v", "error", "-show_entries", "format=duration", "-of", "default=nw=1:nk=1", path })
                start.ArgumentList.Add(argument);

            using Process process = Process.Start(start);
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();

            if (process.ExitCode != 0 || !double.TryParse(output, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds <= 0)
                throw new InvalidDataException($"Cannot play {path}: {(error.Result.Trim().Length != 0 ? error.Result.Trim() : "no duration")}.");
            return TimeSpan.FromSeconds(seconds);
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
