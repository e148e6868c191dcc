using System;
using System.Windows;

namespace ManagedSetupSupport.Anchor
{
    /// <summary>
    /// A window that holds an anchor from when it is shown until it is closed.
    /// </summary>
    public class AnchoredWindow : Window
    {
        private bool m_isHoldingAnchor;

        protected override void OnSourceInitialized(EventArgs e)
        {
            if (!m_isHoldingAnchor)
            {
                m_isHoldingAnchor = true;
                ManagedAnchor.AddAnchor();
            }
            base.OnSourceInitialized(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (m_isHoldingAnchor)
            {
                m_isHoldingAnchor = false;
                ManagedAnchor.ReleaseAnchor();
            }
        }
    }
}
