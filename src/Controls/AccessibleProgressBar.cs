using System;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using Localizer = LocalizerDotNetAPI.Localizer;

namespace ManagedSetupUI.Controls
{
    /// <summary>
    /// Accessible progress bar.
    /// </summary>
    class AccessibleProgressBar : ProgressBar
    {        
        /// <summary>
        /// Sets a custom Automation Peer. This overrides the normal automation peer for the control.
        /// </summary>
        /// <returns>Returns a Custom Automation Peer for Accessible Progress Bar</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Replacing the peer is what exposes the Value pattern to screen readers.
            return new AccessibleProgressBarAutomationPeer(this);
        }
    }

    /// <summary>
    /// AccessibleProgressBarAutomationPeer is a custom automation peer defined for progress bar.
    /// Reason for custom automation peer, IValueProvider not getting implemented for the default automation peer.
    /// IValueProvider implemented on the custom peer, thus returning the value for progress bar.
    /// </summary>
    class AccessibleProgressBarAutomationPeer : ProgressBarAutomationPeer, IValueProvider
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner"></param>
        public AccessibleProgressBarAutomationPeer(System.Windows.Controls.ProgressBar owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets a pattern the peer.
        /// </summary>
        /// <param name="patternInterface">Indicate the pattern to be implemented.</param>
        /// <returns>Reference to the AccessibleProgressBarAutomationPeer.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
            {
                // This peer answers the Value pattern itself; all other patterns come from the
                // standard progress bar peer.
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets a value indicating whether the value of a control is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the value of the upgrade progress bar, reads the current value of the progress bar.
        /// </summary>
        public string Value
        {
            get
            {
                // The object on which the automation peer is created.
                System.Windows.Controls.ProgressBar progressBar = Owner as System.Windows.Controls.ProgressBar;

                // Defensive check.
                if (progressBar == null)
                {
                    return string.Empty;
                }

                try
                {
                    // Reports the raw Value with a percent sign, so it reads as a percentage only
                    // when Maximum is 100; e.g. 42.5 becomes "42.5%".
                    return string.Format("{0}%", progressBar.Value.ToString());
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the value of the progress bar, called by Narrator App.
        /// SetValue is not in use at all, from the narrator side.
        /// </summary>
        /// <param name="value"> Input message. </param>
        public void SetValue(string value)
        {
            // We do not want to set the value from narrator. So throw exception.
            throw new InvalidOperationException("Operation cannot be performed. Value is read only.");
        }
    }
}
