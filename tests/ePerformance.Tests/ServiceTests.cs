/*
 * Runs the PriroNorice service under ServiceHost.exe through mono in a separate process, with its
 * working directory and the framework's BaseFolder registry value pointing at scratch folders. The
 * tests drive it through ServiceController custom commands, the ServiceControlChannel stop request
 * and a remoting proxy on localhost port 23223. Each test first writes a history file (an int
 * index, an int length, then one byte per sample, 85 for a high sample and 50 for a low one), then
 * starts the host and checks ratios, flags, the log or the saved file. Dispose kills a host still
 * running so the next test can start its own.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using Alririo.Empowering.ePerformance.PriroNor;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.Shared;
using Xunit;

namespace Alririo.Empowering.ePerformance.Tests
{
    /// <summary>
    /// The memory-check service, run by the service host stand-in in its own process as the
    /// service control manager would run it.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        const string framework = @"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\";
        const string config = framework + @"Plugins\ePerformance\Configuration\";
        /// <summary>
        /// Static because the channel may be registered only once per process, while xUnit creates
        /// a new instance for every test.
        /// </summary>
        static ServiceRemotingInterface remote;
        readonly string baseFolder = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "AlririoBase");
        readonly string workFolder = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "ServiceWork");
        /// <summary>
        /// Name of the service the host runs; also used to wait for Running and to send custom
        /// commands.
        /// </summary>
        readonly ServiceController controller = new ServiceController("PriroNorice");
        Process host;

        /// <summary>
        /// History file the service reads at start and writes at stop.
        /// </summary>
        string historyFile { get { return Path.Combine(baseFolder, "ePerformance", "AlririoMemUsageCheck.usg"); } }

        public ServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(baseFolder, "ePerformance"));
            // The tests read the service's log from this folder under the host's working
            // directory.
            Directory.CreateDirectory(Path.Combine(workFolder, "C:"));
            // Points the service at the scratch base folder, where historyFile lives.
            RegControl.RegSetValue(framework + "BaseFolder", baseFolder);
            // Registers the named channel and builds the proxy only on the first construction; a
            // second registration under the same name would fail.
            if (remote == null)
            {
                Hashtable properties = new Hashtable();
                properties["name"] = "tests";
                ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
                remote = (ServiceRemotingInterface)Activator.GetObject(typeof(ServiceRemotingInterface), "tcp://localhost:23223/MyRemote");
            }
        }

        public void Dispose()
        {
            // Kills only a host still running; a host already ended by stop needs nothing.
            if (host != null && !host.HasExited)
            {
                host.Kill();
                host.WaitForExit();
            }
        }

        void writeHistory(int index, byte[] samples)
        {
            // Layout is index, length, samples; BinaryWriter writes the ints little-endian,
            // matching BitConverter.ToInt32 in the checks below.
            using (BinaryWriter w = new BinaryWriter(File.Create(historyFile)))
            {
                w.Write(index);
                w.Write(samples.Length);
                w.Write(samples);
            }
        }

        static byte[] samples(int high, int low)
        {
            // high samples of 85 followed by low samples of 50, so a ratio counts only the 85s
            // against both the 60 and the 80 threshold.
            return Enumerable.Repeat((byte)85, high).Concat(Enumerable.Repeat((byte)50, low)).ToArray();
        }

        void start(bool autoInform)
        {
            // Written before the host starts so the service reads it at start-up.
            RegControl.RegSetValue(config + "AutoInform", autoInform ? 1 : 0);
            string folder = Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location);
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" run \"{1}\"",
                Path.Combine(folder, "ServiceHost.exe"), Path.Combine(folder, "PriroNor.exe")));
            info.UseShellExecute = false;
            info.WorkingDirectory = workFolder;
            host = Process.Start(info);
            // Blocks the test until the host reports the service as Running, up to
            // Scratch.Eventually's default five seconds.
            Assert.True(Scratch.Eventually(() => controller.Status == ServiceControllerStatus.Running));
        }

        void stop()
        {
            // Stops the service over the control channel; the service saves its history on stop.
            Assert.Equal("OK", ServiceControlChannel.Request("stop PriroNorice"));
        }

        // The history is restored at start, served over remoting, and saved with the new sample at stop.
        [Fact]
        public void HistoryIsRestoredServedAndSavedWithTheNewSample()
        {
            byte[] history = samples(900, 300);
            writeHistory(history.Length, history);
            start(false);
            // Start adds one sample to the 900 high and 300 low: 900/1201 if it is low, 901/1201
            // if high.
            Assert.InRange(remote.GetAbove60_ratio(), 900f / 1201, 901f / 1201);
            Assert.InRange(remote.GetAbove80_ratio(), 900f / 1201, 901f / 1201);
            Assert.True(remote.GetAutoMemOptState());
            Assert.False(remote.GetAutoInformState());
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.2", 23223));   // only this machine's loopback is served
            stop();

            byte[] saved = File.ReadAllBytes(historyFile);
            // Both index and length are 1201 after the new sample was appended at index 1200.
            Assert.Equal(1201, BitConverter.ToInt32(saved, 0));
            Assert.Equal(1201, BitConverter.ToInt32(saved, 4));
            // The first 1200 samples come back unchanged; the 1201st is the sample taken at start.
            Assert.Equal(history, saved.Skip(8).Take(1200).ToArray());
            Assert.Equal(8 + 1201, saved.Length);
        }

        // The custom commands switch and persist the flags and write the log; under 1000 samples there are no ratios.
        [Fact]
        public void CustomCommandsSwitchAndPersistTheFlagsAndWriteTheLog()
        {
            writeHistory(100, samples(100, 0));
            start(true);
            // 100 samples is under 1000, so the ratio is -1.
            Assert.Equal(-1f, remote.GetAbove60_ratio());
            // After these two commands both flags are 0 in the registry and over remoting.
            foreach (int command in new[] { 231, 236 })
                controller.ExecuteCommand(command);
            Assert.Equal(0, RegControl.RegGetValue(config + "AutoMemOpt"));
            Assert.Equal(0, RegControl.RegGetValue(config + "AutoInform"));
            Assert.False(remote.GetAutoMemOptState() || remote.GetAutoInformState());
            // After these five, both flags are 1 again and the log has been written.
            foreach (int command in new[] { 230, 235, 201, 200, 220 })
                controller.ExecuteCommand(command);
            Assert.Equal(1, RegControl.RegGetValue(config + "AutoMemOpt"));
            Assert.Equal(1, RegControl.RegGetValue(config + "AutoInform"));
            Assert.True(remote.GetAutoMemOptState() && remote.GetAutoInformState());
            string log = File.ReadAllText(Path.Combine(workFolder, "C:", "AlririoLog.txt"));
            Assert.Contains("Above 60%: -1.00", log);
            // The 100 written samples plus the one taken at start.
            Assert.Contains("memusages_length: 101", log);
            // A command to a service the host does not run is rejected.
            Assert.Throws<InvalidOperationException>(() => new ServiceController("Other").ExecuteCommand(230));
            stop();
            // Once stopped, the service rejects commands.
            Assert.Throws<InvalidOperationException>(() => controller.ExecuteCommand(230));
        }

        // A long high history opens the popup at start, which starts the statistics over.
        [Fact]
        public void LongHighUseOpensThePopupAtStartAndStartsTheStatisticsOver()
        {
            // 700 of 1000 samples are high.
            writeHistory(1000, samples(700, 300));
            start(true);
            // The ratio falls back to -1 once the statistics start over.
            Assert.True(Scratch.Eventually(() => remote.GetAbove60_ratio() == -1f));
            stop();
            // Only the 8-byte header remains: the history was emptied, not appended to.
            Assert.Equal(8, new FileInfo(historyFile).Length);
        }

        // The ring buffer: a full history wraps its index and keeps its length.
        [Fact]
        public void AFullHistoryWrapsAround()
        {
            // Index 9999 in a full 10000-sample history: the start sample lands in the last slot
            // and the index wraps to 0.
            writeHistory(9999, samples(0, 10000));
            start(false);
            controller.ExecuteCommand(220);
            string log = File.ReadAllText(Path.Combine(workFolder, "C:", "AlririoLog.txt"));
            Assert.Contains("memusages_index: 0", log);
            Assert.Contains("memusages_length: 10000", log);
            stop();
        }

        // The memory page's switches reach the service and read back; the upgrade suggestion follows the history.
        [Fact]
        public void MemoryPresenterSwitchesReachTheServiceAndTheSuggestionFollowsTheHistory()
        {
            // Same 900-high history as the first test, giving a high ratio near 0.75.
            writeHistory(1200, samples(900, 300));
            start(false);
            MemoryPresenter memory = new MemoryPresenter();
            memory.AutoMemOptEnabled = false;
            memory.AutoInformEnabled = false;
            Assert.False(memory.AutoMemOptEnabled || memory.AutoInformEnabled);
            // With that history an upgrade is suggested.
            Assert.True(memory.MemoryUpgradeSuggestion());
            memory.AutoMemOptEnabled = true;
            memory.AutoInformEnabled = true;
            Assert.True(memory.AutoMemOptEnabled && memory.AutoInformEnabled);
            Assert.True(remote.GetAutoMemOptState() && remote.GetAutoInformState());
            stop();
            // Stop ends the service but not necessarily the host; killing it lets the next start
            // launch a fresh host, and host then refers only to that new one.
            host.Kill();
            host.WaitForExit();

            // Half the samples high, plus the start sample: the suggestion is off.
            writeHistory(1200, samples(600, 600));
            start(false);
            Assert.False(new MemoryPresenter().MemoryUpgradeSuggestion());
        }
    }
}
