using System.Threading;
using System.Windows.Threading;

namespace ManagedSetupUI
{
    // This class starts a new UI thread and exposes that thread's dispatcher.

    internal class UIThreadManager
    {
        private AutoResetEvent m_threadStartEvent = new AutoResetEvent(false);
        private Thread m_thread;

        /// <summary>
        /// Blocks the caller up to 10 seconds until the new thread has created its dispatcher; if
        /// it does not signal in time, a ThreadStateException is thrown and uiDispatcher is not
        /// assigned.
        /// </summary>
        public void CreateThread(out Dispatcher uiDispatcher)
        {
            m_thread = new Thread(ThreadProc);
            // WPF windows require a single-threaded apartment, so this must be set before Start.
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();

            if (WaitHandle.WaitAny(new WaitHandle[] { m_threadStartEvent }, 10000) == 0)
            {
                uiDispatcher = Dispatcher.FromThread(m_thread);
            }
            else
            {
                throw new ThreadStateException();
            }
        }

        /// <summary>
        /// Safe to call repeatedly or before CreateThread: a null thread or a thread without a
        /// dispatcher is skipped.
        /// </summary>
        public void ExitThread()
        {
            if (m_thread != null)
            {
                Dispatcher uiThreadDispatcher = Dispatcher.FromThread(m_thread);
                if (uiThreadDispatcher != null)
                {
                    // Ends Dispatcher.Run on the UI thread so ThreadProc returns and the thread
                    // can exit.
                    uiThreadDispatcher.InvokeShutdown();
                }
            }

            m_thread = null;
        }

        private void ThreadProc()
        {
            // Initially the current thread does NOT have a Dispatcher;
            // accessing CurrentDispatcher creates one for this thread.
            _ = Dispatcher.CurrentDispatcher;

            // This call is critical in order to make sure the UI thread
            // notifies the parent thread that it is indeed started.
            m_threadStartEvent.Set();
            // Blocks here, pumping messages, until InvokeShutdown is called from ExitThread.
            Dispatcher.Run();
        }
    }
}
