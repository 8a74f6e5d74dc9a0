/*
 * Wraps a native XAudio2 engine and FFmpeg demuxing and decoding contexts behind a disposable
 * player that exposes its state through read-only properties and a PlayerStopped event. The
 * constructor clears every native pointer, sets volume to 1 and the stream index to -1, then
 * starts the engine and registers FFmpeg formats. Stopping cancels a shared
 * CancellationTokenSource and blocks until the feeder task ends. Each release, dispose and
 * finalize path stops an active source voice before shutting the engine down.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlavan.Audio
{
    public partial class AudioPlayer : IDisposable
    {
        private unsafe IXAudio2* pXAudio2;
        private unsafe IXAudio2MasteringVoice* pMasteringVoice;
        private unsafe IXAudio2SourceVoice* pSourceVoice;
        private unsafe AVFormatContext* container;
        private unsafe AVCodecContext* codec_context;
        private unsafe std.ak* buffersToRelease;
        private bool isPaused;
        private bool isMuted;
        private float volume;
        /// <summary>
        /// Set to -1 by the constructor and again after FFmpeg cleanup.
        /// </summary>
        private int audioStream;
        private uint bufferSize;
        private string file;
        private Task voiceFeederTask;
        /// <summary>
        /// Null until playback creates it, and Stop returns at once while it is null.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        private EventHandler playerStopped;

        public event EventHandler PlayerStopped
        {
            // Synchronized locks the instance, so two threads adding at once cannot both read the
            // old delegate and lose one handler in the Combine read-modify-write.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.playerStopped = (EventHandler)Delegate.Combine(this.playerStopped, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.playerStopped = (EventHandler)Delegate.Remove(this.playerStopped, value);
            }
        }

        protected void raise_PlayerStopped(object sender, EventArgs e)
        {
            // Copying to a local means a concurrent remove between the null check and the call
            // cannot leave a null delegate to invoke.
            EventHandler handler = this.playerStopped;
            if (handler != null)
                handler(sender, e);
        }

        public string PlayingFile
        {
            get
            {
                return this.file;
            }
        }

        public float Volume
        {
            get
            {
                return this.volume;
            }
        }

        public bool Muted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.isMuted;
            }
        }

        public bool Paused
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.isPaused;
            }
        }

        private unsafe void Release()
        {
            if (this.pSourceVoice != null)
                this.Stop();
            this.ShutdownAudioEngine();
        }

        private unsafe void CleanUpFFmpegResource()
        {
            // The codec context is closed before the container, and each pointer is nulled after
            // closing so a second call skips it.
            AVCodecContext* avCodecContextPtr = this.codec_context;
            if (avCodecContextPtr != null)
            {
                Module1.avcodec_close(avCodecContextPtr);
                this.codec_context = null;
            }
            AVFormatContext* avFormatContextPtr = this.container;
            if (avFormatContextPtr != null)
            {
                Module1.av_close_input_file(avFormatContextPtr);
                this.container = null;
            }
            this.audioStream = -1;
        }

        /// <summary>
        /// The finished feeder task is taken as a parameter so the method fits an
        /// Action&lt;Task&gt; continuation; the event's sender is this player.
        /// </summary>
        private void RaiseStoppedEvent(Task feeder)
        {
            EventArgs e = EventArgs.Empty;
            EventHandler handler = this.playerStopped;
            if (handler == null)
                return;
            handler(this, e);
        }

        private unsafe void ReleaseOnDispose()
        {
            if (this.pSourceVoice != null)
                this.Stop();
            this.ShutdownAudioEngine();
        }

        public unsafe AudioPlayer()
        {
            this.pXAudio2 = null;
            this.pMasteringVoice = null;
            this.pSourceVoice = null;
            this.container = null;
            this.codec_context = null;
            this.volume = 1f;
            this.audioStream = -1;
            // The audio engine starts before FFmpeg registers its formats and codecs.
            this.InitializeAudioEngine();
            Module1.av_register_all();
        }

        private unsafe void ReleaseOnFinalize()
        {
            if (this.pSourceVoice != null)
                this.Stop();
            this.ShutdownAudioEngine();
        }

        public void Stop()
        {
            CancellationTokenSource cancellationTokenSource = this.cancellationToken;
            if (cancellationTokenSource == null)
                return;
            cancellationTokenSource.Cancel();
            // Blocks until the feeder task ends after seeing cancellation; if that task faulted,
            // Wait rethrows its exception as an AggregateException.
            this.voiceFeederTask.Wait();
        }

        [HandleProcessCorruptedStateExceptions]
        protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches do the same work: stop a live source voice so feeding ends, then shut
            // the engine down.
            if (disposing)
            {
                if (this.pSourceVoice != null)
                    this.Stop();
                this.ShutdownAudioEngine();
            }
            else
            {
                if (this.pSourceVoice != null)
                    this.Stop();
                this.ShutdownAudioEngine();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Native resources are already released here, so the finalizer would only repeat that
            // work.
            GC.SuppressFinalize(this);
        }
    }
}
