using System;
using System.IO;
using System.Text.RegularExpressions;
using PELDERIX;
using PELDERIX.DtmContext;
using PELDERIX.Fdt1DtmContextManagement;
using PELDERIX.Fdt2DtmContextManagement;
using PELDERIX.Logging;
using PELDERIX.ServiceClients;
using PELDERIX.UIFrameCore;
using Xunit;

namespace Tests
{
    public class TraceListenerTests
    {
        [Fact]
        public void WriteLineStartsWithTheTimeAndWriteDoesNot()
        {
            StringWriter output = new StringWriter();
            TextWriterTraceListenerWithTime listener = new TextWriterTraceListenerWithTime(output);
            // Allows one second of slack below, in case the printed time has a coarser resolution
            // than DateTime.Now.
            DateTime before = DateTime.Now.AddSeconds(-1);
            listener.WriteLine("first");
            listener.Write("second");
            string[] lines = output.ToString().Split(Environment.NewLine);
            Assert.EndsWith(" first", lines[0]);
            // Everything before " first" has to parse as the time of writing.
            DateTime time = DateTime.Parse(lines[0].Substring(0, lines[0].Length - " first".Length));
            Assert.InRange(time, before, DateTime.Now);
            // Write adds no time prefix, so the second line is the bare text.
            Assert.Equal("second", lines[1]);
        }
    }

    public class ServiceClientTests : FrameFixture
    {
        [Fact]
        public void InitializeUninitializeAndInitializeAgain()
        {
            Assert.True(Core.IsInitialized);
            Assert.IsType<ServiceClientProvider>(Core.ServiceClientProvider);
            Load("A", FAFdtVersion.Fdt11x, true);
            Core.Uninitialize();
            Assert.False(Core.IsInitialized);
            // Once uninitialized, reading the provider is expected to throw, not return null.
            Assert.Throws<NullReferenceException>(() => Core.ServiceClientProvider);

            Initialize();
            Assert.True(Core.IsInitialized);
            Load("B", FAFdtVersion.Fdt11x, true);
            Assert.NotNull(Core.GetDtmContext("B"));
            // An explicit Uninitialize is not expected to raise a shutdown event.
            Assert.Equal(0, Events.Count("shutdown"));
        }

        [Fact]
        public void InitializeWithNoServerLeavesTheFrameUninitialized()
        {
            Core.Uninitialize();
            // With the listener stopped the connection is refused, and Initialize is expected to
            // fail without throwing.
            Server.Stop();
            Initialize();
            Assert.False(Core.IsInitialized);
        }

        [Fact]
        public void GetServiceClientProviderRoutesByFdtVersion()
        {
            // The version text is expected to be trimmed and compared case-insensitively; "FDT2"
            // and any unrecognized text both fall through to the default provider.
            Assert.IsType<FDT1ServiceClientProvider>(Core.GetServiceClientProvider(" fdt1 "));
            Assert.Same(Core.ServiceClientProvider, Core.GetServiceClientProvider("FDT2"));
            Assert.Same(Core.ServiceClientProvider, Core.GetServiceClientProvider("other"));
        }

        [Fact]
        public void StoppingTheServerRaisesShutdownOnce()
        {
            Server.Stop();
            Assert.True(Events.WaitFor("shutdown"));
            Assert.Throws<FAServerNotFoundException>(() => Core.ServiceClientProvider.DtmLifeCycle.Unload("A"));
            // The failed Unload after the disconnect must not raise a second shutdown.
            Assert.Equal(1, Events.Count("shutdown"));
        }
    }

    public class DtmContextTests : FrameFixture
    {
        [Fact]
        public void LoadsFdt2AndFdt1Dtms()
        {
            // Fdt12x is expected to yield an FDT2 context and Fdt11x an FDT1 context.
            Load("A", FAFdtVersion.Fdt12x, true);
            Load("B", FAFdtVersion.Fdt11x, true);
            Assert.IsType<Fdt2DtmContext>(Core.GetDtmContext("A"));
            Assert.IsType<Fdt1DtmContext>(Core.GetDtmContext("B"));
        }

        [Fact]
        public void LoadingALoadedTagFailsAndKeepsTheFirstContext()
        {
            Load("A", FAFdtVersion.Fdt12x, true);
            IDtmContext first = Core.GetDtmContext("A");
            Load("A", FAFdtVersion.Fdt12x, false);
            Assert.Same(first, Core.GetDtmContext("A"));
        }

        [Fact]
        public void ReloadsALoadedDtm()
        {
            Load("A", FAFdtVersion.Fdt11x, true);
            Core.DtmLifeCycleManagement.ReloadDtm("A", new FAInstanceDataInfo(), new FADtmInfo());
            Assert.True(Events.WaitFor("reloaded A True"));
        }

        [Fact]
        public void UnloadsALoadedDtmAndAcceptsAnUnknownTag()
        {
            Core.DtmLifeCycleManagement.UnloadDtm("never");
            Assert.Contains("unloaded never True", Events.Text);

            Load("A", FAFdtVersion.Fdt12x, true);
            Core.DtmLifeCycleManagement.UnloadDtm("A");
            Assert.True(Events.WaitFor("unloaded A True"));
            Assert.Null(Core.GetDtmContext("A"));

            // the unloaded context no longer answers the DTM's UI requests
            Load("A", FAFdtVersion.Fdt12x, true);
            // Two lines are required because the first load's "loaded A True" is still in Events.
            Assert.True(Events.WaitFor("loaded A True", 2));
            Server.Broadcast("UI A ShowProgressSequence");
            Server.Broadcast("UI A OpenDtmUiSequence");
            Assert.True(TraceLog.WaitFor("A: UI request OpenDtmUiSequence"));
            // Both lines go over one connection in order, so by the time OpenDtmUiSequence is
            // traced, ShowProgressSequence was handled too; a count of exactly 1 means only the
            // new context took it.
            Assert.Equal(1, TraceLog.Count("A: UI request ShowProgressSequence"));
        }

        [Fact]
        public void UiTraceLogReachesContextLocalLoggerAndServer()
        {
            Load("A", FAFdtVersion.Fdt12x, true);
            DtmLogger logger = new DtmLogger((IFdt2DtmContext)Core.GetDtmContext("A"));
            logger.ProcessUiTraceLog(new TraceLoggerInfo("hello"));
            Assert.Contains("A: UI trace: hello", TraceLog.Text);
            Assert.Contains("Trace: hello", TraceLog.Text);
            Assert.True(ServerLog.WaitFor("LOG hello"));

            Server.Stop();
            Assert.True(Events.WaitFor("shutdown"));
            // After shutdown the local trace lines are still expected, even though the server can
            // no longer be reached.
            logger.ProcessUiTraceLog(new TraceLoggerInfo("later"));
            Assert.Contains("A: UI trace: later", TraceLog.Text);
            Assert.Contains("Trace: later", TraceLog.Text);
        }

        [Fact]
        public void UiAuditTrailLogReachesContextAndLocalLogger()
        {
            Load("A", FAFdtVersion.Fdt12x, true);
            new DtmLogger((IFdt2DtmContext)Core.GetDtmContext("A")).ProcessUiAuditTrailLog(new AuditTrailLoggerInfo("changed"));
            Assert.Contains("A: UI audit trail: changed", TraceLog.Text);
            Assert.Contains("Audit: changed", TraceLog.Text);
        }
    }

    public class SequenceTests : FrameFixture
    {
        [Fact]
        public void RequestsOfOneTypeReuseThePooledSequence()
        {
            Load("A", FAFdtVersion.Fdt12x, true);
            Server.Broadcast("UI A ShowProgressSequence");
            Server.Broadcast("UI A ShowProgressSequence");
            Server.Broadcast("UI A UpdateProgressSequence");
            Assert.True(TraceLog.WaitFor("A: UI request UpdateProgressSequence"));
            // Captures the sequence id that follows each traced request for A.
            MatchCollection ids = Regex.Matches(TraceLog.Text, "A: UI request \\w+, sequence (\\S+)");
            Assert.Equal(3, ids.Count);
            // Both ShowProgressSequence requests report the same id, while UpdateProgressSequence
            // reports another.
            Assert.Equal(ids[0].Groups[1].Value, ids[1].Groups[1].Value);
            Assert.NotEqual(ids[0].Groups[1].Value, ids[2].Groups[1].Value);
        }

        [Fact]
        public void AnUnknownSequenceIsLoggedAndTheNextRequestWorks()
        {
            Load("A", FAFdtVersion.Fdt12x, true);
            Server.Broadcast("UI A NoSuchSequence");
            Server.Broadcast("UI A ShowProgressSequence");
            Assert.True(TraceLog.WaitFor("A: UI request ShowProgressSequence"));
            // The failed request is expected to be traced as an Error that names OnUiRequest and
            // the unknown sequence.
            Assert.Matches("Error .*OnUiRequest.*NoSuchSequence", TraceLog.Text);
        }
    }
}
