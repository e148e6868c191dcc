/*
 * Checks UIMTAInterfaceQueue, which passes the UI's calls to the engine's logging and callback
 * objects on a worker thread. The tests cover copying the startup data, adding a time stamp to log
 * lines, keeping the order of callback calls, and refusing calls made before Initialize or
 * SetUICallback. Each test waits on the test doubles' CountdownEvent for at most ten seconds
 * before reading what was recorded.
 */
using System;
using System.Threading;
using StandardSetupTypeLib;
using Xunit;

namespace ManagedSetupUI.Tests
{
    public class UIMTAInterfaceQueueTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Matches a time of day such as 09:41:07 that the queue inserts between the line's kind
        /// and its message.
        /// </summary>
        private const string TimeStamp = @"\d\d:\d\d:\d\d";

        [Fact]
        public void StartSetupHandsTheEngineAFreshCopyOfTheDataOnTheWorkerThread()
        {
            var callback = new RecordingCallback(1);
            var queue = new UIMTAInterfaceQueue();
            queue.Initialize(new RecordingLogging(0));
            queue.SetUICallback(callback);
            var data = new FixedUIData();

            // The handle goes in as an IntPtr and comes out at the engine as a uint, so 0x1234
            // must arrive unchanged.
            queue.StartSetup(data, new IntPtr(0x1234));

            Assert.True(callback.Received.Wait(Timeout));
            // A different object shows that the queue passed a copy rather than the caller's data.
            // The values checked below show the copy is complete.
            Assert.NotSame(data, callback.StartSetupData);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, callback.StartSetupThreadId);
            Assert.Equal(0x1234u, callback.StartSetupHWND);

            IStandardUIData received = callback.StartSetupData;
            StandardSetupAction action;
            received.GetSetupAction(out action);
            bool isUpgrade, removeShared, removeUserSettings, version2, version1, silentMigration;
            received.GetIsUpgrade(out isUpgrade);
            received.GetRemoveShared(out removeShared);
            received.GetRemoveUserSettings(out removeUserSettings);
            received.GetIsPreviousJAWSVersion2Selected(out version2);
            received.GetIsPreviousJAWSVersion1Selected(out version1);
            received.GetIsSilentMigrationSelected(out silentMigration);
            string supported, selected;
            received.GetSupportedSetupLanguages(out supported);
            received.GetSelectedSetupLanguages(out selected);

            Assert.Equal(StandardSetupAction.StandardSetupActionUninstall, action);
            // In order, these are upgrade, remove shared, remove user settings, version 2, version
            // 1 and silent migration, matching FixedUIData.
            Assert.Equal(new[] { true, false, true, true, false, true },
                         new[] { isUpgrade, removeShared, removeUserSettings, version2, version1, silentMigration });
            Assert.Equal("enu,deu,fra", supported);
            Assert.Equal("deu", selected);
        }

        [Fact]
        public void LogCallsReachTheEngineStampedWithTheTimeOfTheCall()
        {
            var logging = new RecordingLogging(4);
            var queue = new UIMTAInterfaceQueue();
            queue.Initialize(logging);

            queue.LogInfo("info");
            queue.LogError("error");
            queue.LogHRMessage(unchecked((int)0x80004005), "failed");
            queue.LogHR(5);

            Assert.True(logging.Received.Wait(Timeout));
            Assert.Equal(4, logging.Lines.Count);
            Assert.Matches("^Info: " + TimeStamp + ": info$", logging.Lines[0]);
            Assert.Matches("^Error: " + TimeStamp + ": error$", logging.Lines[1]);
            Assert.Matches("^HR 80004005: " + TimeStamp + ": failed$", logging.Lines[2]);
            // For LogHR the time stamp stands alone, with no trailing separator or message.
            Assert.Matches("^HR 5: " + TimeStamp + "$", logging.Lines[3]);
        }

        [Fact]
        public void EngineCallsArriveInTheOrderMadeWithTheirValues()
        {
            var callback = new RecordingCallback(6);
            var queue = new UIMTAInterfaceQueue();
            queue.Initialize(new RecordingLogging(0));
            queue.SetUICallback(callback);

            queue.EndSetup(EndSetupStatus.EndSetupStatusCancel);
            queue.RebootHandled(true);
            queue.ErrorHandled();
            queue.CompleteHandled();
            queue.OnUIError();
            queue.SetPauseSetup(false);

            Assert.True(callback.Received.Wait(Timeout));
            // Six calls made from one thread must arrive in the same order, each with its argument
            // unchanged.
            Assert.Equal(new[] { "EndSetup EndSetupStatusCancel", "RebootHandled True", "ErrorHandled",
                                 "CompleteHandled", "OnUIError", "SetPauseSetup False" },
                         callback.Calls);
        }

        [Fact]
        public void MisuseIsRefused()
        {
            var queue = new UIMTAInterfaceQueue();
            // Before Initialize, both log calls and engine calls are refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => queue.LogInfo("too early"));
            Assert.Throws<InvalidOperationException>(() => queue.CompleteHandled());
            Assert.Throws<ArgumentNullException>(() => queue.Initialize(null));

            queue.Initialize(new RecordingLogging(0));
            // After Initialize but before SetUICallback, engine calls are still refused. Logging
            // is allowed from this point on.
            Assert.Throws<InvalidOperationException>(() => queue.EndSetup(EndSetupStatus.EndSetupStatusDefault));
            Assert.Throws<InvalidOperationException>(() => queue.StartSetup(new FixedUIData(), IntPtr.Zero));
            Assert.Throws<ArgumentNullException>(() => queue.SetUICallback(null));
        }
    }
}
