namespace ManagedSetupUI.Audio
{
    using System;
    using System.IO;
    using System.Media;
    using System.Threading;

    /// <summary>
    /// Interface to progress tick manager.
    /// </summary>
    internal interface IProgressTickManager
    {
        #region Methods

        /// <summary>
        /// Begins playing progress ticks.
        /// </summary>
        /// <param name="msInterval">Millisecond interval between the beginning of each tick.</param>
        void BeginPlayingProgressTicks(int msInterval);

        /// <summary>
        /// Stops playing progress ticks.
        /// </summary>
        void StopPlayingProgressTicks();

        #endregion
    }

    /// <summary>
    /// Defines members of ProgressTickManager.
    /// </summary>
    internal class ProgressTickManager : IProgressTickManager
    {
        #region Fields

        /// <summary>
        /// Combined with whatever directory is supplied, so the wave file must sit directly in that
        /// directory under this exact name.
        /// </summary>
        private const string ProgressTickAudioFileName = "heartbeat.wav";
        /// <summary>
        /// Created in Initialize and cleared in Uninitialize.
        /// </summary>
        private object m_lock;
        /// <summary>
        /// Auto-reset, so one Set releases a single wait on the tick thread and then rearms itself.
        /// </summary>
        private AutoResetEvent m_exitThreadEvent;
        /// <summary>
        /// Non-null only while a tick thread has been started and not yet stopped;
        /// BeginPlayingProgressTicks uses it to refuse a second thread.
        /// </summary>
        private Thread m_thread;
        private int m_msTickInterval;
        private string m_audioFilePath;
        private bool m_isInitialized;

        // Logging
        private IMTAInterfaceQueueLogging m_mtaInterfaceQueueLogging;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the Progress Tick Manager.
        /// </summary>
        /// <param name="mtaInterfaceQueueLogging">Managed interface on a queue object to enable or disable logging in this class.</param>
        /// <param name="audioFileDirectory">Directory to waveform audio file.</param>
        public void Initialize(IMTAInterfaceQueueLogging mtaInterfaceQueueLogging, string audioFileDirectory)
        {
            this.m_mtaInterfaceQueueLogging = mtaInterfaceQueueLogging;
            try
            {
                // A null directory, or one holding invalid path characters, throws here, and the
                // catch below then leaves the manager uninitialized.
                this.m_audioFilePath = Path.Combine(audioFileDirectory, ProgressTickAudioFileName);
                this.m_lock = new object();
                if (this.m_exitThreadEvent != null)
                {
                    this.m_exitThreadEvent.Dispose();
                }
                this.m_exitThreadEvent = new AutoResetEvent(false);
            }
            catch (System.Exception e)
            {
                try
                {
                    // Logging is attempted only after the logger is stored, and its own failures
                    // are swallowed so that Initialize never throws.
                    this.m_mtaInterfaceQueueLogging.LogError(string.Format(
                        "Exception occurred while initializing progress tick audio. Ignoring the Exception. {0}, {1}",
                        e.ToString(),
                        e.StackTrace));
                }
                catch (System.Exception)
                {
                }

                // The early return skips setting the initialized flag, so any later Begin call is
                // ignored and only logged.
                return;
            }

            // Set only after every field above has been assigned, so Begin never sees a half-built
            // state.
            this.m_isInitialized = true;
        }

        /// <summary>
        /// Uninitializes the progress tick manager.
        /// </summary>
        public void Uninitialize()
        {
            // The thread must be stopped before the event and path are cleared, because it waits
            // on the event and plays the file at that path.
            this.StopPlayingProgressTicks();

            this.m_audioFilePath = string.Empty;
            this.m_lock = null;
            if (this.m_exitThreadEvent != null)
            {
                this.m_exitThreadEvent.Dispose();
                this.m_exitThreadEvent = null;
            }

            // Release callback interfaces
            if (this.m_mtaInterfaceQueueLogging != null)
            {
                this.m_mtaInterfaceQueueLogging = null;
            }

            // After this, Begin is refused until Initialize runs again.
            this.m_isInitialized = false;
        }

        /// <summary>
        /// Begins playing progress ticks.
        /// </summary>
        /// <param name="msInterval">Millisecond interval between the beginning of each tick.</param>
        public void BeginPlayingProgressTicks(int msInterval)
        {
            if (!this.m_isInitialized)
            {
                try
                {
                    // The logger may be null if Initialize was never called; the swallowed
                    // exception keeps this path silent then.
                    this.m_mtaInterfaceQueueLogging.LogError("Progress Tick Manager not initialized. Ignoring the BeginPlayingProgressTicks function call.");
                }
                catch (System.Exception)
                {
                }

                return;
            }

            // Progress tick thread is already running, so don't do anything.
            if (this.m_thread != null)
            {
                // A second call while ticking neither restarts the thread nor changes the
                // interval.
                return;
            }

            try
            {
                // The interval is read by the new thread in every wait. Zero makes each wait time
                // out at once, so Play is called repeatedly without pause, and Timeout.Infinite
                // (-1) plays the tick only once.
                this.m_msTickInterval = msInterval;
                this.m_thread = new Thread(this.ThreadProc);
                // The tick thread runs in a single-threaded apartment, set before Start because
                // the apartment state cannot change once the thread is running.
                this.m_thread.SetApartmentState(ApartmentState.STA);
                this.m_thread.Start();
            }
            catch (System.Exception e)
            {
                try
                {
                    this.m_mtaInterfaceQueueLogging.LogError(string.Format(
                        "Exception occurred while beginning to play progress ticks. Ignoring the Exception. {0}, {1}",
                        e.ToString(),
                        e.StackTrace));
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stops playing progress ticks.
        /// </summary>
        public void StopPlayingProgressTicks()
        {
            if (this.m_thread != null)
            {
                try
                {
                    this.m_exitThreadEvent.Set();
                    // The join waits at most 5000 ms. If the thread has not ended by then, the
                    // field is still cleared below and a later Begin may start a second thread.
                    if (this.m_thread.Join(5000))
                    {
                        // A thread that had already ended (e.g. the file failed to load) left the
                        // signal set; clear it so the next thread does not stop after one tick.
                        this.m_exitThreadEvent.Reset();
                    }
                }
                catch (System.Exception e)
                {
                    try
                    {
                        this.m_mtaInterfaceQueueLogging.LogError(string.Format(
                            "Exception occurred while stopping progress ticks. Ignoring the Exception. {0}, {1}",
                            e.ToString(),
                            e.StackTrace));
                    }
                    catch (System.Exception)
                    {
                    }
                }
                finally
                {
                    // Clearing the field in finally lets Begin start a fresh thread even if
                    // signalling or joining threw.
                    this.m_thread = null;
                }
            }
        }

        /// <summary>
        /// Sets the direclty containing the audio file.
        /// </summary>
        /// <param name="audioFileDirectory">Directory containting audio file.</param>
        public void SetAudioFileDirectory(string audioFileDirectory)
        {
            // If there's a thread that's currently playing progress ticks, stop it.
            this.StopPlayingProgressTicks();

            // Update the audio directory.
            this.m_audioFilePath = Path.Combine(audioFileDirectory, ProgressTickAudioFileName);
        }

        /// <summary>
        /// Function which loads and plays the tick audio file.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                WaitHandle[] waitObjects = new WaitHandle[] { this.m_exitThreadEvent };
                bool exitMyThread = false;

                using SoundPlayer player = new SoundPlayer();
                // The path is read once at thread start, so a later SetAudioFileDirectory affects
                // only the next thread; it stops the current one first.
                player.SoundLocation = this.m_audioFilePath;
                // Load is synchronous, so a missing or invalid file throws here before any tick
                // plays, and the thread ends through the catch below.
                player.Load();
                // The first tick plays at once, and later ticks follow each interval.
                player.Play();

                while (!exitMyThread)
                {
                    // A timeout means no stop was requested, so another tick plays. Any signal,
                    // which is index 0, ends the loop.
                    if (WaitHandle.WaitAny(waitObjects, this.m_msTickInterval) == WaitHandle.WaitTimeout)
                    {
                        player.Play();
                    }
                    else
                    {
                        exitMyThread = true;
                    }
                }

                // Cuts off a tick that is still sounding, so no tick plays after a stop.
                player.Stop();
            }
            catch (System.Exception e)
            {
                try
                {
                    // All exceptions on this thread are logged and swallowed, because an unhandled
                    // exception on a background thread would end the process.
                    this.m_mtaInterfaceQueueLogging.LogError(string.Format(
                        "Exception occurred while playing progress ticks. Ignoring the Exception. {0}, {1}",
                        e.ToString(),
                        e.StackTrace));
                }
                catch (System.Exception)
                {
                }
            }
        }

        #endregion
    }
}
