using System.Threading;

namespace ManagedSetupSupport.Anchor
{
    /// <summary>
    /// Counts the anchors that open windows hold, so the engine's shutdown can wait until the
    /// last window has closed.
    /// </summary>
    public static class ManagedAnchor
    {
        private static readonly object m_lock = new object();
        private static int m_anchorCount;

        public static void AddAnchor()
        {
            lock (m_lock)
            {
                m_anchorCount++;
            }
        }

        public static void ReleaseAnchor()
        {
            lock (m_lock)
            {
                m_anchorCount--;
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Blocks until no anchor is held.
        /// </summary>
        public static void WaitForAnchors()
        {
            lock (m_lock)
            {
                while (m_anchorCount > 0)
                {
                    Monitor.Wait(m_lock);
                }
            }
        }
    }
}
