/*
 * Checks that ProgressTickManager only logs and does not throw when it has no audio folder.
 */
using ManagedSetupUI.Audio;
using Xunit;

namespace ManagedSetupUI.Tests
{
    public class ProgressTickManagerTests
    {
        [Fact]
        public void WithoutAnAudioFolderInitializeFailsAndTicksAreIgnored()
        {
            var manager = new ProgressTickManager();
            // Before Initialize there is no logger yet, so the call is ignored silently.
            manager.BeginPlayingProgressTicks(10);

            var logging = new RecordingLogging(0);
            // A null audio folder makes Initialize log an exception and leaves the manager
            // uninitialized. The next tick request is therefore refused with a logged error.
            manager.Initialize(logging, null);
            manager.BeginPlayingProgressTicks(10);

            // The lines are read without waiting, which shows these log calls reach the logger
            // before the calls return.
            Assert.Equal(2, logging.Lines.Count);
            Assert.StartsWith("Error: Exception occurred while initializing progress tick audio.", logging.Lines[0]);
            Assert.Equal("Error: Progress Tick Manager not initialized. Ignoring the BeginPlayingProgressTicks function call.", logging.Lines[1]);
        }
    }
}
