namespace ManagedSetupUI.Audio
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Reflection;
    using System.Speech.Synthesis;

    /// <summary>
    /// Represents a singleton object that plays audio for an MTA object.
    /// </summary>
    public class AudioManager : IDisposable, IProgressTickManager
    {
        /// <summary>
        /// These names address internal System.Speech types and members by reflection; if the
        /// framework renames them, injection logs an error and voices fall back to those SAPI
        /// already lists.
        /// </summary>
        private const string ObjectTokenCategoryTypeName = "System.Speech.Internal.ObjectTokens.ObjectTokenCategory";
        private const string VoiceInfoTypeName = "System.Speech.Synthesis.VoiceInfo";
        private const string InstalledVoiceTypeName = "System.Speech.Synthesis.InstalledVoice";
        private const string VoiceSynthesizerPropertyName = "VoiceSynthesizer";
        private const string InstalledVoicesFieldName = "_installedVoices";
        private const string OneCoreVoicesKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech_OneCore\Voices";

        /// <summary>
        /// Helps to play audio ticks.
        /// </summary>
        private ProgressTickManager m_progressTickManager;

        /// <summary>
        /// Plays the self-voicing clips and texts of the dialogs.
        /// </summary>
        private SelfVoicingManager m_selfVoicingManager = new SelfVoicingManager();

        /// <summary>
        /// Helps to play SAPI audio.
        /// </summary>
        private SpeechSynthesizer m_synthesizer;

        /// <summary>
        /// Allows for logging.
        /// </summary>
        private IMTAInterfaceQueueLogging m_mtaInterfaceQueueLogging;

        /// <summary>
        /// Holds whether we're in the process of playing progress ticks.
        /// </summary>
        private bool m_isPlayingProgressTicks;

        /// <summary>
        /// Whether this object has been initialized.
        /// </summary>
        private bool m_isInitialized;

        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="mtaInterfaceQueueLogging">For logging.</param>
        /// <param name="audioFilesDirectory">Audio file directory.</param>
        public void Initialize(IMTAInterfaceQueueLogging mtaInterfaceQueueLogging, string audioFilesDirectory)
        {
            m_mtaInterfaceQueueLogging = mtaInterfaceQueueLogging;

            m_selfVoicingManager.Initialize(mtaInterfaceQueueLogging, audioFilesDirectory);

            try
            {
                //Initialize the ProgressTickManager
                m_progressTickManager = new ProgressTickManager();

                //Initializes a SpeechSynthesizer, releasing one left by an earlier Initialize
                if (m_synthesizer != null)
                {
                    m_synthesizer.Dispose();
                }
                m_synthesizer = new SpeechSynthesizer();

                //Make sure audio plays through the default audio device.  It seems we see a lot of cases of people having
                //their audio mixer headed to the phone.
                m_synthesizer.SetOutputToDefaultAudioDevice();

                // Ensure OneCore voices are loadable for SAPI in system context
                // This works around a problem in the .NET framework related to (at least) the cases:
                // 1. Your UI is running in system context
                // 2. You invoked one of the SpeechSynthesizer.*Async functions from a non-MTA thread.
                InjectOneCoreVoices(m_synthesizer);
            }
            catch (Exception exception)
            {
                // Unable to create either the SAPI voice or progress tick manager
                try
                {
                    mtaInterfaceQueueLogging.LogError(string.Format(
                        "Exception occurred while creating self voicing manager and progress tick manager. Ignoring the Exception. {0}, {1}",
                        exception, exception.StackTrace));
                }
                catch (Exception)
                {
                    //Could not log the failure
                }

                // On failure m_isInitialized stays false, so every later call logs and does
                // nothing instead of touching null members.
                return;
            }

            //Initialize the ProgressTickManager
            m_progressTickManager.Initialize(mtaInterfaceQueueLogging, audioFilesDirectory);

            m_isInitialized = true;
        }

        /// <summary>
        /// Uninitializes this object
        /// </summary>
        public void Uninitialize()
        {
            //Uninitialize the ProgressTickManager
            if (m_progressTickManager != null)
            {
                m_progressTickManager.Uninitialize();
                m_progressTickManager = null;
            }

            m_selfVoicingManager.Uninitialize();

            m_mtaInterfaceQueueLogging = null;

            // Release the synthesizer; Dispose and a later Initialize find it null.
            if (m_synthesizer != null)
            {
                m_synthesizer.Dispose();
                m_synthesizer = null;
            }
            m_isInitialized = false;
        }

        /// <summary>
        /// Stops playing any progress ticks and SAPI audio
        /// </summary>
        public void StopAllAudio()
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    // Logging can fail when the logger was never set (Uninitialize clears it), so
                    // the call is wrapped and failures are ignored.
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the StopAllAudio function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            //StopAllAudio
            m_isPlayingProgressTicks = false;
            m_progressTickManager.StopPlayingProgressTicks();
            StopPlayingAllSAPIAudio();
        }

        /// <summary>
        /// Whether this object is playing progress ticks.
        /// </summary>
        /// <returns>Whether this object is playing progress ticks.</returns>
        public bool IsPlayingProgressTicks()
        {
            return m_isPlayingProgressTicks;
        }

        /// <summary>
        /// Starts playing progress ticks at the specified interval.
        /// </summary>
        /// <param name="msInterval">Interval between ticks.</param>
        public void BeginPlayingProgressTicks(int msInterval)
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the BeginPlayingProgressTicks function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            // The flag is set before the call, so it reads true even if starting the ticks fails.
            m_isPlayingProgressTicks = true;

            m_progressTickManager.BeginPlayingProgressTicks(msInterval);
        }

        /// <summary>
        /// Stops playing progress ticks.
        /// </summary>
        public void StopPlayingProgressTicks()
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the StopPlayingProgressTicks function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            m_isPlayingProgressTicks = false;

            m_progressTickManager.StopPlayingProgressTicks();
        }

        /// <summary>
        /// Sets the audio file directory of the ProgressTickManager.
        /// </summary>
        /// <param name="audioFileDirectory">New directory.</param>
        public void SetAudioFileDirectory(string audioFileDirectory)
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the SetAudioFileDirectory function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            m_progressTickManager.SetAudioFileDirectory(audioFileDirectory);
            m_selfVoicingManager.SetAudioFileDirectory(audioFileDirectory);
        }

        /// <summary>
        /// Raised when self-voicing should start or stop speaking, as a screen reader stops or
        /// starts.
        /// </summary>
        public event SelfVoicingManager.ShouldSpeakStateHandler SelfVoicingShouldSpeakStateChangedEvent
        {
            add { m_selfVoicingManager.ShouldSpeakStateChangedEvent += value; }
            remove { m_selfVoicingManager.ShouldSpeakStateChangedEvent -= value; }
        }

        /// <summary>
        /// Queues self-voicing jobs to be spoken in order.
        /// </summary>
        /// <param name="selfVoicingJobs">Jobs to speak.</param>
        public void AddSelfVoicingJobs(params SelfVoicingJob[] selfVoicingJobs)
        {
            m_selfVoicingManager.AddSelfVoicingJobs(selfVoicingJobs);
        }

        /// <summary>
        /// Stops the self-voicing audio and drops the queued jobs.
        /// </summary>
        public void StopPlayingSelfVoicingAudio()
        {
            m_selfVoicingManager.StopPlayingSelfVoicingAudio();
        }

        /// <summary>
        /// Starts playing the specified string using SAPI.
        /// </summary>
        /// <param name="sayStringLocalized">String to play using SAPI.</param>
        /// <param name="culture">Language to use</param>
        public void PlaySAPIAudio(string sayStringLocalized, CultureInfo culture)
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the PlaySAPIAudio function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            //Begin speech synthesis
            var builder = new PromptBuilder();
            // StartVoice picks an installed voice for the culture; IsSAPITTSInstalled can be used
            // first to check that one exists.
            builder.StartVoice(culture);
            builder.AppendText(sayStringLocalized);
            builder.EndVoice();

            // Non-blocking; queued prompts play in order until SpeakAsyncCancelAll clears them.
            m_synthesizer.SpeakAsync(builder);
        }

        /// <summary>
        /// Whether SAPI is installed for the current UI culture.
        /// </summary>
        /// <returns></returns>
        public bool IsSAPITTSInstalled()
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the IsSAPITTSInstalled function call.");
                }
                catch (Exception)
                {
                }

                return false;
            }

            ReadOnlyCollection<InstalledVoice> installedVoices = m_synthesizer.GetInstalledVoices();
            foreach (InstalledVoice installedVoice in installedVoices)
            {
                // Exact culture match only; a voice for "en-GB" does not count when the UI culture
                // is "en-US".
                if (installedVoice.VoiceInfo.Culture.Equals(CultureInfo.CurrentUICulture))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops playing all SAPI audio.
        /// </summary>
        public void StopPlayingAllSAPIAudio()
        {
            //Make sure this method can only be invoked if this object has been initialized.
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(
                        "AudioManager not initialized. Ignoring the StopPlayingAllSAPIAudio function call.");
                }
                catch (Exception)
                {
                }

                return;
            }

            m_synthesizer.SpeakAsyncCancelAll();
        }

        /// <summary>
        /// Dispose of managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (m_synthesizer != null)
            {
                m_synthesizer.Dispose();
            }

            m_selfVoicingManager.Dispose();

            // There is no finalizer here, so this only skips finalization for any derived type.
            GC.SuppressFinalize(this);
        }

        private void InjectOneCoreVoices(SpeechSynthesizer synthesizer)
        {
            try
            {
                Assembly speechAssembly = typeof(SpeechSynthesizer).Assembly;
                if (speechAssembly == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("No assembly");
                    return;
                }

                Type objectTokenCategoryType = speechAssembly.GetType(ObjectTokenCategoryTypeName);
                if (objectTokenCategoryType == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("GetType(System.Speech.Internal.ObjectTokens.ObjectTokenCategory) failed");
                    return;
                }

                Type voiceInfoType = speechAssembly.GetType(VoiceInfoTypeName);
                if (voiceInfoType == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("GetType(System.Speech.Synthesis.VoiceInfo) failed");
                    return;
                }

                Type installedVoiceType = speechAssembly.GetType(InstalledVoiceTypeName);
                if (installedVoiceType == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("GetType(System.Speech.Synthesis.InstalledVoice) failed");
                    return;
                }

                // GetProperty, GetField and Invoke are extension helpers over reflection; any
                // exception they throw is caught below and logged.
                object voiceSynthesizer = synthesizer.GetProperty(VoiceSynthesizerPropertyName);
                if (voiceSynthesizer == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("GetProperty(VoiceSynthesizer) failed");
                    return;
                }

                IList installedVoices = voiceSynthesizer.GetField(InstalledVoicesFieldName) as IList;
                if (installedVoices == null)
                {
                    m_mtaInterfaceQueueLogging.LogError("GetField(_installedVoices) failed");
                    return;
                }

                // The token category holds a registry key and is disposed when the block ends.
                using (IDisposable oneCoreVoiceRootKey = objectTokenCategoryType.Invoke("Create", null, OneCoreVoicesKey) as IDisposable)
                {
                    if (oneCoreVoiceRootKey == null)
                    {
                        m_mtaInterfaceQueueLogging.LogError("Create(HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Speech_OneCore\\Voices) failed");
                        return;
                    }

                    IList oneCoreVoiceTokens = objectTokenCategoryType.Invoke("FindMatchingTokens", oneCoreVoiceRootKey, null, null) as IList;
                    if (oneCoreVoiceTokens == null)
                    {
                        m_mtaInterfaceQueueLogging.LogError("FindMatchingTokens failed");
                        return;
                    }

                    foreach (object oneCoreVoiceToken in oneCoreVoiceTokens)
                    {
                        // Tokens without attributes cannot describe a voice, so they are skipped
                        // rather than treated as failures.
                        if (oneCoreVoiceToken != null && oneCoreVoiceToken.GetProperty("Attributes") != null)
                        {
                            object tempVoiceInfo = speechAssembly.CreateInstance(voiceInfoType.FullName, oneCoreVoiceToken);
                            if (tempVoiceInfo == null)
                            {
                                m_mtaInterfaceQueueLogging.LogError("CreateInstance(" + voiceInfoType.FullName + ") failed");
                                // Returns on the first failure, so voices after it are not
                                // injected, while those already added stay in the list.
                                return;
                            }

                            object installedVoiceInstance = speechAssembly.CreateInstance(installedVoiceType.FullName, voiceSynthesizer, tempVoiceInfo);
                            if (installedVoiceInstance == null)
                            {
                                m_mtaInterfaceQueueLogging.LogError("CreateInstance(" + installedVoiceType.FullName + ") failed");
                                return;
                            }

                            // Guards against adding the same voice twice; this relies on
                            // InstalledVoice equality, which compares voice info, not the object
                            // reference.
                            if (!installedVoices.Contains(installedVoiceInstance))
                            {
                                installedVoices.Add(installedVoiceInstance);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                m_mtaInterfaceQueueLogging.LogError(string.Format("Exception: {0}", exception));
            }
        }
    }
}
