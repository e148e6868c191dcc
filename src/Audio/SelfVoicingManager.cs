/*
 * Plays a queue of spoken prompts for setup dialogs. Each job is either a prerecorded clip looked
 * up by element ID or a text string sent to a speech synthesizer. Initialize starts a dedicated
 * dispatcher thread that owns the MediaPlayer and SpeechSynthesizer, plus a polling thread that
 * checks every 100 ms whether a known speech product is running. Callers on any thread enqueue
 * jobs under m_lock, and one job at a time is played on the dispatcher thread, with each
 * completion or failure event scheduling the next job there. A job is voiced only while voicing is
 * enabled and the last poll found no known speech product running; otherwise it is dequeued and
 * dropped.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Media;
using System.Speech.Synthesis;
using System.Globalization;
using ManagedSetupSupport;

namespace ManagedSetupUI.Audio
{
    /// <summary>
    /// Holds one unit of speech, either an element ID for a prerecorded clip or a string for
    /// text-to-speech, chosen by which constructor is used. Neither constructor produces
    /// SelfVoicingJob_Unknown, and the field for the other kind keeps its default: null text, or
    /// the element ID type's default value.
    /// </summary>
    public class SelfVoicingJob
    {
        public SelfVoicingJob(SelfVoicingElementId selfVoicingElementId)
        {
            this.m_selfVoicingJobType = SelfVoicingJobType.SelfVoicingJob_ElementId;
            this.m_selfVoicingElementId = selfVoicingElementId;
        }

        public SelfVoicingJob(string textToSpeak)
        {
            this.m_selfVoicingJobType = SelfVoicingJobType.SelfVoicingJob_TTS;
            this.m_textToSpeak = textToSpeak;
        }

        public SelfVoicingJobType GetJobType()
        {
            return m_selfVoicingJobType;
        }

        public string GetTextToSpeak()
        {
            return m_textToSpeak;
        }

        public void GetElementId(out SelfVoicingElementId elementId)
        {
            elementId = m_selfVoicingElementId;
        }

        /// <summary>
        /// Decides which getter holds meaningful data; PlayNextSelfVoicingJob switches on it.
        /// </summary>
        private SelfVoicingJobType m_selfVoicingJobType;
        private SelfVoicingElementId m_selfVoicingElementId;
        private string m_textToSpeak;
    }

    /// <summary>
    /// Unknown is the zero value, so it is what an unset job type would hold;
    /// PlayNextSelfVoicingJob logs it and skips the job.
    /// </summary>
    public enum SelfVoicingJobType
    {
        SelfVoicingJob_Unknown = 0,
        SelfVoicingJob_ElementId = 1,
        SelfVoicingJob_TTS = 2,
    }


    /// <summary>
    /// Lets callers turn voicing on or off, queue jobs and cut off playback without depending on
    /// the rest of the manager.
    /// </summary>
    public interface ISelfVoicingManager
    {
        void SetSelfVoicingEnabled(bool isEnabled);
        void AddSelfVoicingJobs(params SelfVoicingJob[] selfVoicingJobs);
        void StopPlayingSelfVoicingAudio();     
    }   

    /// <summary>
    /// Dispose releases only the speech synthesizer; stopping the worker threads and clearing the
    /// queue and settings is done by Uninitialize.
    /// </summary>
    public class SelfVoicingManager : IDisposable, ISelfVoicingManager
    {
        /// <summary>
        /// Raised on the polling thread, outside m_lock, each time the speech-product check flips;
        /// handlers that touch UI objects have to marshal to their own thread.
        /// </summary>
        public event ShouldSpeakStateHandler ShouldSpeakStateChangedEvent;
        public delegate void ShouldSpeakStateHandler(bool shouldSpeak);


        /// <summary>
        /// A second call does nothing once a call has succeeded. If the dispatcher thread cannot be
        /// created, the failure is logged and m_isInitialized stays false, so later calls take
        /// their not-initialized paths. Failures inside the invoked block are logged there and do
        /// not stop initialization from completing.
        /// </summary>
        public void Initialize(IMTAInterfaceQueueLogging mtaInterfaceQueueLogging, string audioFileDirectory)
        {
            if (this.m_isInitialized)
            {
                return;
            }
                        
            // Set first so the catch blocks below can log even when thread creation fails.
            m_mtaInterfaceQueueLogging = mtaInterfaceQueueLogging;

            try
            {
                // CreateThread hands back the Dispatcher of a new thread, and every player and
                // synthesizer call in this class is made through it.
                m_selfVoicingThreadManager.CreateThread(out m_selfVoicingThreadDispatcher);
                if (m_selfVoicingThreadDispatcher == null)
                {
                    throw new NullReferenceException();
                }

                this.m_audioFileDirectory = audioFileDirectory;

                // Created here rather than at construction, so m_lock is null until Initialize and
                // again after Uninitialize; SetSelfVoicingEnabled checks for that.
                m_lock = new object();
                m_selfVoicingQueue = new Queue<SelfVoicingJob>();
                // Indexed by (int)elementId in PlayElementId, so each name's position must match
                // the numeric value of its element ID. For example, the element whose value is 2
                // plays OkButton.wav from the audio directory. Names carry no extension;
                // PlayElementId adds .wav or .mp3.
                m_fileArray = new string[] 
                { 
                    "YesButton",
                    "NoButton",
                    "OkButton",
                    "CancelButton",
                    "InstallButton",
                    "CancelDlgText",
                    "SetupFailedErrorText",
                    "OptRebootDlgText",
                    "NonOptRebootDlgText",
                    "Checked",
                    "NotChecked",
                    "ProductInstallDlgTitle",
                    "ProductInstallWelcomeText",
                    "LicenseBeginInstructText",
                    "LicenseCheckboxTextNotChecked",
                    "LicenseCheckboxTextChecked",
                    "LicenseHyperlink",
                    "ProductInstallPerformText",
                    "CancelInstructText",
                    "Percent0",
                    "Percent10",
                    "Percent20",
                    "Percent30",
                    "Percent40",
                    "Percent50",
                    "Percent60",
                    "Percent70",
                    "Percent80",
                    "Percent90",
                    "Percent100",
                    "BeginInstructText",
                    "ProductErrorDlgTitle",
                    "ProductInformationDlgTitle",
                    "RepairButton",
                    "ProductRepairDlgTitle",
                    "ProductRepairWelcomeText",
                    "ProductRepairPerformText",
                    "UninstallButton",
                    "ProductUninstallDlgTitle",
                    "ProductUninstallWelcomeText",
                    "ProductUninstallPerformText",
                    "OptionsInstructText",
                    "ProductRemoveSharedComponentsLabel",
                    "RemoveSharedComponentsChecked",
                    "RemoveSharedComponentsNotChecked",
                    "RemoveUserSettingsLabel",
                    "RemoveUserSettingsChecked",
                    "RemoveUSerSettingsNotChecked",
                    "LayoutButton",
                    "ProductLayoutDlgTitle",
                    "ProductLayoutWelcomeText",
                    "ProductLayoutPerformText",                     
                    "ProgressBar",
                    "CloseButton",
                    "ProductInstallCancelText",
                    "ProductInstallCompleteText",
                    "ProductInstallErrorText",
                    "ProductLayoutCancelText",
                    "ProductLayoutCompleteText",
                    "ProductLayoutErrorText",
                    "ProductRepairCancelText",
                    "ProductRepairCompleteText",
                    "ProductRepairErrorText",
                    "ProductUninstallCancelText",
                    "ProductUninstallCompleteText",
                    "ProductUninstallErrorText",
                    "ProductInstallCompleteWithActivationText",
                    "OptionsButton",
                    "OptionsDlgTitle",
                    "ProductLanguageListBox",
                    "LanguageARA",
                    "LanguageARB",
                    "LanguageCHT",
                    "LanguageCSY",
                    "LanguageDAN",
                    "LanguageDEU",
                    "LanguageENG",
                    "LanguageENU",
                    "LanguageESN",
                    "LanguageFIN",
                    "LanguageFRA",
                    "LanguageFRC",
                    "LanguageHEB",
                    "LanguageHUN",
                    "LanguageISL",
                    "LanguageITA",
                    "LanguageJPN",
                    "LanguageKKZ",
                    "LanguageKOR",
                    "LanguageLVI",
                    "LanguageNOR",
                    "LanguageNLB",
                    "LanguageNLD",
                    "LanguagePLK",
                    "LanguagePTB",
                    "LanguageROM",
                    "LanguageRUS",
                    "LanguageSKY",
                    "LanguageSVE",
                    "LanguageTRK",
                    "Selected",
                    "Unselected",
                    "EnglishAlwaysInstalled",
                    "ProductLanguagesListBox",
                    "SilentMigrationChecked",
                    "SilentMigrationNotChecked",
                 };

                // Invoke with Send priority runs the block synchronously on the dispatcher thread.
                // The player and synthesizer therefore belong to that thread and raise their
                // events there, and Initialize does not return before they exist.
                m_selfVoicingThreadDispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        m_audioPlayer = new MediaPlayer();
                        m_audioPlayer.MediaEnded += this.AudioPlayerMediaEnded;
                        m_audioPlayer.MediaFailed += this.AudioPlayerMediaFailed;

                        // A synthesizer failure is logged on its own so that clip playback and
                        // polling still start without text-to-speech; PlayText then drops text
                        // jobs because m_speechSynthesizer stays null.
                        try
                        {
                            m_speechSynthesizer = new SpeechSynthesizer();
                            // Text completion reuses the clip handler, so both kinds of job
                            // advance the queue the same way.
                            m_speechSynthesizer.SpeakCompleted += this.AudioPlayerMediaEnded;
                            this.UpdateSystemSpeechVoice();
                        }
                        catch(Exception e)
                        {
                            try
                            {
                                m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while initializing system speech object. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // The poll thread waits on this event between checks; Uninitialize sets it
                        // to end the loop.
                        m_exitShouldSpeakPollThreadEvent = new AutoResetEvent(false);
                        m_shouldSpeakPollThread = new Thread(ShouldSpeakPollThreadProc);
                        m_shouldSpeakPollThread.SetApartmentState(ApartmentState.STA);
                        m_shouldSpeakPollThread.Start();
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while initializing self-voicing manager. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                        }
                        catch (Exception)
                        {
                        }
                    }

                }), DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while initializing self voicing audio. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
                return;
            }

            m_isInitialized = true;
        }

        /// <summary>
        /// Stops playback first, so the queue is empty and nothing is playing when the player and
        /// synthesizer are released. The dispatcher is used without a null check, so a successful
        /// Initialize is expected first.
        /// </summary>
        public void Uninitialize()
        {
            this.StopPlayingSelfVoicingAudio();

            // Runs synchronously on the dispatcher thread that owns the player and synthesizer.
            m_selfVoicingThreadDispatcher.Invoke((Action)(() =>
            {
                m_audioPlayer = null;

                if(m_speechSynthesizer != null)
                {
                    m_speechSynthesizer.Dispose();
                    m_speechSynthesizer = null;
                }

                if (m_shouldSpeakPollThread != null)
                {
                    // Setting the event makes WaitAny return 0 instead of WaitTimeout, which ends
                    // the poll loop. Join waits at most 5000 ms, and the references are dropped
                    // either way.
                    m_exitShouldSpeakPollThreadEvent.Set();
                    m_shouldSpeakPollThread.Join(5000);
                    m_shouldSpeakPollThread = null;
                    m_exitShouldSpeakPollThreadEvent = null;
                }

            }), DispatcherPriority.Send);
            
            if(m_selfVoicingThreadManager != null)
            {
                // The dispatcher thread is ended only after the teardown block has finished,
                // because Invoke above is synchronous.
                m_selfVoicingThreadManager.ExitThread();
                m_selfVoicingThreadDispatcher = null;
                m_selfVoicingThreadManager = null;
            }

            m_audioFileDirectory = string.Empty;
            m_lock = null;
            m_selfVoicingQueue = null;
            m_fileArray = null;
            m_mtaInterfaceQueueLogging = null;
            // With the flag false, later public calls log and return until Initialize runs again.
            m_isInitialized = false;                        
        }

        /// <summary>
        /// Rejects the call when Initialize has not run or Uninitialize has cleared m_lock.
        /// Disabling does not stop a clip in progress; jobs still queued are dequeued and dropped
        /// by PlayNextSelfVoicingJob, and AddSelfVoicingJobs refuses new ones.
        /// </summary>
        public void SetSelfVoicingEnabled(bool isEnabled)
        {
            if (!m_isInitialized || m_lock == null)
            {
                try
                {
                    // The logger may still be null here, so a failure of the log call itself is
                    // swallowed; every log call in this class is guarded the same way.
                    m_mtaInterfaceQueueLogging.LogError("SelfVoicingManager not initialized. Ignoring the SetSelfVoicingEnabled function call.");
                }
                catch (Exception)
                {
                }
                return;
            }

            try
            {
                lock (m_lock)
                {
                    m_isSelfVoicingEnabled = isEnabled;
                }
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while setting self voicing audio enabled value. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Enqueues all jobs in order and schedules a start only when nothing is speaking and the
        /// queue was empty before this call; otherwise a pending start or the current job's
        /// completion event is relied on to reach them. For example, with an idle player and an
        /// empty queue, adding three jobs schedules one PlayNextSelfVoicingJob, which plays the
        /// first, and the other two follow through completion events. While voicing is disabled the
        /// whole batch is discarded.
        /// </summary>
        public void AddSelfVoicingJobs(params SelfVoicingJob[] selfVoicingJobs)
        {
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError("SelfVoicingManager not initialized. Ignoring the AddSelfVoicingJob function call.");
                }
                catch (Exception) 
                { 
                }
                return;
            }

            try
            {
                bool needToInitiatePlayNextJob = false;
                lock (m_lock)
                {
                    if (!m_isSelfVoicingEnabled)
                    {
                        return;
                    }

                    // Recorded before enqueuing because the start decision depends on the state
                    // before this batch arrived.
                    bool queueIsEmpty = false;
                    if(m_selfVoicingQueue.Count == 0)
                    {
                        queueIsEmpty = true;
                    }

                    foreach (SelfVoicingJob selfVoicingJob in selfVoicingJobs)
                    {
                        m_selfVoicingQueue.Enqueue(selfVoicingJob);
                    }

                    if (!m_isSpeaking && queueIsEmpty)
                    {
                        needToInitiatePlayNextJob = true;
                    }
                }

                //This is double-checked lock and actual value is checked again in PlayNextSelfVoicingJob while holding the lock
                if(needToInitiatePlayNextJob)
                {
                    // Playback must run on the dispatcher thread. InvokeAsync returns at once, so
                    // the caller is not held up by file checks or the start of playback.
                    m_selfVoicingThreadDispatcher.InvokeAsync((Action)(() =>
                    {
                        this.PlayNextSelfVoicingJob();
                    }), DispatcherPriority.Normal);
                }
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while playing self voicing audio. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Clears the queue and m_isSpeaking under the lock, then asks the dispatcher thread to
        /// stop the clip and cancel pending speech. That stop is queued with InvokeAsync, so audio
        /// can still be heard briefly after this method returns.
        /// </summary>
        public void StopPlayingSelfVoicingAudio()
        {
            if (!m_isInitialized)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError("SelfVoicingManager not initialized. Ignoring the StopPlayingSelfVoicingAudio function call.");
                }
                catch (Exception)
                {
                }
                return;
            }

            try
            {
                lock (m_lock)
                {
                    //Removing the element from the queue first before stopping audio 
                    //as PlayNextSelfVoicingJob thread function may kick in after audioPlayer.Stop() and play one of the item in the queue, which we don't want.
                    m_selfVoicingQueue.Clear();
                    // Cleared here so an AddSelfVoicingJobs call right after this one schedules
                    // its own start instead of waiting for a completion event.
                    m_isSpeaking = false;
                }

                m_selfVoicingThreadDispatcher.InvokeAsync((Action)(() =>
                {
                    try
                    {
                        m_audioPlayer.Stop();
                        m_speechSynthesizer?.SpeakAsyncCancelAll();
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while stopping self voicing audio. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }), DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while stopping playing self voicing audio. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stopping first empties the queue. PlayElementId reads m_audioFileDirectory only when a
        /// job plays, so without this, jobs queued earlier would be resolved against the new
        /// directory.
        /// </summary>
        public void SetAudioFileDirectory(string audioFileDirectory)
        {
            this.StopPlayingSelfVoicingAudio();
            this.m_audioFileDirectory = audioFileDirectory;
        }

        /// <summary>
        /// Picks a voice for the current culture of the calling thread, so the result depends on
        /// which thread calls it; Initialize calls it on the dispatcher thread. Does nothing when
        /// the synthesizer failed to initialize.
        /// </summary>
        public void UpdateSystemSpeechVoice()
        {
            try
            {
                if (m_speechSynthesizer == null)
                {
                    return;
                }

                TTSUtil.SystemSpeechSynthUtil.SetVoice(m_speechSynthesizer, CultureInfo.CurrentCulture);
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while updating System speech voice. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs only on the dispatcher thread. Dequeues one job under the lock and, if voicing is
        /// enabled and the poll allows speech, plays it outside the lock, so file access and player
        /// calls do not block callers. A job that is skipped, dropped or fails to start leaves
        /// shouldHandleNextSelfVoicingJob false, and the method then calls itself to take the next
        /// one.
        /// </summary>
        private void PlayNextSelfVoicingJob()
        {
            try
            {
                bool isSelfVoicingEnabled = false;
                SelfVoicingJob nextSelfVoicingJob;
                bool shouldSpeak = false;

                lock (m_lock)
                {
                    // Happens when, for example, StopPlayingSelfVoicingAudio cleared the queue
                    // after this call was scheduled.
                    if (m_selfVoicingQueue.Count == 0)
                    {
                        return;
                    }
                    nextSelfVoicingJob = m_selfVoicingQueue.Dequeue();
                    // Both flags are copied while the lock is held, so the decision below uses one
                    // consistent snapshot.
                    isSelfVoicingEnabled = m_isSelfVoicingEnabled;
                    shouldSpeak = m_shouldSpeak;
                }

                bool shouldHandleNextSelfVoicingJob = false;
                // When either flag is off, the dequeued job is simply dropped. For example, with
                // jobs A, B and C queued and speech suppressed by the poll, A is dropped here and
                // the recursion below drops B and C, leaving the queue empty.
                if (isSelfVoicingEnabled && shouldSpeak)
                {
                    SelfVoicingJobType selfVoicingJobType = nextSelfVoicingJob.GetJobType();

                    switch (selfVoicingJobType)
                    {
                        case SelfVoicingJobType.SelfVoicingJob_ElementId:
                            {
                                SelfVoicingElementId elementId;

                                nextSelfVoicingJob.GetElementId(out elementId);
                                this.PlayElementId(elementId, out shouldHandleNextSelfVoicingJob);

                                break;
                            }
                        case SelfVoicingJobType.SelfVoicingJob_TTS:
                            {
                                string textToSpeak = nextSelfVoicingJob.GetTextToSpeak();
                                
                                this.PlayText(textToSpeak, out shouldHandleNextSelfVoicingJob);
                                break;
                            }
                        default:
                            {
                                m_mtaInterfaceQueueLogging.LogError("Unknown self voicing job type ignored");
                                break;
                            }
                    }
                }

                lock (m_lock)
                {
                    //try to play the next job in the queue if this job was not handled.
                    //If we don't do this then the next element in the queue will remain unplayed as PlayNextSelfVoicingJob
                    //is invoked on event of current element's speak completion and at this point in time, we do not have the
                    //current element's speak event as this job is not handled.
                    if ((m_selfVoicingQueue.Count > 0) && (!shouldHandleNextSelfVoicingJob))
                    {
                        // The lock is reentrant on the same thread, so the recursive call can take
                        // it again; recursion depth equals the number of consecutive jobs that do
                        // not start.
                        PlayNextSelfVoicingJob();
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while playing self voicing job. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// nextJobHandled is true only when a completion event is expected. A missing synthesizer
        /// drops this job silently and leaves it false, so the queue moves on.
        /// </summary>
        private void PlayText(string textToSpeak, out bool nextJobHandled)
        {
            nextJobHandled = false;

            try
            {
                //Should handle the case when someone calls AddSelfVoicingJob on empty text string
                if (textToSpeak.Length > 0)
                {
                    //SpeechSynthesizer didnot initialized successfully. Ignoring this job
                    if(m_speechSynthesizer == null)
                    {
                        return;
                    }
                    lock (m_lock)
                    {

                        // Set before SpeakAsync so that a concurrent AddSelfVoicingJobs does not
                        // schedule a second start while this text is spoken.
                        m_isSpeaking = true;
                    }

                    // SpeakAsync returns immediately; SpeakCompleted, wired to
                    // AudioPlayerMediaEnded, later clears m_isSpeaking and advances the queue.
                    m_speechSynthesizer.SpeakAsync(textToSpeak);
                    nextJobHandled = true;
                }
            }
            catch (Exception e)
            {
                try
                {
                    lock (m_lock)
                    {
                        // A null string also lands in this catch, through the Length access.
                        // Clearing m_isSpeaking lets the next AddSelfVoicingJobs start playback.
                        m_isSpeaking = false;
                    }

                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while playing self TTS String. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds the clip path under the lock, then opens and plays it outside the lock. For an
        /// element named N in directory D, the lookup order is D\N.wav; then, if D\FallbackPath.txt
        /// exists, D\(its text)\N.wav; then D\N.mp3; then the same fallback folder with N.mp3. The
        /// last candidate is opened even if it does not exist.
        /// </summary>
        private void PlayElementId(SelfVoicingElementId elementId, out bool nextJobHandled)
        {
            nextJobHandled = false;

            try
            {
                Uri fileUri = null;

                lock (m_lock)
                {
                    // An Unknown ID has no file; returning leaves nextJobHandled false, so the
                    // caller moves on to the next job.
                    if (elementId == SelfVoicingElementId.Unknown)
                    {
                        try
                        {
                            m_mtaInterfaceQueueLogging.LogError("Unknown self voicing element ignored");
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    }

                    // The element's numeric value indexes m_fileArray directly; a value outside
                    // the array throws and is handled by the catch below as an unhandled job.
                    string fileNameWithPath = System.IO.Path.Combine(m_audioFileDirectory, m_fileArray[(int)elementId]);
                    string fallbackHierarchyPath = System.IO.Path.Combine(m_audioFileDirectory, "FallbackPath.txt");

                    string wavFileAbsolutePath = System.IO.Path.ChangeExtension(fileNameWithPath, "wav");
                    if (!System.IO.File.Exists(wavFileAbsolutePath) && System.IO.File.Exists(fallbackHierarchyPath))
                    {
                        // The whole text of the fallback file is used as a subfolder name under
                        // the audio directory, and GetFullPath resolves any relative segments in
                        // the combined path.
                        string keyText = System.IO.File.ReadAllText(fallbackHierarchyPath);
                        wavFileAbsolutePath = System.IO.Path.GetFullPath(System.IO.Path.ChangeExtension(System.IO.Path.Combine(m_audioFileDirectory, keyText, m_fileArray[(int)elementId]), "wav"));
                    }

                    //if wav file is not present check for mp3 file
                    if(!System.IO.File.Exists(wavFileAbsolutePath))
                    {
                        wavFileAbsolutePath = System.IO.Path.ChangeExtension(fileNameWithPath, "mp3");
                        if (!System.IO.File.Exists(wavFileAbsolutePath) && System.IO.File.Exists(fallbackHierarchyPath))
                        {
                            string keyText = System.IO.File.ReadAllText(fallbackHierarchyPath);
                            wavFileAbsolutePath = System.IO.Path.GetFullPath(System.IO.Path.ChangeExtension(System.IO.Path.Combine(m_audioFileDirectory, keyText, m_fileArray[(int)elementId]), "mp3"));
                        }
                    }
                    fileUri = new Uri(wavFileAbsolutePath, UriKind.Absolute);
                    // Set before Play so that AddSelfVoicingJobs on another thread does not
                    // schedule a second start while the clip is opening.
                    m_isSpeaking = true;
                }

                if (fileUri != null)
                {
                    // Open and Play run on the dispatcher thread that owns the player; MediaEnded
                    // or MediaFailed later resumes the queue.
                    m_audioPlayer.Open(fileUri);
                    m_audioPlayer.Play();
                    nextJobHandled = true;
                }
            }
            catch (Exception e)
            {
                // A failure to build the path or start the player counts as not handled, so
                // PlayNextSelfVoicingJob goes on to the next job.
                nextJobHandled = false;

                try
                {
                    lock (m_lock)
                    {
                        m_isSpeaking = false;
                    }

                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while playing elementIds. Ignoring the Exception. {0}, {1}", e.ToString(), e.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shared handler for clip end, clip failure and synthesizer completion, all raised on the
        /// dispatcher thread. It clears m_isSpeaking and, if jobs remain, schedules the next one
        /// rather than calling it directly, so the current event handler returns first.
        /// </summary>
        private void AudioPlayerMediaEnded(object sender, EventArgs e)
        {
            try
            {
                bool needToInitiatePlayNextJob = false;

                lock (m_lock)
                {
                    m_isSpeaking = false;

                    // When the queue is empty nothing is scheduled; the next AddSelfVoicingJobs
                    // then starts playback itself, because it sees an empty queue and m_isSpeaking
                    // false.
                    if (m_selfVoicingQueue.Count > 0)
                    {
                        needToInitiatePlayNextJob = true;
                    }
                }

                //This is double-checked lock and actual value is checked again in PlayNextSelfVoicingJob while holding the lock
                if(needToInitiatePlayNextJob)
                {
                    //Schedule next item in the queue if there is any.
                    this.m_selfVoicingThreadDispatcher.InvokeAsync((Action)(() =>
                    {
                        this.PlayNextSelfVoicingJob();
                    }), DispatcherPriority.Normal);
                }
            }
            catch (Exception exception)
            {
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while playing next self voicing job. Ignoring the Exception. {0}, {1}", exception.ToString(), exception.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Logs the failure. No end event follows a failure, so it is handled as the end of the
        /// clip: m_isSpeaking is cleared and the queue is advanced.
        /// </summary>
        private void AudioPlayerMediaFailed(object sender, ExceptionEventArgs e)
        {
            try
            {
                string soundFilePath = "";
                MediaPlayer mp = sender as MediaPlayer;
                if (mp != null)
                {
                    soundFilePath = mp.Source.OriginalString;
                }

                m_mtaInterfaceQueueLogging.LogError(string.Format("Audio Player Media Failed. Ignoring the failure. {0}, {1}, {2}", e.ErrorException.ToString(), e.ErrorException.StackTrace, soundFilePath));
            }
            catch (Exception)
            {
            }

            // Called even when logging fails, so a failed clip cannot stall the queue.
            this.AudioPlayerMediaEnded(sender, e);
        }

        /// <summary>
        /// Loops until the exit event is set. Each 100 ms timeout checks for a known speech
        /// product, stores the result in m_shouldSpeak and raises ShouldSpeakStateChangedEvent only
        /// when the value differs from the stored one. Because m_shouldSpeak starts false, the
        /// first poll that finds no such product raises the event with true.
        /// </summary>
        private void ShouldSpeakPollThreadProc()
        {
            try
            {
                WaitHandle[] pollThreadWaitHandles = new WaitHandle[] { m_exitShouldSpeakPollThreadEvent };
                bool exitedPollingThread = false;

                while (!exitedPollingThread)
                {
                    // With a single handle, WaitAny returns 0 when the exit event is set and
                    // WaitTimeout after ShouldSpeakPollMSInterval ms without a signal.
                    int waitHandleReturned = WaitHandle.WaitAny(pollThreadWaitHandles, ShouldSpeakPollMSInterval);

                    if (waitHandleReturned == WaitHandle.WaitTimeout)
                    {
                        bool shouldSpeak = true;

                        if(ManagedSetupSupport.SetupUtility.IsKnownSpeechProductRunning())
                        {
                            shouldSpeak = false;
                        }

                        bool didStateChange = false;

                        lock (m_lock)
                        {
                            if (m_shouldSpeak != shouldSpeak)
                            {
                                didStateChange = true;
                            }
                            m_shouldSpeak = shouldSpeak;
                        }

                        if (didStateChange)
                        {
                            // Copied to a local so a handler removed on another thread between the
                            // null check and the call cannot cause a null invocation. It is raised
                            // outside the lock, so a handler that waits on a thread which takes
                            // m_lock cannot deadlock against this one.
                            ShouldSpeakStateHandler shouldSpeakStateEvent = this.ShouldSpeakStateChangedEvent;
                            if (shouldSpeakStateEvent != null)
                            {
                                shouldSpeakStateEvent(shouldSpeak);
                            }
                        }
                    }
                    else
                    {
                        exitedPollingThread = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception ends the poll thread: polling stops and m_shouldSpeak keeps its
                // last value.
                try
                {
                    m_mtaInterfaceQueueLogging.LogError(string.Format("Exception occurred while polling if should speak is true. Ignoring the Exception. {0}, {1}", exception.ToString(), exception.StackTrace));
                }
                catch (Exception)
                {
                }
            }
        }

        #region Dispose
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by m_disposed, so repeated calls do nothing. The disposing path releases only
        /// the synthesizer, on the dispatcher thread that created it; the player, threads and queue
        /// are left to Uninitialize.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.m_disposed)
            {
                return;
            }

            if (disposing)
            {
                this.m_selfVoicingThreadDispatcher.Invoke((Action)(() =>
                {
                    if (this.m_speechSynthesizer != null)
                    {
                        this.m_speechSynthesizer.Dispose();
                        this.m_speechSynthesizer = null;
                    }
                }), DispatcherPriority.Send);
            }

            this.m_disposed = true;
        }
        #endregion

        /// <summary>
        /// Created with the object; Uninitialize ends its thread and sets it to null.
        /// </summary>
        private UIThreadManager m_selfVoicingThreadManager = new UIThreadManager();
        /// <summary>
        /// Starts true, so jobs are accepted right after Initialize until
        /// SetSelfVoicingEnabled(false) is called.
        /// </summary>
        private bool m_isSelfVoicingEnabled = true;
        #region Audio
        private bool m_isInitialized;              
        private IMTAInterfaceQueueLogging m_mtaInterfaceQueueLogging;
        private string[] m_fileArray;
        private string m_audioFileDirectory;
        private Dispatcher m_selfVoicingThreadDispatcher;
        /// <summary>
        /// Guards the queue, m_isSpeaking, m_isSelfVoicingEnabled and m_shouldSpeak, which are
        /// touched by callers, the dispatcher thread and the poll thread.
        /// </summary>
        private object m_lock;
        private MediaPlayer m_audioPlayer;
        private SpeechSynthesizer m_speechSynthesizer;
        /// <summary>
        /// True from the start of a clip or speech until its completion or failure handler runs, or
        /// until StopPlayingSelfVoicingAudio; AddSelfVoicingJobs schedules a start only while it is
        /// false.
        /// </summary>
        private bool m_isSpeaking;
        private Queue<SelfVoicingJob> m_selfVoicingQueue;
        #endregion
        private AutoResetEvent m_exitShouldSpeakPollThreadEvent;
        private Thread m_shouldSpeakPollThread;
        /// <summary>
        /// Poll period of the speech-product check, in milliseconds.
        /// </summary>
        private const int ShouldSpeakPollMSInterval = 100;
        /// <summary>
        /// Written only by the poll thread and false until the first poll finds no known speech
        /// product running, so jobs dequeued before then are dropped.
        /// </summary>
        private bool m_shouldSpeak;
        private bool m_disposed;
    }
}
