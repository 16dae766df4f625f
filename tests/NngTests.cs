/*
 * Tests the publish and request messaging: a Listener subscribes to every topic of a publisher
 * address and keeps each message, and the tests wait for topics and compare their JSON. They check
 * that the system publisher answers on its inproc, ipc and tcp addresses with one handler per
 * source event, that event and UI calls send the expected payloads, and that live topics carry
 * settings, network adapters and a raised diagnosis. They also drive a process diagnostic through
 * ControllerAPI, read the system info over a request socket, and run the built program as a
 * separate process until it exits on request. Reflection reaches private event fields and a
 * private static progress field, and each is restored afterwards.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using IXVOTRA.BLL;
using IXVOTRA.BLL.Diagnosis;
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using IXVOTRA.Diagnosis.DB;
using IXVOTRA.NngClient.API;
using IXVOTRA.NngClient.Model;
using IXVOTRA.NngComm;
using IXVOTRA.NngComm.BusinessModel;
using IXVOTRA.NngComm.BusinessModel.SysData;
using IXVOTRA.NngComm.Control;
using S = IXVOTRA.BLL.NngService.SystemPubService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xmas12.Business.Simulators;
using Xmas12.Diagnosis;
using Xmas12.Message.NNG.Protocols;
using Xmas12.OS.Network;
using Xmas12.OS.USB;

namespace IXVOTRA.Tests;

public class NngTests
{
    sealed class Listener : IDisposable
    {
        /// <summary>
        /// A Sub socket that stays open until Dispose.
        /// </summary>
        readonly Sub _sub = new Sub();
        /// <summary>
        /// Messages arrive on the socket's own thread while Wait reads on the test thread, hence
        /// the concurrent queue.
        /// </summary>
        readonly ConcurrentQueue<(string Topic, string Json)> _got = new ConcurrentQueue<(string, string)>();

        public Listener(string url = null)
        {
            _sub.OnMessage += (t, j) => _got.Enqueue((t, j));
            // An empty prefix subscribes to every topic.
            _sub.Subscribe("");
            // With no address given, the listener dials the system publisher's TCP address.
            _sub.SubDial(url ?? ConfigDefine.SystemPubTcpURI);
        }

        /// <summary>The latest message of the topic that matches.</summary>
        public T Wait<T>(Topic topic, Func<T, bool> match = null, int timeoutMs = 10000)
        {
            // Each poll scans the messages newest first and assigns found inside Any. When Any
            // returns true, found holds the newest message of the topic that deserialized to
            // non-null and passed match. Without a match before the timeout, the assert fails with
            // "no" plus the topic.
            T found = default;
            Assert.True(TestHost.WaitFor(() => _got.Reverse().Where(m => m.Topic == topic.ToString())
                .Select(m => JsonConvert.DeserializeObject<T>(m.Json)).Any(v => (found = v) != null && (match?.Invoke(v) ?? true)), timeoutMs), "no " + topic);
            return found;
        }

        public void Dispose() => _sub.Dispose();
    }

    /// <summary>
    /// Reads the private delegate field behind a field-like event, statically when owner is null.
    /// If no handler is attached, the field is null and the call throws NullReferenceException.
    /// </summary>
    static Delegate[] Handlers(Type type, object owner, string e) =>
        ((Delegate)type.GetField(e, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(owner)).GetInvocationList();

    [Fact]
    public void PublisherListensOnItsThreeAddressesOnceAndSendsEventAndUiTopics()
    {
        // Switching from gas to liquid starts the publisher a second time, so the two
        // single-handler asserts show it subscribed only once.
        TestHost.Controller(false);
        TestHost.Controller(true);
        int startOrStop = 0;
        Action onStartOrStop = () => Interlocked.Increment(ref startOrStop);
        var inserted = Handlers(typeof(UsbDeviceWatcher), UsbDeviceWatcher.Instance, "OnUsbStorageInserted");
        Assert.Single(inserted);
        Assert.Single(Handlers(typeof(EthernetClass), null, "OnIPAddressChanged"));
        SystemAPI.ProcessDiagnosticUIStartOrStopEvent += onStartOrStop;
        using (var inproc = new Listener(ConfigDefine.SystemPubInprocURI))
        using (var ipc = new Listener(ConfigDefine.SystemPubIpcURI))
        using (var tcp = new Listener())
        {
            // A system info message on each address proves the publisher listens on all three.
            foreach (var l in new[] { inproc, ipc, tcp }) l.Wait<NngSystemInfo>(Topic.LivePubSystemInfo);
            // The publisher's own USB handler is called directly, with a null sender and an
            // invented device ID.
            inserted[0].DynamicInvoke(null, new UsbDeviceWatcher.UsbStorageCreatEventArgs { PNPDeviceID = "USB\\7" });
            Assert.Equal("USB\\7", tcp.Wait<NngUDisksInserted>(Topic.LivePubUDisks).PNPDeviceID);
            // Each row holds a topic, the call that sends it, and the compact JSON expected,
            // written with single quotes.
            foreach (var (topic, send, json) in new (Topic, Action, string)[]
            {
                (Topic.DiagOpenProcessDiagnosticUI, () => S.ProcessDiagnosticUIOpen(3), "{'Value':3}"),
                (Topic.DiagCloseProcessDiagnosticUI, S.ProcessDiagnosticUIClose, "{'Value':0}"),
                (Topic.DiagStopOrStartSampleDisplayUI, S.ProcessDiagnosticUIStartOrStop, "{'Value':0}"),
                (Topic.DiagOpenScpiProcessDiagnosticUI, () => S.SCPIProcessUIStart(new NngSCPIProcessItem { ProcessType = 4 }), "{'ProcessType':4}"),
                (Topic.DiagCloseScpiProcessDiagnosticUI, () => S.SCPIProcessUIStop(new NngSCPIProcessItem { ProcessType = 5 }), "{'ProcessType':5}"),
                (Topic.UpdateCommunicationProtocol, () => S.UpdateProtocol(new NngCommunicationProtocolInfo { Protocol = "SCPI" }), "{'Protocol':'SCPI'}"),
                (Topic.UpdateLockScreen, () => S.UpdateLockScreen(new NngBooleanModel { Value = true }), "{'Value':true}"),
                (Topic.UpdateHomeScreen, () => S.UpdateHomeScreen(new NngBooleanModel { Value = true }), "{'Value':true}"),
                (Topic.LivePubSetLanguage, () => SystemAPI.SetLanguage("de-DE", true), "{'Language':'de-DE','IsCustom':true}"),
            })
            {
                send();
                // The quotes are swapped for double quotes and compared with the JObject's compact
                // form, so both property order and values must match.
                Assert.Equal(json.Replace('\'', '"'), tcp.Wait<JObject>(topic).ToString(Formatting.None));
            }
            // The start-or-stop call must also raise SystemAPI's event exactly once.
            Assert.True(TestHost.WaitFor(() => startOrStop == 1));
            SystemAPI.ProcessDiagnosticUIStartOrStopEvent -= onStartOrStop;
        }
    }

    [Fact]
    public void LiveTopicsCarryTheSettingsHardwareAndTrackedDiagnosis()
    {
        TestHost.Controller(true);
        // Raises diagnosis code 9701 with tracking; finally clears it so later live topics don't
        // carry it.
        LiveDiagnosis.ExceptionMgr.Raise(9701, ExceptionLevel.Error, ExceptionLogLevel.Tracking, "p1");
        try
        {
            using (var sub = new Listener())
            {
                var c = UserConfigManager.GetPersonalizationConfig();
                var info = sub.Wait<NngSystemInfo>(Topic.LivePubSystemInfo);
                // Date and time formats and volume settings must match the personalization config.
                Assert.Equal((c.DateFormat, c.TimeFormat), (info.DateTimeInfo.DateFormat, info.DateTimeInfo.TimeFormat));
                Assert.Equal((c.VolumeValue, c.EnableAlarmTone), (info.VolumeInfo.Volume, info.VolumeInfo.OverrangeToneEnable));
                sub.Wait<NngDiagnosisCollections>(Topic.LivePubLiveDiagnosis, d => d.DiagnosisList.Any(e => e.ExceptionCode == 9701 && e.ExceptionParams.Single() == "p1"));
                // Only adapters whose type name contains "Ethernet" are taken, and Assert.Equal
                // compares them in order.
                var adapters = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType.ToString().Contains("Ethernet")).Select(n => n.Name);
                Assert.Equal(adapters, sub.Wait<NngEthernets>(Topic.LivePubEthernet).Enthernets.Select(e => e.AdapterName));
                Assert.Equal(RepMgr.GetRS232().PortName, sub.Wait<NngRS232Info>(Topic.LivePubRS232).PortName);
                // For GPIB, Bluetooth and Wifi, only the arrival of a message is checked.
                foreach (var t in new[] { Topic.LivePubGPIB, Topic.LivePubBluetooth, Topic.LivePubWifi }) sub.Wait<JObject>(t);
            }
        }
        finally { LiveDiagnosis.ExceptionMgr.Clear(9701); }
    }

    [Fact]
    public void ClientRequestsRunProcessDiagnosticsAndReadTheSystemInfo()
    {
        var controller = TestHost.Controller(true);
        LiveData last = null;
        Action<LiveData> onFrame = f => last = f;
        ControllerAPI.LiveDataReceived += onFrame;
        // Polls until the newest live frame satisfies the predicate.
        Func<Func<LiveData, bool>, bool> seen = match => TestHost.WaitFor(() => last != null && match(last));
        var board = SimulatedBoard.Instance;
        byte motor = (byte)ControllerProcessTestType.MotorBackOutTest;
        // PowerOnSelfTest's private static _Progress is saved here and restored in finally,
        // because the request below reports it.
        var progress = typeof(PowerOnSelfTest).GetField("_Progress", BindingFlags.NonPublic | BindingFlags.Static);
        int was = (int)progress.GetValue(null);
        var req = new Req();
        try
        {
            Assert.True(seen(f => f.UnitText == controller.PressureUnit.Name && f.LiquidCircuitInfo != null));
            ControllerAPI.EntryProcessDiagnostic();
            Assert.True(seen(f => f.ControlStatus == ControllerRunningStatus.ProcessDiagnostic));
            ControllerAPI.SetProcessDiagnosticItem(motor);
            // Progress 100 while the status is still ProcessDiagnostic marks the motor item as
            // finished and passed.
            Assert.True(seen(f => f.ControlExecutinngProgress == 100 && f.ControlStatus == ControllerRunningStatus.ProcessDiagnostic));
            Assert.Contains("passed", ControllerAPI.GetNngProcessDiagnosticMessages(motor).DiagnosticMessage);
            board.Write(s => s.IsDoorOpen = true);
            ControllerAPI.SetProcessDiagnosticItem(motor);
            // With the door open the same item fails; the test expects progress above 100 and a
            // message mentioning the door.
            Assert.True(seen(f => f.ControlExecutinngProgress > 100));
            Assert.Contains("door", ControllerAPI.GetNngProcessDiagnosticMessages(motor).DiagnosticMessage);
            ControllerAPI.ExitProcessDiagnostic();
            // Leaving the diagnostic returns the controller to Measure; venting and then
            // SetMeasure also ends in Measure.
            Assert.Equal(ControllerRunningStatus.Measure, controller.Status);
            controller.SetVent();
            ControllerAPI.SetMeasure();
            Assert.Equal(ControllerRunningStatus.Measure, controller.Status);

            req.ReqDial(ConfigDefine.ControllerRepTcpURI);
            // Setting 42 and then the saved value shows the reply reads the field each time, and
            // leaves it as it was.
            foreach (int value in new[] { 42, was })
            {
                progress.SetValue(null, value);
                Assert.Equal(value, JsonConvert.DeserializeObject<SystemInfo>(req.Request(RequestTopic.GetSystemInfo, null)).PowerOnSeflTestProgress);
            }
        }
        finally
        {
            ControllerAPI.LiveDataReceived -= onFrame;
            progress.SetValue(null, was);
            req.Dispose();
            board.Write(s => s.IsDoorOpen = false);
            controller.SetMeasure();
        }
    }

    [Fact]
    public void TheBuiltProgramPublishesOnItsTcpAddressAndExitsOnRequest()
    {
        // Without the variable the port is 5790 and the exit port 5795 (5760 + 30, plus 5).
        int port = int.Parse(Environment.GetEnvironmentVariable("IXVOTRA_TEST_PORT") ?? "5760") + 30;
        // The Release net48 build of the BLL project, found relative to the test assembly.
        string dir = Path.Combine(Path.GetDirectoryName(typeof(NngTests).Assembly.Location), "../../../../IXVOTRA.BLL/bin/Release/net48");
        // UseShellExecute must be false for EnvironmentVariables to reach the child process.
        var start = new ProcessStartInfo("mono", "IXVOTRA.BLL.exe") { WorkingDirectory = dir, UseShellExecute = false };
        start.EnvironmentVariables["IXVOTRA_PORT"] = port.ToString();
        start.EnvironmentVariables["XMAS12_EXIT_PORT"] = (port + 5).ToString();
        using (var bll = Process.Start(start))
        {
            try
            {
                // The first system info on the child's TCP port may take up to 60 s, since the
                // program starts from scratch.
                using (var sub = new Listener($"tcp://127.0.0.1:{port}"))
                    sub.Wait<NngSystemInfo>(Topic.LivePubSystemInfo, null, 60000);
                // Its exit watcher starts after the publisher.
                Assert.True(TestHost.WaitFor(() => Xmas12.OS.ApplicationExitWatcher.RequestExit("IXVOTRA.BLL", port + 5), 30000));
                // After the exit request the process must end within 20 s; finally kills it if it
                // is still running so no process is left behind.
                Assert.True(bll.WaitForExit(20000));
            }
            finally { if (!bll.HasExited) bll.Kill(); }
        }
    }
}
