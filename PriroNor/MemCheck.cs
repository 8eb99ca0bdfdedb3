/*
 * Runs a Windows service that samples overall memory load every ten minutes into a circular byte
 * buffer. It computes what share of the samples reached 60% and 80%, and when both shares are high
 * it opens a memory-upgrade window on a new thread. A second loop polls the load every five
 * seconds and, at 80% or more, trims the working sets of the processes it can open. The buffer,
 * its index and its length are shared by the sampling thread, Statistic, the custom-command
 * handler and the remoting object; they are saved to a file on stop and reloaded on start.
 * Registry values under one framework key supply the data folder, the remoting port and two on/off
 * switches.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.InteropServices;
using Alririo.Empowering.Shared;
using Alririo.Empowering.ePerformance.Models;
using Alririo.Empowering.ePerformance.PopupWindow;

namespace PriroNor
{
    /// <summary>
    /// Installer tools find this class through RunInstaller(true); the service name set here must
    /// equal the ServiceName the service sets on itself, since both name the same installed
    /// service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        private System.ComponentModel.Container components = null;
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two installers and adds both to Installers. The LocalSystem account needs no
        /// user name or password. Start type is automatic.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.serviceInstaller.DisplayName = "Memory Check Service";
            this.serviceInstaller.ServiceName = "PriroNorice";
            this.serviceInstaller.ServicesDependedOn = new string[] {
                                                                        "Netman",
                                                                        ""};
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange( new System.Configuration.Install.Installer[] { this.serviceProcessInstaller, 
                                                                                         this.serviceInstaller});
        }
    }
}
namespace Alririo.Empowering.ePerformance.PriroNor
{
	/// <summary>
	/// Only the trimming in memOptProc is serialized by a lock; the sample fields are read and
	/// written directly by several threads.
	/// </summary>
	public class Service : System.ServiceProcess.ServiceBase
	{
        #region Reference to Win32 API
        /// <summary>
        /// Mirrors the Win32 process entry so Process32First and Process32Next can fill it;
        /// CharSet.Auto picks the matching character form for the fixed 260-character name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// Asks CreateToolhelp32Snapshot for all processes; with this flag the process id argument
        /// is ignored, which is why freeMemory passes 0.
        /// </summary>
        private const uint TH32CS_SNAPPROCESS = 2;

        [DllImport("kernel32.dll")]
        static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hSnapshot);

        [DllImport("kernel32.dll")]
        internal static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
        #endregion

        /// <summary>
        /// Built from the BaseFolder registry value on every read, so OnStart and OnStop each look
        /// it up. A BaseFolder of D:\Data gives D:\Data\ePerformance\AlririoMemUsageCheck.usg. With
        /// no value, or if conversion throws, a file at the root of C: is used.
        /// </summary>
        public string ServiceDataBackupPath
        {
            get
            {
                string DataBackupPath = null;
                object tmp = RegControl.RegGetValue(frameworkRegistry + "BaseFolder");
                if (tmp != null)
                {
                    try
                    {
                        DataBackupPath = Convert.ToString(tmp) + "\\ePerformance\\AlririoMemUsageCheck.usg";
                    }
                    catch (Exception e)
                    {
                        DataBackupPath = "C:\\AlririoMemUsageCheck.usg";
                    }
                }
                else
                {
                    DataBackupPath = "C:\\AlririoMemUsageCheck.usg";
                }
                return DataBackupPath;
            }
        }

        /// <summary>
        /// A pid other than -1 trims only that process, while -1 walks the snapshot and trims each
        /// process that OpenProcess grants. The snapshot and first entry are read even for a single
        /// pid, so a failure there skips the trim. Any exception is swallowed, and the finally
        /// block closes the snapshot handle.
        /// </summary>
        private  void freeMemory(int pid)
        {
            IntPtr hSnapshot = IntPtr.Zero;
            try
            {
                hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);

                PROCESSENTRY32 ppe = new PROCESSENTRY32();
                // Process32First requires dwSize to hold the struct size before the call.
                ppe.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));

                if (Process32First(hSnapshot, ref ppe) == 0)
                    throw new Exception();

                IntPtr h;

                if (pid != -1)
                {
                    if ((h = OpenProcess(0x001F0FFF, false, (uint)pid)) != IntPtr.Zero)
                    {
                        // Passing -1 for both minimum and maximum asks Windows to remove as many
                        // pages as possible from the working set.
                        SetProcessWorkingSetSize(h, -1, -1);
                        CloseHandle(h);
                    }
                }
                else
                {
                    do
                    {
                        // Id 0 is skipped; continue in a do-while still evaluates Process32Next,
                        // so the walk goes on.
                        if (ppe.th32ProcessID == 0)
                            continue;
    
                        if ((h = OpenProcess(0x001F0FFF, false, ppe.th32ProcessID)) != IntPtr.Zero)
                        {
                            SetProcessWorkingSetSize(h, -1, -1);
                            CloseHandle(h);
                        }
                    } while (Process32Next(hSnapshot, ref ppe) != 0);
                }
            }
            catch
            {
            }
            finally
            {
                CloseHandle(hSnapshot);
                hSnapshot = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Published over remoting under the URI MyRemote by the constructor.
        /// </summary>
        public ServiceRemoting myRemote;

        /// <summary>
        /// At one sample per ten minutes, 10000 slots hold about 69 days of history (10000 × 10 =
        /// 100000 minutes).
        /// </summary>
        private const int maxMemUsageLength = 10000;//Maximum of memusages array, it means Maximum of statistic times.
        /// <summary>
        /// 600000 ms is ten minutes.
        /// </summary>
        private readonly int statisticInterval = 600000;//Interval between every statistic actions.
        /// <summary>
        /// Ratios stay -1 until 1000 samples exist, about 6.9 days at one sample per ten minutes.
        /// </summary>
        private readonly int threshold = 1000;//Threshold of the count of statistic times.
        /// <summary>
        /// -1 means too few samples; it fails both popup tests in collectMemUsageProc.
        /// </summary>
        private float above80Ratio = -1;
        private float above60Ratio = -1;
        public float Above80Ratio
        {
            get
            {
                return above80Ratio;
            }
        }
        public float Above60Ratio
        {
            get
            {
                return above60Ratio;
            }
        }
        /// <summary>
        /// Circular buffer: memUsageIndex is the next slot to write and memUsageLength counts
        /// stored samples up to 10000. Once full, each new sample overwrites the oldest. While not
        /// full, samples occupy slots 0 to length-1.
        /// </summary>
        private Byte[] memUsage = new Byte[maxMemUsageLength];//0-100,means the count of actions
        private int memUsageIndex = 0;//statistic log index
        private int memUsageLength = 0;//length of data.
        private Thread collectMemUsage = null;

        private readonly string autoMemOptStateRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\AutoMemOpt";
        /// <summary>
        /// Replaced in the constructor by the registry value via getConfig. The START and STOP
        /// commands change both this field and the registry.
        /// </summary>
        private bool autoMemOptState = true;
        public bool AutoMemOptState
        {
            get
            {
                return autoMemOptState;
            }
        }
        private Thread autoMemOptThread = null;

        private readonly string autoInformStateRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\AutoInform";
        private bool autoInformState = true;
        public bool AutoInformState
        {
            get
            {
                return autoInformState;
            }
        }

        private readonly string ratioValueRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\Ratio";

        /// <summary>
        /// Static, so the instance field initializers that append to it see it already set; static
        /// fields are initialized before any instance is built.
        /// </summary>
        private static string frameworkRegistry = "HKLM\\SOFTWARE\\Alririo\\Empowering Technology 2.0\\Framework\\";

        /// <summary>
        /// 設計工具所需的變量
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Refilled by every read of memoryLoadPercent.
        /// </summary>
        private MemoryInfoEx.MEMORY_INFO memInfo = new MemoryInfoEx.MEMORY_INFO();

        /// <summary>
        /// Publishes the remoting object on a TCP channel, then reads the two switches. A
        /// registered channel named MyRemote is unregistered first.
        /// </summary>
        public Service()
        {
            // 該調用是 Windows 窗體設計器所必須的。
            InitializeComponent();

            myRemote = new ServiceRemoting(this);

            IChannel ch = ChannelServices.GetChannel("MyRemote");
            if (ch != null)
                ChannelServices.UnregisterChannel(ch);

            // Default port is 23223. Convert.ToInt32 throws on a non-numeric value, and that
            // exception leaves the constructor.
            object tmp = RegControl.RegGetValue(portRegistry);
            int port = 23223;
            if (tmp != null)
            {
                port = Convert.ToInt32(tmp);
            }

            // Only this machine's clients are served: the channel listens on the loopback address.
            Hashtable properties = new Hashtable();
            properties["port"] = port;
            properties["rejectRemoteRequests"] = true;
            TcpChannel rchannel = new TcpChannel(properties, null, null);

            ChannelServices.RegisterChannel(rchannel);
            // Clients reaching this URI call methods that run against this Service instance.
            RemotingServices.Marshal(myRemote, "MyRemote");

            autoMemOptState = getConfig(autoMemOptStateRegistry);
            autoInformState = getConfig(autoInformStateRegistry);
        }

        // 應用程式的主要進入點。
        static void Main()
        {
            // ServiceBase.Run blocks while the service control manager runs the service.
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new Service() };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

		/// <summary>
		/// 設計器支援所需的方法 - 不要使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.ServiceName = "PriroNorice";
        }

		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

        private void outputDebugMsg(string path, object value)
        {
        }

        /// <summary>
        /// Each read takes a fresh sample through MemoryInfoEx.GlobalMemoryStatus and returns
        /// dwMemoryLoad, the load percentage.
        /// </summary>
        private byte memoryLoadPercent
        {
            get
            {
                MemoryInfoEx.GlobalMemoryStatus(ref memInfo);
                return (byte)memInfo.dwMemoryLoad;
            }
        }

        /// <summary>
        /// Aborts the thread if there is one. Setting the parameter to null changes only this local
        /// copy, so the caller's field keeps the aborted thread until reassigned.
        /// </summary>
        private void releaseThread(Thread thread)
        {
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
        }

        /// <summary>
        /// Application.Run runs a message loop on the calling thread until the form closes; this is
        /// why callers start it on its own thread.
        /// </summary>
        private void popupMsg()
        {
            Application.Run(new MemoryUpgradeForm());
        }

        /// <summary>
        /// Reads a 0/1 switch: 1 gives true and any other number false. A missing or unconvertible
        /// value counts as true, and 1 is written back so later reads find it.
        /// </summary>
        private bool getConfig(string path)
        {
            bool permitState = false;
            object tmp = RegControl.RegGetValue(path);
            if (tmp != null)
            {
                try
                {
                    if (Convert.ToInt32(tmp) == 1)
                    {
                        permitState = true;
                    }
                    else
                    {
                        permitState = false;
                    }
                }
                catch (Exception e)
                {
                    permitState = true;
                    RegControl.RegSetValue(path, 1);
                }
            }
            else
            {
                permitState = true;
                RegControl.RegSetValue(path, 1);
            }
            return permitState;
        }

        /// <summary>
        /// Loops until aborted, taking the first sample at once and then one every ten minutes.
        /// With auto-inform on, it recomputes the ratios. When at least 0.66 of samples are at 60%
        /// or more and at least 0.33 at 80% or more, it opens the window and empties the history.
        /// Another window then needs 1000 new samples first.
        /// </summary>
        private void collectMemUsageProc()
        {
            while (true)
            {
                memUsage[memUsageIndex] = memoryLoadPercent;

                // Wraps from slot 9999 back to 0.
                memUsageIndex = (memUsageIndex >= (maxMemUsageLength - 1)) ? (0) : (memUsageIndex + 1);
                if (memUsageLength < maxMemUsageLength)
                    memUsageLength++;

                outputDebugMsg(frameworkRegistry + "Plugins\\ePerformance\\Configuration\\memUsageLength", memUsageLength);
                if (autoInformState)
                {
                    //statistic
                    Statistic();
                    //popup window
                    if (above60Ratio >= 0.66 && above80Ratio >= 0.33)
                    {
                        new Thread(new ThreadStart(popupMsg)).Start();

                        // Old bytes stay in the array but fall outside the length, so Statistic
                        // and OnStop ignore them.
                        memUsageIndex = 0;
                        memUsageLength = 0;
                    }
                }
                Thread.Sleep(statisticInterval);
            }
        }

        /// <summary>
        /// Keeps the one-shot trim threads from OnStart and command 201, and the auto loop, from
        /// walking processes at the same time.
        /// </summary>
        private readonly object memOptLock = new object();
        private void memOptProc(int procID)
        {
            lock (memOptLock)
            {
                this.freeMemory(procID);
            }
        }

        /// <summary>
        /// Trims all processes once, then polls every five seconds. At 80% or more it trims and
        /// waits a minute, so a load that stays high triggers at most one trim per minute.
        /// </summary>
        public void autoMemOptProc()
        {
            byte memoryLoad = 0;
            memOptProc(-1);

            while (true)
            {
                memoryLoad = memoryLoadPercent;
                if (memoryLoad >= 80)
                {
                    outputDebugMsg(frameworkRegistry + "Plugins\\ePerformance\\Configuration\\memoryLoad", memoryLoad);
                    memOptProc(-1);
                    Thread.Sleep(60 * 1000);//delay 60 seconds after active memory optimization.
                }
                else
                {
                    Thread.Sleep(5 * 1000);
                }
            }
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so this is set by the time
        /// the constructor reads the port.
        /// </summary>
        private string portRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\Port";
		/// <summary>
		/// 設置具體的執行動作
		/// </summary>
		protected override void OnStart(string[] args)
		{
            // File format: a four-byte little-endian index, a four-byte length, then length sample
            // bytes. For example, length bytes 0x10 0x27 0x00 0x00 give 16 + 39 × 256 = 10000.
            if (File.Exists(this.ServiceDataBackupPath))
            {
                FileStream fs = new FileStream(this.ServiceDataBackupPath, FileMode.Open, FileAccess.Read);

                if (fs != null)
                {
                    Byte[] byt = new Byte[4];

                    fs.Position = 0;
                    fs.Read(byt, 0, 4);
                    memUsageIndex = byt[0] | (byt[1] << 8) | (byt[2] << 16) | (byt[3] << 24);

                    fs.Read(byt, 0, 4);
                    memUsageLength = byt[0] | (byt[1] << 8) | (byt[2] << 16) | (byt[3] << 24);

                    // Out-of-range values discard the history. Reading the first length bytes into
                    // slot 0 onward restores each sample to its slot, matching how OnStop wrote
                    // them.
                    if ((memUsageIndex < maxMemUsageLength) && (memUsageLength <= maxMemUsageLength))
                    {
                        fs.Read(memUsage, 0, memUsageLength);
                    }
                    else
                    {
                        memUsageIndex = memUsageLength = 0;
                    }
                    fs.Close();
                    fs.Dispose();
                }
                else
                {
                    memUsageIndex = memUsageLength = 0;
                }
            }
            else
            {
                memUsageIndex = memUsageLength = 0;
            }

            // collectMemUsage is null on the first start, so this aborts nothing.
            releaseThread(collectMemUsage);
            collectMemUsage = new Thread(new ThreadStart(collectMemUsageProc));
            collectMemUsage.Start();

            if (autoMemOptState)
            {
                autoMemOptThread = new Thread(new ThreadStart(autoMemOptProc));
                autoMemOptThread.Start();
            }

            // Trims this service's own process on a separate thread so OnStart returns without
            // waiting for the lock.
            new Thread(new ThreadStart(minMemOfCurrentService)).Start();
        }

        private void minMemOfCurrentService()
        {
            memOptProc(Process.GetCurrentProcess().Id);//min memory of current service
        }

        /// <summary>
        /// Called only because InitializeComponent sets CanHandlePowerEvent. Suspend aborts both
        /// loops. Resume aborts them again and starts fresh threads; the auto-trim loop restarts
        /// only if its switch is on.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            if (powerStatus.Equals(PowerBroadcastStatus.Suspend))
            {
                releaseThread(collectMemUsage);
                releaseThread(autoMemOptThread);
            }
            else if (powerStatus.Equals(PowerBroadcastStatus.ResumeCritical) || powerStatus.Equals(PowerBroadcastStatus.ResumeSuspend))
            {
                releaseThread(collectMemUsage);
                releaseThread(autoMemOptThread);
                collectMemUsage = new Thread(new ThreadStart(collectMemUsageProc));
                collectMemUsage.Start();

                if (autoMemOptState)
                {
                    autoMemOptThread = new Thread(new ThreadStart(autoMemOptProc));
                    autoMemOptThread.Start();
                }
            }

            return base.OnPowerEvent(powerStatus);
        }
	
        /// <summary>
        /// 置入當服務停止時要執行的動作
        /// </summary>
        protected override void OnStop()
        {
            // Both loops are aborted before saving, so the sampler is no longer writing while the
            // state is written.
            releaseThread(collectMemUsage);
            releaseThread(autoMemOptThread);

            // FileMode.Create replaces any earlier file. The layout written here is the one
            // OnStart parses.
            FileStream fs = new FileStream(this.ServiceDataBackupPath, FileMode.Create, FileAccess.Write);
            if (fs != null)
            {
                Byte[] byt = new Byte[4];

                byt[0] = (byte)memUsageIndex;
                byt[1] = (byte)(memUsageIndex >> 8);
                byt[2] = (byte)(memUsageIndex >> 16);
                byt[3] = (byte)(memUsageIndex >> 24);
                fs.Write(byt, 0, 4);

                byt[0] = (byte)memUsageLength;
                byt[1] = (byte)(memUsageLength >> 8);
                byt[2] = (byte)(memUsageLength >> 16);
                byt[3] = (byte)(memUsageLength >> 24);
                fs.Write(byt, 0, 4);

                fs.Write(memUsage, 0, memUsageLength);
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Walks backward from the newest sample (index-1) through length samples, wrapping from
        /// slot 0 to 9999. With index 3 and length 10000 it reads slots 2, 1, 0, 9999 … 3. Samples
        /// at 80% or more are also counted in the 60% total. For example, 700 of 1000 samples at
        /// 60% or more give 0.7.
        /// </summary>
        public void Statistic()
        {
            int above80_count = 0;
            int above60_count = 0;
            int i = 0;
            int j = 0;
            if (memUsageLength < threshold)
            {
                above60Ratio = -1;
                above80Ratio = -1;
            }
            else
            {
                i = memUsageLength;
                j = memUsageIndex-1;
                while (i > 0)//i>0,statistic begin from index to 0 and from max index to index+1
                {
                    if (j < 0)
                        j = maxMemUsageLength - 1;

                    if (memUsage[j] >= 60)
                    {
                        above60_count++;
                        if (memUsage[j] >= 80)
                            above80_count++;
                    }

                    i--;
                    j--;
                }
                above80Ratio = (float)(above80_count) / memUsageLength;
                above60Ratio = (float)(above60_count) / memUsageLength;
            }

            outputDebugMsg(ratioValueRegistry + "80", above80Ratio);
            outputDebugMsg(ratioValueRegistry + "60", above60Ratio);
        }
        private void threadMemOptProc()
        {
            memOptProc(-1);
        }
        /// <summary>
        /// Codes come from the service control manager. 200 recomputes the ratios. 201 trims all
        /// processes on a new thread. 220 writes a text report. The PipeCommand codes toggle the
        /// two switches. 240 opens the window without testing the ratios.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            int i, j;
            float tmpAbove80Ratio;
            float tmpAbove60Ratio;
            int k;

            switch (command)
            {
                case 200://get statistic value
                    Statistic();
                    break;

                case 201:
                    new Thread(new ThreadStart(threadMemOptProc)).Start();
                    break;

                // Repeats Statistic's walk into locals, so Above60Ratio and Above80Ratio are left
                // unchanged.
                case 220://get statistic value
                    int above80_count = 0;
                    int above60_count = 0;
                    tmpAbove60Ratio = 0;
                    tmpAbove80Ratio = 0;
                    k = 0;
                    if (memUsageLength < threshold)
                    {
                        tmpAbove60Ratio = -1;
                        tmpAbove80Ratio = -1;
                    }
                    else
                    {
                        i = memUsageLength;
                        k = j = memUsageIndex - 1;
                        while (i > 0)//i>0,statistic begin from index to 0 and from max index to index+1
                        {
                            if (j < 0)
                                j = maxMemUsageLength - 1;

                            if (memUsage[j] >= 60)
                            {
                                above60_count++;
                                if (memUsage[j] >= 80)
                                    above80_count++;
                            }

                            i--;
                            j--;
                        }
                        tmpAbove80Ratio = (float)(above80_count) / memUsageLength;
                        tmpAbove60Ratio = (float)(above60_count) / memUsageLength;
                    }
                    {
                        // The report gives both ratios to two decimals with their counts, then the
                        // index and length. It then lists all 10000 slots, ten per line, whatever
                        // the length.
                        FileStream fs = new FileStream("C:\\AlririoLog.txt", FileMode.Create, FileAccess.Write);
                        if (fs == null)
                            break;
                        StreamWriter sw = new StreamWriter(fs);
                        sw.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                        sw.WriteLine("Above 60%: " + tmpAbove60Ratio.ToString("F2") + " (" + above60_count.ToString() + ")");
                        sw.WriteLine("Above 80%: " + tmpAbove80Ratio.ToString("F2") + " (" + above80_count.ToString() + ")");
                        sw.WriteLine("memusages_index: " + memUsageIndex.ToString());
                        sw.WriteLine("memusages_length: " + memUsageLength.ToString());
                        for (k = 0; k < maxMemUsageLength; k++)
                        {
                            sw.Write(memUsage[k].ToString() + " ");
                            if (((k + 1) % 10) == 0)
                            {
                                sw.WriteLine("");
                            }
                        }

                        sw.Flush();
                        sw.Close();
                        fs.Dispose();
                    }
                    break;
                // Sets the switch and stores it in the registry. Any running loop is aborted
                // before a new one starts, so two trim loops do not run side by side.
                case (int)PipeCommand.START:
                    autoMemOptState = true;
                    RegControl.RegSetValue(autoMemOptStateRegistry, 1);
                    releaseThread(autoMemOptThread);
                    autoMemOptThread = new Thread(new ThreadStart(autoMemOptProc));
                    autoMemOptThread.Start();
                    break;
                // The switch is stored as 0, so getConfig reads it as off at the next start.
                case (int)PipeCommand.STOP:
                    autoMemOptState = false;
                    RegControl.RegSetValue(autoMemOptStateRegistry, 0);
                    releaseThread(autoMemOptThread);
                    break;
                // Only the flag changes; the sampling loop checks it on its next cycle.
                case (int)PipeCommand.AUTOINFORMSTART:
                    autoInformState = true;
                    RegControl.RegSetValue(autoInformStateRegistry, 1);
                    break;
                case (int)PipeCommand.AUTOINFORMSTOP:
                    autoInformState = false;
                    RegControl.RegSetValue(autoInformStateRegistry, 0);
                    break;
                case 240:
                    new Thread(new ThreadStart(popupMsg)).Start();
                    break;
                case 232:
                    break;
                case 233:
                    break;
                case 234:
                    break;
                default:
                    break;
            }
        }
    } 
    /// <summary>
    /// Remoting object that reports ratios and switch states from its Service.
    /// </summary>
    public class ServiceRemoting : MarshalByRefObject, ServiceRemotingInterface
    {
        private Service parentService;
        /// <summary>
        /// A zero initial lease time gives the lease no expiry, so the published object stays
        /// reachable while idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }
        public ServiceRemoting(Service obj)
        {
            parentService = obj;
        }
        /// <summary>
        /// Recomputes before reading, so each call reflects the current buffer; the 60% getter also
        /// recomputes.
        /// </summary>
        public float GetAbove80_ratio()
        {
            parentService.Statistic();
            return parentService.Above80Ratio;
        }
        public float GetAbove60_ratio()
        {
            parentService.Statistic();
            return parentService.Above60Ratio;
        }
        /// <summary>
        /// Returns the current flag without rereading the registry.
        /// </summary>
        public bool GetAutoMemOptState()
        {
            return parentService.AutoMemOptState;
        }
        public bool GetAutoInformState()
        {
            return parentService.AutoInformState;
        }
    }
}
