/*
 * Builds the text of a setup help window from localized command-line help paragraphs and shows it
 * in HelpTextBox. The constructor only stores five display flags. One of the two Init methods must
 * then be called to fill the window, and that method reads the flags to decide which paragraphs to
 * include. InitHelpDlg gives the short option list. InitMoreHelpDlg gives the expanded list of
 * setup types, AdditionalSettings file types and, when language selection is on, the supported
 * language names with their codes. Each Init call replaces whatever text was there before, so the
 * window shows whichever was called last.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ManagedSetupSupport;
using LocalizerDotNetAPI;

namespace ManagedSetupUI.Dialogs
{
    public partial class HelpDlg : CustomWindow
    {
        /// <summary>
        /// Master switch for all language-related paragraphs in both Init methods; when false, the
        /// two multi-language flags below are never read and the language list passed to
        /// InitMoreHelpDlg is never enumerated.
        /// </summary>
        private bool m_languageSelectionEnabled;
        /// <summary>
        /// Chooses between the single-code and the comma-delimited wording of the /Language
        /// paragraph; only read when m_languageSelectionEnabled is true.
        /// </summary>
        private bool m_enableMultiLanguagesSelection;
        /// <summary>
        /// Only consulted when both language flags above are true; it then picks the multi-language
        /// wording that also explains the first-listed language sets shortcuts, synthesizers and
        /// braille drivers.
        /// </summary>
        private bool m_shouldDisplayPrimaryLanguageInfo;
        /// <summary>
        /// Controls the /DisableExternalServices paragraph in InitHelpDlg and the matching
        /// AdditionalSettings type paragraph in InitMoreHelpDlg, so both windows stay consistent.
        /// </summary>
        private bool m_shouldDisplayDisableExternalServicesInfo;
        /// <summary>
        /// Same role as the flag above, but for the AI-services command-line option and its
        /// AdditionalSettings type.
        /// </summary>
        private bool m_shouldDisplayDisableExternalAIServicesInfo;

        /// <summary>
        /// Every help property passes its English text as the fallback to Localizer.Localize under
        /// the "SetupHelp" group, so the localized lookup is repeated on each read rather than
        /// cached; each text ends in a blank line so the paragraphs can be concatenated directly.
        /// </summary>
        private string HelpIntro { get { return Localizer.Localize("SetupHelp", "The setup package is a tool used to install or uninstall multiple components, including the main product.  The following explains the available, optional command-line options.  These commands are not case sensitive.\r\n\r\n"); } }

        private string HelpHelpText { get { return Localizer.Localize("SetupHelp", "/Help \r\nDisplays this help dialog.  The installation process is not performed.  \r\n\r\n     Example: \r\n     c:\\package.exe /help \r\n\r\n"); } }

        private string HelpExtractSettingsText { get { return Localizer.Localize("SetupHelp", "/ExtractSettings <Path-to-file> \r\nOutputs the contents of Settings.ini to the output file specified.  The installation process is not performed.  If the output file already exists, it is overwritten.  If there are spaces in the path to the file, the path must be enclosed in quotes.  \r\n\r\n     Example: \r\n     c:\\package.exe /ExtractSettings \"c:\\FS setup\\OldSettings.ini\" \r\n\r\n"); } }

        private string HelpExtractAdditionalSettingsText { get { return Localizer.Localize("SetupHelp", "/ExtractAdditionalSettings <Path-to-file> <File-Type> \r\nOutputs an example of AdditionalSettings.ini to the specified file. The installation process is not performed.  If the output file already exists, it is overwritten.  If the file path includes spaces, the path must be enclosed in quotes. When the type is specified, an AdditionalSettings.ini file containing predefined setup options is extracted. Use the /MoreHelp command-line option to view a list of available setup types.  \r\n\r\n     Example: \r\n     c:\\package.exe /ExtractAdditionalSettings \"c:\\FS setup\\AdditionalSettings.ini\" Default \r\n\r\n"); } }

        private string HelpReplaceSettingsText { get { return Localizer.Localize("SetupHelp", "/ReplaceSettings <Path-to-file> \r\nSpecifies an initialization file for the setup package engine to use instead of the Settings.ini file stored in the resources.  This flag can be used if any of the contents in Settings.ini must be overridden.  If there are spaces in the path to the file, the path must be enclosed in quotes.\r\n\r\n     Example: \r\n     c:\\package.exe /ReplaceSettings \"c:\\FS setup\\NewSettings.ini\" \r\n\r\n"); } }

        private string HelpLogText { get { return Localizer.Localize("SetupHelp", "/Log [Path-to-file] \r\nAllows the user to specify the location of the setup package log file. Logging is enabled even if this command line argument is not specified.  \r\n\r\n     Example: \r\n     c:\\package.exe /Log \"c:\\myFolder\\mySetup.log\"\r\n     The log file is created under c:\\myFolder\\mySetup.log. \r\n\r\n"); } }

        private string HelpSilentText { get { return Localizer.Localize("SetupHelp", "/Silent \r\nSilently runs the setup without displaying any dialog boxes or prompts. \r\n\r\n     Example: \r\n     c:\\package.exe /Silent \r\n\r\n"); } }

        private string HelpLayoutText { get { return Localizer.Localize("SetupHelp", "/Layout [Path-to-folder] \r\nDownloads the non-embedded installer files and creates a copy of the setup package in the folder specified. This allows a user to run the setup package and perform an installation or repair on an offline computer. To do this, the setup package and installer files must be in the same folder. \r\n\r\nIf there are spaces in the path to the folder, the path must be enclosed in quotes.  \r\n\r\n     Example: \r\n     c:\\package.exe /Layout \"c:\\FS setup\\OfflineSetup\"\r\n     The installer files are downloaded to the c:\\FS setup\\OfflineSetup folder. \r\n\r\n"); } }

        private string HelpTypeText { get { return Localizer.Localize("SetupHelp", "/Type <name>\r\nSpecifies the setup type to use instead of the default.  To view a list of available setup types, use the /MoreHelp command-line option.\r\n\r\n     Example: \r\n     c:\\package.exe /type Safe \r\n\r\n"); } }

        /// <summary>
        /// This and the next two properties are mutually exclusive variants of the /Language
        /// paragraph; exactly one is appended, chosen by the language flags.
        /// </summary>
        private string HelpLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCode>\r\nSpecifies the three letter language code of the product language to use instead of the Operating System Language. This language is used when performing a clean install or a Layout. For actions like an update or a repair, the previously installed product language will be used and this option will be ignored. To view a list of supported language codes, use the /MoreHelp command-line option.\r\n\r\n     Install Example: \r\n     c:\\package.exe /Language enu\r\n     The English version of the product is installed. \r\n\r\n     Layout Example: \r\n     c:\\package.exe /Language enu /Layout \"c:\\FS setup\\OfflineSetup\"\r\n     The installer files for the English version of the product are downloaded to the c:\\FS setup\\OfflineSetup folder. \r\n\r\n"); } }

        private string HelpMultipleLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCodes>\r\nSpecifies the comma delimited list of the three letter language codes of the product languages to use instead of only the Operating System Language. These languages are used when performing a clean install or a Layout. For actions like an update or a repair, the previously installed product languages will be used and this option will be ignored. To view a list of supported language codes, use the /MoreHelp command-line option.\r\n\r\n     Install Example: \r\n     c:\\package.exe /Language deu,enu,esn\r\n     The German, English, and Spanish product languages are installed. \r\n\r\n     Layout Example: \r\n     c:\\package.exe /Language deu,enu,esn /Layout \"c:\\FS setup\\OfflineSetup\"\r\n     The installer files for the German, English, and Spanish product languages are downloaded to the  c:\\FS setup\\OfflineSetup folder. \r\n\r\n"); } }

        private string HelpMultipleWithPrimaryLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCodes>\r\nSpecifies the comma delimited list of the three letter language codes of the product languages to use instead of only the Operating System Language. These languages are used when performing a clean install or a Layout. During an install, the first product language specified will be used to determine the language of the shortcuts, the default synthesizers, and the default braille drivers. For actions like an update or a repair, the previously installed product languages will be used and this option will be ignored. To view a list of supported language codes, use the /MoreHelp command-line option.\r\n\r\n     Install Example: \r\n     c:\\package.exe /Language deu,enu,esn\r\n     The German, English, and Spanish product languages are installed. \r\n     The German shortcuts, default synthesizers, and default Braille drivers are installed. \r\n\r\n     Layout Example: \r\n     c:\\package.exe /Language deu,enu,esn /Layout \"c:\\FS setup\\OfflineSetup\"\r\n     The installer files for the German, English, and Spanish product languages are downloaded to the  c:\\FS setup\\OfflineSetup folder. \r\n\r\n"); } }

        /// <summary>
        /// Appended only when m_shouldDisplayDisableExternalServicesInfo is true.
        /// </summary>
        private string HelpDisableExternalServices { get { return Localizer.Localize("SetupHelp", "/DisableExternalServices \r\nDisables all product features that connect to external services over the internet. Only applied during an install. \r\n\r\n     Example: \r\n     c:\\package.exe /DisableExternalServices \r\n\r\n"); } }

        private string HelpDisableExternalAIServices { get { return Localizer.Localize("SetupHelp", "/DisableExternalAIServices \r\nDisables all product features that connect to external AI services over the internet. Only applied during an install. \r\n\r\n     Example: \r\n     c:\\package.exe /DisableExternalAIServices \r\n\r\n"); } }

        private string HelpInstallerUILanguageText { get { return Localizer.Localize("SetupHelp", "/InstallerUILanguage <LanguageCode>\r\nSpecifies the three letter language code of the user interface display language to use instead of the Operating System Language. To view a list of supported language codes, use the /MoreHelp command-line option.\r\n\r\n     Example: \r\n     c:\\package.exe /InstallerUILanguage enu\r\n     All dialogs and prompts are displayed in English. \r\n\r\n"); } }

        private string HelpComponentRequested { get { return Localizer.Localize("SetupHelp", "/ComponentRequested <Components>\r\nSpecifies the comma delimited list of optional components to enable.\r\n\r\n     Example: \r\n     c:\\package.exe /ComponentRequested PreviousJAWSVersion2\r\n\r\n"); } }

        private string HelpMoreHelptText { get { return Localizer.Localize("SetupHelp", "/MoreHelp \r\nDisplays additional help information, if available, about the setup package such as a list of setup types.  The installation process is not performed.  \r\n\r\n     Example: \r\n     c:\\package.exe /MoreHelp \r\n\r\n"); } }

        private string HelpILMAuthText { get { return Localizer.Localize("SetupHelp", "/ILMAuthorize <Product-to-Authorize> <ILM-Authorization-Code>\r\nUses the provided product name and ILM authorization code to activate the product on the first run. The product name provided is the product the license is meant for.\r\n\r\n     Example: \r\n     c:\\package.exe /ILMAuthorize Fusion XXXXXXXXXXXXXXXXXXXX \r\n\r\n"); } }

        /// <summary>
        /// The MoreHelp properties form the expanded window; several end with a heading sentence
        /// and a colon, so the caller must append the matching list (setup types, file types or
        /// language codes) right after them.
        /// </summary>
        private string MoreHelpIntro { get { return Localizer.Localize("SetupHelp", "The following is additional help information about the setup package command-line options.  These commands are not case sensitive.\r\n\r\n"); } }

        /// <summary>
        /// The setup type names that follow this heading are supplied by the next six properties,
        /// in the order InitMoreHelpDlg concatenates them.
        /// </summary>
        private string MoreHelpTypeText { get { return Localizer.Localize("SetupHelp", "/Type <SetupTypeName> \r\nSpecifies the setup type to use instead of the default.  The following is a list of available setup types:\r\n\r\n"); } }

        private string MoreHelpSilentTypeText { get { return Localizer.Localize("SetupHelp", "Silent \r\nSilently installs a typical installation without displaying any installation dialog boxes or prompts.\r\n\r\n"); } }

        private string MoreHelpRepairText { get { return Localizer.Localize("SetupHelp", "Repair \r\nRepairs an existing installation.  During the repair, progress dialogs are displayed and a clicking tone is played.  At the end, you will be prompted to restart your computer.\r\n\r\n"); } }

        private string MoreHelpSilentRepairText { get { return Localizer.Localize("SetupHelp", "SilentRepair \r\nSilently repairs an existing installation without displaying any installation dialog boxes or prompts.\r\n\r\n"); } }

        private string MoreHelpUninstallText { get { return Localizer.Localize("SetupHelp", "Uninstall \r\nUninstalls an existing installation.\r\n\r\n"); } }

        private string MoreHepSilentUninstallText { get { return Localizer.Localize("SetupHelp", "SilentUninstall \r\nSilently uninstalls an existing installation without removing shared components.\r\n\r\n"); } }

        private string MoreHepSilentSharedUninstallText { get { return Localizer.Localize("SetupHelp", "SilentSharedUninstall \r\nSilently uninstalls an existing installation and the shared components.\r\n\r\n"); } }

        /// <summary>
        /// Heading for the AdditionalSettings file types; Default is always listed after it, while
        /// the two DisableExternal types are added conditionally.
        /// </summary>
        private string MoreHelpExtractAdditionalSettingsText { get { return Localizer.Localize("SetupHelp", "/ExtractAdditionalSettings <Path-to-file> <File-Type> \r\nOutputs an example of AdditionalSettings.ini to the specified file. The installation process is not performed.  If the file path includes spaces, the path must be enclosed in quotes. If the output file already exists, it is overwritten.  When the type is specified, an AdditionalSettings.ini file containing predefined setup options is extracted. Available setup types include:\r\n\r\n"); } }

        private string MoreHelpDefaultAdditionalSettingsText { get { return Localizer.Localize("SetupHelp", "Default \r\nExtracts an example AdditionalSettings.ini file to the specified path with commented out options for sections. \r\n\r\n"); } }

        private string MoreHelpDisableExternalServicesAdditionalSettingsText { get { return Localizer.Localize("SetupHelp", "DisableExternalServices \r\nExtracts an AdditionalSettings.ini file to the specified path that disables and prevents the install of product features that connect to external services over the internet. This file should not be used with the /DisableExternalServices command-line option. It is intended as an alternative for Administrators who want more setup customization than the command-line option provides.\r\n\r\n"); } }

        private string MoreHelpDisableExternalAIServicesAdditionalSettingsText { get { return Localizer.Localize("SetupHelp", "DisableExternalAIServices \r\nExtracts an AdditionalSettings.ini file to the specified path that disables and prevents the install of product features that connect to external AI services over the internet. This file should not be used with the /DisableExternalAIServices command-line option. It is intended as an alternative for Administrators who want more setup customization than the command-line option provides.\r\n\r\n"); } }

        /// <summary>
        /// Like the two variants after it, this ends in a heading that expects the formatted
        /// language list to follow immediately.
        /// </summary>
        private string MoreHelpLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCode> \r\nSpecifies the three letter language code of the product language to use instead of the Operating System Language. This language is used when performing a clean install or a Layout. For actions like an update or a repair, the previously installed product language will be used and this option will be ignored.  The following is a list of supported language codes:\r\n\r\n"); } }

        private string MoreHelpMultipleLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCodes> \r\nSpecifies the comma delimited list of the three letter language codes of the product languages to use instead of only the Operating System Language. These languages are used when performing a clean install or a Layout. For actions like an update or a repair, the previously installed product languages will be used and this option will be ignored. The following is a list of supported language codes:\r\n\r\n"); } }

        private string MoreHelpMultipleWithPrimaryLanguageText { get { return Localizer.Localize("SetupHelp", "/Language <LanguageCodes> \r\nSpecifies the comma delimited list of the three letter language codes of the product languages to use instead of only the Operating System Language. These languages are used when performing a clean install or a Layout. During an install, the first product language specified will be used to determine the language of the shortcuts, the default synthesizers, and the default braille drivers. For actions like an update or a repair, the previously installed product languages will be used and this option will be ignored. The following is a list of supported language codes:\r\n\r\n"); } }

        private string MoreHelpInstallerUILanguageText { get { return Localizer.Localize("SetupHelp", "/InstallerUILanguage <LanguageCode>\r\nSpecifies the three letter language code of the user interface display language to use instead of the Operating System Language. The following is a list of supported language codes:\r\n\r\n"); } }

        /// <summary>
        /// Not passed through Localizer; string.Format fills {0} with a language's DisplayName and
        /// {1} with its TLA, and each entry ends in a blank line to match the paragraph spacing.
        /// </summary>
        private string m_moreHelpLanguageInfoTextFormat = "{0}: {1}\r\n\r\n";

        /// <summary>
        /// useLargeFont and mtaInterfaceQueue go straight to the CustomWindow base; the remaining
        /// flags are only stored here and take effect when an Init method runs.
        /// </summary>
        public HelpDlg(bool useLargeFont, UIMTAInterfaceQueue mtaInterfaceQueue, bool languageSelectionEnabled, bool enableMultiLanguagesSelection, bool shouldDisplayPrimaryLanguageInfo, bool shouldDisplayDisableExternalServicesInfo, bool shouldDisplayDisableExternalAIServicesInfo)
            : base(useLargeFont, mtaInterfaceQueue)
        {
            // Must run before any Init method touches HelpTextBox, because it creates the controls
            // declared in the XAML.
            InitializeComponent();
            m_languageSelectionEnabled = languageSelectionEnabled;
            m_enableMultiLanguagesSelection = enableMultiLanguagesSelection;
            m_shouldDisplayPrimaryLanguageInfo = shouldDisplayPrimaryLanguageInfo;
            m_shouldDisplayDisableExternalServicesInfo = shouldDisplayDisableExternalServicesInfo;
            m_shouldDisplayDisableExternalAIServicesInfo = shouldDisplayDisableExternalAIServicesInfo;
        }

        /// <summary>
        /// Fills the short help window. The fixed option paragraphs come first, then the optional
        /// language, component and external-service paragraphs, and /MoreHelp is always last.
        /// </summary>
        public void InitHelpDlg(string title)
        {
            Title = title;
            // Uses assignment rather than +=, so any earlier text, including from a previous
            // InitMoreHelpDlg call, is discarded before the appends below.
            HelpTextBox.Text = HelpIntro + HelpHelpText + HelpExtractSettingsText + HelpReplaceSettingsText + HelpExtractAdditionalSettingsText + HelpLogText + HelpSilentText + HelpLayoutText + HelpTypeText + HelpILMAuthText;
            // With all three language flags true, the result is the multi-language-with-primary
            // /Language paragraph followed by the /InstallerUILanguage paragraph; with this flag
            // false, neither is shown.
            if (m_languageSelectionEnabled)
            {
                // When multi-selection is off, the single-code wording is used regardless of
                // m_shouldDisplayPrimaryLanguageInfo.
                if (!m_enableMultiLanguagesSelection)
                {
                    HelpTextBox.Text += HelpLanguageText;
                }
                else if (!m_shouldDisplayPrimaryLanguageInfo)
                {
                    HelpTextBox.Text += HelpMultipleLanguageText;
                }
                else
                {
                    // Reached only when multi-selection is on and primary-language info is
                    // requested.
                    HelpTextBox.Text += HelpMultipleWithPrimaryLanguageText;
                }
                // The installer UI language option is tied to the same master switch as product
                // language, so it is hidden whenever language selection is disabled.
                HelpTextBox.Text += HelpInstallerUILanguageText;
            }
            // Always included, independent of every flag.
            HelpTextBox.Text += HelpComponentRequested;
            // The two external-service checks are independent; either, both or neither paragraph
            // may appear, in this fixed order.
            if (m_shouldDisplayDisableExternalServicesInfo)
            {
                HelpTextBox.Text += HelpDisableExternalServices;
            }
            if (m_shouldDisplayDisableExternalAIServicesInfo)
            {
                HelpTextBox.Text += HelpDisableExternalAIServices;
            }
            // Appended unconditionally last, so the short window always ends by pointing to the
            // expanded help.
            HelpTextBox.Text += HelpMoreHelptText;

        }

        /// <summary>
        /// Fills the expanded help window. supportedSetupLanguages is only enumerated when
        /// m_languageSelectionEnabled is true; then a null list throws NullReferenceException at
        /// the foreach, while an empty list leaves the language headings with nothing listed under
        /// them.
        /// </summary>
        public void InitMoreHelpDlg(string title, List<Language> supportedSetupLanguages)
        {
            Title = title;
            // Assignment resets the text. The setup type names Silent, Repair, SilentRepair,
            // Uninstall, SilentUninstall and SilentSharedUninstall and the Default
            // AdditionalSettings type are always listed.
            HelpTextBox.Text = MoreHelpIntro + MoreHelpTypeText + MoreHelpSilentTypeText + MoreHelpRepairText + MoreHelpSilentRepairText + MoreHelpUninstallText + MoreHepSilentUninstallText + MoreHepSilentSharedUninstallText + MoreHelpExtractAdditionalSettingsText + MoreHelpDefaultAdditionalSettingsText;
            // These conditional file-type entries extend the AdditionalSettings list started
            // above, so they must be appended before any language text.
            if (m_shouldDisplayDisableExternalServicesInfo)
            {
                HelpTextBox.Text += MoreHelpDisableExternalServicesAdditionalSettingsText;
            }
            if (m_shouldDisplayDisableExternalAIServicesInfo)
            {
                HelpTextBox.Text += MoreHelpDisableExternalAIServicesAdditionalSettingsText;
            }
            // All language output sits inside this block; with the flag false, the expanded window
            // ends after the AdditionalSettings types.
            if (m_languageSelectionEnabled)
            {
                // Built once and reused for both the product-language and installer-UI-language
                // headings below, so both show the same entries in list order.
                string languageInfo = "";
                foreach (Language language in supportedSetupLanguages)
                {
                    // For example, a Language with DisplayName "English" and TLA "enu" yields
                    // "English: enu" followed by a blank line; entries are added in list order
                    // with no sorting or duplicate removal.
                    languageInfo += string.Format(m_moreHelpLanguageInfoTextFormat, language.DisplayName, language.TLA);
                }
                // Same three-way choice as in InitHelpDlg, but each heading is followed by the
                // formatted language list.
                if (!m_enableMultiLanguagesSelection)
                {
                    HelpTextBox.Text += MoreHelpLanguageText + languageInfo;
                }
                else if (!m_shouldDisplayPrimaryLanguageInfo)
                {
                    HelpTextBox.Text += MoreHelpMultipleLanguageText + languageInfo;
                }
                else
                {
                    HelpTextBox.Text += MoreHelpMultipleWithPrimaryLanguageText + languageInfo;
                }
                // The same languageInfo string is appended a second time, under the installer UI
                // heading.
                HelpTextBox.Text += MoreHelpInstallerUILanguageText + languageInfo;
            }
        }

        /// <summary>
        /// Handles the OK button.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without setting any result, so it reports the same outcome as any
            // other way of closing it.
            Close();
        }
    }
}
