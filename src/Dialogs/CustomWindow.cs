using System;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ManagedSetupSupport.Anchor;
using ManagedSetupSupport.Unmanaged;
using ManagedSetupSupport.UI;

namespace ManagedSetupUI.Dialogs
{
    /// <summary>
    /// Base for exclusive setup windows: forces itself to the foreground, locks foreground changes
    /// while active, and takes back focus from the Burn engine's message window.
    /// </summary>
    public class CustomWindow : AnchoredWindow
    {
        protected bool m_isClosed = false;
        protected System.Windows.Threading.Dispatcher m_uiThreadDispatcher;
        protected UIMTAInterfaceQueue m_mtaInterfaceQueue;

        /// <summary>
        /// Compared case-insensitively against the foreground window's class name in OnDeactivated.
        /// </summary>
        private const string WixBurnMessageWindowClassName = "WixBurnMessageWindow";
        private bool m_isFirstActivation = true;

        public CustomWindow(bool useLargeFont, UIMTAInterfaceQueue mtaInterfaceQueue)
        {
            m_mtaInterfaceQueue = mtaInterfaceQueue;
            Closed += CustomWindow_Closed;

            // Mirrors the layout for right-to-left UI cultures such as Arabic or Hebrew.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            this.UseLayoutRounding = true;

            if (useLargeFont)
            {
                UseLargeFont();
            }

            // Dispatcher.CurrentDispatcher will create a Dispatcher object
            // which is associated with the thread if it does not have one yet.
            this.m_uiThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Releases the foreground lock taken in OnActivated so other windows can come forward once
        /// this one is gone.
        /// </summary>
        void CustomWindow_Closed(object sender, EventArgs e)
        {
            m_isClosed = true;

            try
            {
                User32.LockSetForegroundWindow(User32.LSFW_UNLOCK);
            }
            // Catch any exceptions because this is a non critical UI feature
            // that attempts to restore focus to the Burn engine
            catch (Exception)
            { }
        }

        // Since this is an exclusive UI window, it must force itself
        // to be the foreground window every time it activates.
        protected override void OnActivated(System.EventArgs e)
        {
            // SetForegroundWindow runs before LockSetForegroundWindow so the lock protects this
            // window's foreground state.
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                if (helper != null)
                {
                    IntPtr handle = helper.Handle;
                    User32.SetForegroundWindow(handle);
                }
            }
            // Catch any exceptions because this is a non critical UI feature
            // that attempts to restore focus to the Burn engine
            catch (Exception)
            { }

            try
            {
                // Only the first activation moves focus; later reactivations keep the user's
                // current focus.
                if (m_isFirstActivation)
                {
                    // Move keyboard focus to the first focusable element on the first activation.
                    m_isFirstActivation = false;
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }
            }
            // Catch any exceptions because this is a non critical UI feature
            // that attempts to restore focus to the Burn engine
            catch (Exception)
            { }

            try
            {
                User32.LockSetForegroundWindow(User32.LSFW_LOCK);
            }
            // Catch any exceptions because this is a non critical UI feature
            // that attempts to restore focus to the Burn engine
            catch (Exception)
            { }
            base.OnActivated(e);
        }

        /// <summary>
        /// Unlocks first so the next foreground window can activate, then checks whether that
        /// window is the Burn engine's.
        /// </summary>
        protected override void OnDeactivated(System.EventArgs e)
        {
            try
            {
                User32.LockSetForegroundWindow(User32.LSFW_UNLOCK);
            }
            // Catch any exceptions because this is a non critical UI feature
            // that attempts to force focus to exclusive UI windows
            catch (Exception)
            { }

            base.OnDeactivated(e);

            // If an exclusive UI window is deactivated by the Burn engine's UI window,
            // try to reactivate the exclusive UI window after the Burn engine finishes activation.
            try
            {
                IntPtr handle = User32.GetForegroundWindow();
                StringBuilder className = new StringBuilder(256);
                // A zero count means the class name could not be read, and no reactivation is
                // attempted.
                int count = User32.GetClassName(handle, className, className.Capacity);
                if (0 != count)
                {
                    if (0 == string.Compare(className.ToString(), WixBurnMessageWindowClassName, true))
                    {
                        // Use Dispatcher.InvokeAsync to schedule the reactivation code to run
                        // after the Burn engine's UI window finishes activation.
                        this.Dispatcher.InvokeAsync(new System.Action(() =>
                        {
                            m_mtaInterfaceQueue.LogInfo("Window Deactivated by WixBurnMessageWindow. Attempting to reactivate.");
                            if(this.Activate())
                            {
                                m_mtaInterfaceQueue.LogInfo("Successfully Reactivated Window!");
                            }
                        }), System.Windows.Threading.DispatcherPriority.Send);
                    }
                }
            }
            // Catch any exceptions because this is a non critical UI feature
            // that tries to fix focus-related issues
            catch (Exception)
            { }
        }

        void UseLargeFont()
        {
            double fontSize = UIHelper.GetLargeFontSize();
            this.FontSize = fontSize;
        }
    }
}
