/*
 * Defines the main setup window's state (the chosen setup action, language and previous-version
 * selection flags, display stage and completion status), plus a method that shows narrator
 * instructions in a modal message box when no known speech product is detected.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Main setup dialog
    /// </summary>
    public partial class SetupDlg : SelfVoicingWindow
    {
        /// <summary>
        /// Enum for the primary button content where the action depends on the setup action
        /// </summary>
        private enum ButtonAction
        {
            ButtonActionInstall,
            ButtonActionRepair,
            ButtonActionUninstall,
            ButtonActionLayout
        };

        /// <summary>
        /// Stages the dialog moves through, from choosing an action to progress, cancelling and the
        /// completion or error outcomes; the current stage is held in m_displayState.
        /// </summary>
        private enum UIDisplayState
        {
            DisplayStateSetupAction,        // Initial dialog
            DisplayStateProgress,           // Progress
            DisplayStateCancel,             // Cancelling...
            DisplayStateComplete,           // Setup is complete
            DisplayStateCompleteWithMessage,// Setup is complete and contains a message
            DisplayStateCompleteWithActivation,                 // Setup is complete, activation required
            DisplayStateError               // Setup is complete but there was an error
        };

        /// <summary>
        /// Given in milliseconds, so 5000 is a five-second interval between progress ticks.
        /// </summary>
        private const int m_progressTickMSInterval = 5000;

        private string m_productName;
        private string m_companyName;
        private string m_bannerFilePath;
        private ManagedSetupSupport.Standard.ManagedStandardUIData m_givenData;
        private List<Language> m_supportedLanguages;
        private List<Language> m_selectedLanguages;
        private Language m_defaultLanguage;
        private bool m_enableSetupLanguageSelection;
        private bool m_enableMultiLanguagesSelection;
        private bool m_enablePreviousJAWSVersion2Selection;
        private bool m_enablePreviousJAWSVersion1Selection;
        private bool m_enableSilentMigrationSelection;
        private bool m_isPreviousJAWSVersion2Selected;
        private bool m_isPreviousJAWSVersion1Selected;
        private StandardSetupTypeLib.StandardSetupAction m_setupAction;
        /// <summary>
        /// Starts false and is handed to child dialogs such as the narrator message box, so they
        /// follow this window's font size.
        /// </summary>
        private bool m_useLargeFont = false;
        private UIDisplayState m_displayState;
        private ButtonAction m_primaryButtonAction;
        private bool m_isCancelled;
        private bool m_isSetupComplete;
        private StandardSetupTypeLib.UISetupState m_setupCompleteState;
        private int m_nextSpokenProgressPercent;
        private Audio.SelfVoicingElementId m_currentProgressPercentSelfVoicingId;

        /// <summary>
        /// Returns without showing anything when a known speech product is already running.
        /// Otherwise it builds a message box from this window's title, font choice, queue and audio
        /// manager.
        /// </summary>
        public void HandleNarratorInstructDlg()
        {
            if (ManagedSetupSupport.SetupUtility.IsKnownSpeechProductRunning())
            {
                return;
            }
            MessageDlg handleNarrInstructDlg = new MessageDlg(
                this.Title,
                m_useLargeFont,
                m_mtaInterfaceQueue,
                m_audioManager) { Owner = this };

            // The instruction content is set up before showing, because ShowDialog blocks until
            // the box is closed.
            handleNarrInstructDlg.InitNarratorInstructDlg();
            // Shown modally with this window as Owner, so it stays above the setup window until
            // dismissed.
            handleNarrInstructDlg.ShowDialog();
        }
    }
}
