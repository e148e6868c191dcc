/*
 * Base class for setup windows that speak their own content: subclasses say which jobs describe
 * the window and each control, and this class decides when to queue or stop them. Activation
 * queues the window description followed by the focused control's jobs, and later focus changes
 * queue only the newly focused control. Deactivation, closing, a Ctrl key press and lost focus
 * stop playback. Should-speak state changes from the audio manager either re-voice the whole
 * window or stop it, run through the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.ComponentModel;
using ManagedSetupUI.Audio;

namespace ManagedSetupUI.Dialogs
{
    public abstract class SelfVoicingWindow : CustomWindow
    {
        public SelfVoicingWindow(bool useLargeFont, AudioManager audioManager, UIMTAInterfaceQueue mtaInterfaceQueue): base(useLargeFont, mtaInterfaceQueue)
        {
            this.KeyDown += this.SelfVoicingWindow_KeyDown;
            this.Closed += this.SelfVoicingWindow_Closed;
            this.Activated += this.SelfVoicingWindow_Activated;
            this.Deactivated += this.SelfVoicingWindow_Deactivated;      

            m_audioManager = audioManager;
            // The window subscribes to the manager's state changes, so the manager holds a
            // reference to it through this handler until the window is closed.
            m_audioManager.SelfVoicingShouldSpeakStateChangedEvent += this.OnSelfVoicingShouldSpeakStateChanged;
        }          


        /// <summary>
        /// Stops audio before the base closing logic runs, even if closing is later cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            m_audioManager.StopPlayingSelfVoicingAudio();
            base.OnClosing(e);
        }

        /// <summary>
        /// Replaces whatever is playing with the window description followed by the focused
        /// control's jobs. If either source returns null, nothing is stopped or queued; empty
        /// arrays are skipped.
        /// </summary>
        protected void SelfVoiceEntireWindow()
        {
            SelfVoicingJob[] elementSelfVoicingJobs = this.GetFocusedItemSelfVoicingJobs();
            SelfVoicingJob[] windowDescriptionSelfVoicingJobs = this.GetWindowDescriptionSelfVoicingJobs();

            if (elementSelfVoicingJobs != null && windowDescriptionSelfVoicingJobs != null)
            {
                m_audioManager.StopPlayingSelfVoicingAudio();
                if (windowDescriptionSelfVoicingJobs.Length > 0)
                {
                    m_audioManager.AddSelfVoicingJobs(windowDescriptionSelfVoicingJobs);
                }
                if (elementSelfVoicingJobs.Length > 0)
                {
                    m_audioManager.AddSelfVoicingJobs(elementSelfVoicingJobs);
                }
            }
        }

        /// <summary>
        /// Queues a control's jobs only after activation has queued the dialog text, and only while
        /// the window is active and not closed, so focus changes before activation are not spoken
        /// ahead of the window description.
        /// </summary>
        protected void HandleControlSelfVoicingOnKeyboardFocus(object control, KeyboardFocusChangedEventArgs e)
        {
            SelfVoicingJob[] elementSelfVoicingJobs = this.GetControlSelfVoicingJobs(control);

            if(m_isDialogTextHandled && this.IsActive && this.m_isClosed == false)
            {
                m_audioManager.AddSelfVoicingJobs(elementSelfVoicingJobs);
            }
        }

        protected void HandleControlSelfVoicingOnLostKeyboardFocus(object control, KeyboardFocusChangedEventArgs e)
        {
            if (this.IsActive && this.m_isClosed == false)
            {
                m_audioManager.StopPlayingSelfVoicingAudio();
            }
        }

        /// <summary>
        /// Virtual so a subclass can choose its jobs by something other than the element that has
        /// logical focus in this window; GetFocusedElement can return null, which is passed on as
        /// is.
        /// </summary>
        protected virtual SelfVoicingJob[] GetFocusedItemSelfVoicingJobs()
        {
            IInputElement focusedElement = FocusManager.GetFocusedElement(this);

            return GetControlSelfVoicingJobs(focusedElement);
        }

        protected abstract SelfVoicingJob[] GetWindowDescriptionSelfVoicingJobs();
        protected abstract SelfVoicingJob[] GetControlSelfVoicingJobs(object control);

        /// <summary>
        /// Clears the flag so late focus events are ignored, and removes the handler added in the
        /// constructor.
        /// </summary>
        private void SelfVoicingWindow_Closed(object sender, EventArgs e)
        {
            m_isDialogTextHandled = false;
            m_audioManager.SelfVoicingShouldSpeakStateChangedEvent -= this.OnSelfVoicingShouldSpeakStateChanged;
        }

        /// <summary>
        /// Either Ctrl key silences the speech.
        /// </summary>
        private void SelfVoicingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                m_audioManager.StopPlayingSelfVoicingAudio();
            }
        }

        private void SelfVoicingWindow_Activated(object sender, EventArgs e)
        {
            SelfVoicingJob[] elementSelfVoicingJobs = this.GetFocusedItemSelfVoicingJobs();
            SelfVoicingJob[] windowDescriptionSelfVoicingJobs = this.GetWindowDescriptionSelfVoicingJobs();

            if (elementSelfVoicingJobs != null && windowDescriptionSelfVoicingJobs != null)
            {
                this.HandleSelfVoicingOnDialogActivated(elementSelfVoicingJobs, windowDescriptionSelfVoicingJobs);
            }
        }

        private void SelfVoicingWindow_Deactivated(object sender, EventArgs e)
        {
            this.HandleSelfVoicingOnDialogDeactivated();            
        }

        /// <summary>
        /// Without keyboard focus inside the window, only the description is queued; otherwise the
        /// focused jobs are appended after it. For example, two description jobs and one focused
        /// job give an array of three in that order. m_isDialogTextHandled is set afterwards, so
        /// focus-change voicing starts only once this has run.
        /// </summary>
        private void HandleSelfVoicingOnDialogActivated(SelfVoicingJob[] focusedElementJobs, params SelfVoicingJob[] jobsToPlay)
        {
            SelfVoicingJob[] selfVoicingJobs;
            if (this.IsKeyboardFocusWithin)
            {
                selfVoicingJobs = new SelfVoicingJob[jobsToPlay.Length + focusedElementJobs.Length];
                jobsToPlay.CopyTo(selfVoicingJobs, 0);
                for (int i = 0; i < focusedElementJobs.Length; i++)
                {
                    selfVoicingJobs.SetValue(focusedElementJobs[i], jobsToPlay.Length + i);
                }
            }
            else
            {
                selfVoicingJobs = jobsToPlay;
            }

            m_audioManager.AddSelfVoicingJobs(selfVoicingJobs);
            m_isDialogTextHandled = true;
        }

        /// <summary>
        /// Clearing the flag keeps focus changes from being queued until the next activation has
        /// voiced the dialog text again.
        /// </summary>
        private void HandleSelfVoicingOnDialogDeactivated()
        {
            m_audioManager.StopPlayingSelfVoicingAudio();

            m_isDialogTextHandled = false;
        }

        /// <summary>
        /// Invoke runs the block synchronously on the UI dispatcher, where IsActive and
        /// IsKeyboardFocusWithin can be read. Nothing happens if no dispatcher is set, or if the
        /// window is inactive or has no keyboard focus.
        /// </summary>
        private void OnSelfVoicingShouldSpeakStateChanged(bool shouldSpeak)
        {
            if (this.m_uiThreadDispatcher != null)
            {
                this.m_uiThreadDispatcher.Invoke((Action)(() =>
                {
                    if (this.IsActive && this.IsKeyboardFocusWithin)
                    {
                        if (shouldSpeak)
                        {
                            SelfVoiceEntireWindow();
                        }
                        else
                        {
                            m_audioManager.StopPlayingSelfVoicingAudio();
                        }
                    }
                }));
            }
        }

        protected AudioManager m_audioManager;
        protected bool m_isDialogTextHandled;
    }
}
