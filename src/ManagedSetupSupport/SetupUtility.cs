using System.Runtime.InteropServices;

namespace ManagedSetupSupport
{
    public static class SetupUtility
    {
        private const uint SPI_GETSCREENREADER = 0x0046;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        /// <summary>
        /// True while a screen reader runs, as Windows reports it; the narrator prompt and the
        /// self-voicing stand down then.
        /// </summary>
        public static bool IsKnownSpeechProductRunning()
        {
            bool isScreenReaderRunning = false;
            if (!SystemParametersInfo(SPI_GETSCREENREADER, 0, ref isScreenReaderRunning, 0))
            {
                return false;
            }

            return isScreenReaderRunning;
        }
    }
}
