/*
 * Builds the window text and button sizes the setup dialogs share. Every action-specific text goes
 * through LocalizeForAction. It picks one of five English templates for Install, Repair,
 * Uninstall, Layout or any other action and localizes only that one. The caller's product name is
 * then put into {0}, so a translated template has to keep that placeholder. The font and button
 * helpers read WPF system and layout values and hold no state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LocalizerDotNetAPI;
using StandardSetupTypeLib;

namespace ManagedSetupSupport.UI
{
    /// <summary>
    /// Font, button and text helpers shared by the setup dialogs. Every text is localized.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Half again the default window font, the system message font.
        /// </summary>
        public static double GetLargeFontSize()
        {
            // With a message font size of 12, for example, the result is 18.
            return SystemFonts.MessageFontSize * 1.5;
        }

        /// <summary>
        /// Gives both buttons the width of the wider one. Before layout both widths are zero, and
        /// the buttons are left as they are.
        /// </summary>
        public static void ResizeButtons(ref Button firstButton, ref Button secondButton)
        {
            // ActualWidth is filled in only after layout, so this has an effect only when called
            // once both buttons have been measured.
            double width = Math.Max(firstButton.ActualWidth, secondButton.ActualWidth);
            if (width > 0)
            {
                // Setting MinWidth rather than Width keeps the buttons equal while still letting
                // either one grow for longer text.
                firstButton.MinWidth = width;
                secondButton.MinWidth = width;
            }
        }

        /// <summary>
        /// The action's verb, such as "Install"; any action other than the four of the setup
        /// dialog, Help for one, gets "Setup".
        /// </summary>
        public static string CreateStandardSetupActionString(StandardSetupAction action)
        {
            return LocalizeForAction(action, "Install", "Repair", "Uninstall", "Layout", "Setup");
        }

        public static string CreateProductSetupTitleString(string productName, StandardSetupAction action)
        {
            // Both parts are localized, the "{0} Setup - {1}" pattern here and the action verb
            // inside CreateStandardSetupActionString. For Repair and a product named P, the
            // English result is "P Setup - Repair".
            return string.Format(Localizer.Localize("{0} Setup - {1}"), productName, CreateStandardSetupActionString(action));
        }

        public static string CreateProductSetupWelcomeString(string productName, StandardSetupAction action)
        {
            // The template is chosen by action and localized before string.Format runs, so the
            // product name is never passed through the localizer.
            return string.Format(LocalizeForAction(action,
                "Welcome to the {0} installation",
                "Welcome to the {0} repair",
                "Welcome to the {0} uninstall",
                "Welcome to the {0} layout",
                "Welcome to the {0} setup"), productName);
        }

        public static string CreateProductSetupPerformingString(string productName, StandardSetupAction action)
        {
            return string.Format(LocalizeForAction(action,
                "Installing {0}",
                "Repairing {0}",
                "Uninstalling {0}",
                "Creating the {0} layout",
                "Setting up {0}"), productName);
        }

        public static string CreateProductSetupCancelledString(string productName, StandardSetupAction action)
        {
            return string.Format(LocalizeForAction(action,
                "The {0} installation was cancelled",
                "The {0} repair was cancelled",
                "The {0} uninstall was cancelled",
                "The {0} layout was cancelled",
                "The {0} setup was cancelled"), productName);
        }

        public static string CreateProductSetupCompletedString(string productName, StandardSetupAction action)
        {
            return string.Format(LocalizeForAction(action,
                "The {0} installation is complete",
                "The {0} repair is complete",
                "The {0} uninstall is complete",
                "The {0} layout is complete",
                "The {0} setup is complete"), productName);
        }

        public static string CreateProductSetupFailedString(string productName, StandardSetupAction action)
        {
            return string.Format(LocalizeForAction(action,
                "The {0} installation failed",
                "The {0} repair failed",
                "The {0} uninstall failed",
                "The {0} layout failed",
                "The {0} setup failed"), productName);
        }

        public static string CreateProductSetupCompletedWithActivationString(string productName)
        {
            // {0} appears twice in this template, and string.Format puts the same product name in
            // both places. This text does not depend on the action.
            return string.Format(Localizer.Localize("The {0} installation is complete. Activate {0} when it first starts."), productName);
        }

        /// <summary>
        /// The default branch covers every action other than the four named ones and returns the
        /// localized "other" text.
        /// </summary>
        private static string LocalizeForAction(StandardSetupAction action, string install, string repair, string uninstall, string layout, string other)
        {
            switch (action)
            {
                case StandardSetupAction.StandardSetupActionInstall:
                    return Localizer.Localize(install);
                case StandardSetupAction.StandardSetupActionRepair:
                    return Localizer.Localize(repair);
                case StandardSetupAction.StandardSetupActionUninstall:
                    return Localizer.Localize(uninstall);
                case StandardSetupAction.StandardSetupActionLayout:
                    return Localizer.Localize(layout);
                default:
                    return Localizer.Localize(other);
            }
        }
    }
}
