/*
 * Reports physical memory figures, trims process working sets, and drives a companion Windows
 * service for automatic optimization, alerts and an upgrade hint. The total is read once in the
 * constructor, while available memory is re-read on every access. Trimming walks a Toolhelp
 * process snapshot under a mutex and then notifies observers with MemoryUsageChange. The option
 * setters and the upgrade hint first call keepServiceOn. They then either send the service a
 * custom control command or query it over a .NET Remoting TCP channel.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using System.Threading;
using Alririo.Empowering.ePerformance.PriroNor;
using Alririo.Empowering.Shared;
using Alririo.Empowering.Shared.Patterns;

namespace Alririo.Empowering.ePerformance.Models
{
    public class MemoryModel : Subject
    {
        #region private member
        /// <summary>
        /// Managed mirror of the native process entry. Field order and types must match the native
        /// layout, and szExeFile is marshaled as a fixed 260-character buffer.
        /// </summary>
        private struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public Int32 pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }
        private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;
       [DllImport("kernel32.dll")]
        static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
        [DllImport("kernel32.dll")]
        static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(UInt32 dwFlags, UInt32 th32ProcessID);
        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hSnapshot);
       [DllImport("kernel32.dll")]
         internal static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
        #endregion

        #region private member
        private MemoryInfoEx.MEMORYSTATUSEX memInfo;
        /// <summary>
        /// Base registry path that the constructor prefixes to the configuration value paths.
        /// </summary>
        private static string frameworkRegistry = "HKLM\\SOFTWARE\\Alririo\\Empowering Technology 2.0\\Framework\\";
        private long totalPhysicalMemory;
        private string serviceName;
        private readonly string autoMemOptStateRegistry;
        private readonly string autoInformStateRegistry;
        /// <summary>
        /// Serializes trims, so overlapping FreePhysicalMemory calls, threaded or not, never walk
        /// the process list at the same time.
        /// </summary>
        private Mutex memOptMutex;
        private readonly string portRegistry;
        /// <summary>
        /// Upper bound that keepServiceOn waits for the service to reach Running; the constructor
        /// sets it to 30 seconds.
        /// </summary>
        private readonly TimeSpan waitStatus;
        #endregion

        #region private method
       /// <summary>
       /// Trims working sets. With pid -1 it walks every process in the snapshot; with any other
       /// pid it trims only that process and returns. The single-pid path still needs the snapshot
       /// and its first entry to succeed. Every failure is swallowed, so callers get no error
       /// signal.
       /// </summary>
       private void freeMemory(int pid)
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                //Take a snapshot of all running processes
                handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
               
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                // Process32First fails unless dwSize holds the structure size, so this must be set
                // first.
                procEntry.dwSize = (UInt32)Marshal.SizeOf(typeof(PROCESSENTRY32));
                
                if (Process32First(handle, ref procEntry) == 0)
                {
                    // This empty exception only diverts to the silent catch; the finally block
                    // still closes the snapshot handle.
                    throw new Exception();
                }

                IntPtr proc = IntPtr.Zero;
                if (pid != -1)
                {
                    // A process that cannot be opened yields a zero handle and is skipped without
                    // error.
                    proc = OpenProcess(0x1F0FFF, false, (uint)pid);
                    if (proc != IntPtr.Zero)
                    {
                        // Passing -1 for both sizes asks Windows to remove as many pages as
                        // possible from the working set; the handle is closed right after.
                        SetProcessWorkingSetSize(proc, -1, -1);
                        CloseHandle(proc);
                    }
                    return;
                }
                
                do
                {
                    if (procEntry.th32ProcessID != 0)
                    {
                        proc = OpenProcess(0x1F0FFF, false, procEntry.th32ProcessID);
                        if (proc != IntPtr.Zero)
                        {
                            SetProcessWorkingSetSize(proc, -1, -1);
                            CloseHandle(proc);
                        }
                    }
                }
                while (Process32Next(handle, ref procEntry) != 0);
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit path, including the single-pid return and swallowed
                // exceptions.
                CloseHandle(handle);
                handle = IntPtr.Zero;
            }
        }
        
       
        /// <summary>
        /// Returns true only when the registry value exists and converts to the integer 1. A
        /// missing value, any other number, or an unconvertible value such as "on" yields false.
        /// For example, the string "1" converts to 1 and gives true.
        /// </summary>
        private bool getRegBoolState(string path)
        {
            bool state = false;
            
            object getValue = RegControl.RegGetValue(path);
            if (getValue != null)
            {
                try
                {
                    if (Convert.ToInt32(getValue) == 1)
                    {
                        state = true;
                    }
                    else
                    {
                        state = false;                    
                    }
                }
                catch
                {
                    
                }
            }
            
            return state;
        }
        /// <summary>
        /// The mutex is held only around the trim, so concurrent calls trim one after another.
        /// Observers are notified after release, on whichever thread ran this method.
        /// </summary>
        private void memOptProc()
        {
            memOptMutex.WaitOne();
            freeMemory(-1);                       
            memOptMutex.ReleaseMutex();
            Notify((int)MemoryOptionUpdate.MemoryUsageChange);            
        }
        
        #endregion

        #region public function

        /// <summary>
        /// The service name and registry paths are the memory-check service's own.
        /// </summary>
        public MemoryModel()
        {
            serviceName = "PriroNorice";
            autoMemOptStateRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\AutoMemOpt";
            autoInformStateRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\AutoInform";
            portRegistry = frameworkRegistry + "Plugins\\ePerformance\\Configuration\\Port";
            waitStatus = TimeSpan.FromSeconds(30);
            memOptMutex = new Mutex();
            memInfo = new MemoryInfoEx.MEMORYSTATUSEX();
            // Total physical memory is read only here; TotalPhysicalMemory never refreshes it.
            MemoryInfoEx.GetGlobalMemoryStatusEx(ref memInfo);
            totalPhysicalMemory = (long)memInfo.ullTotalPhys;
        }

        public ulong TotalPhysicalMemory
        {
            get { return (ulong)totalPhysicalMemory; }
        }

        /// <summary>
        /// Refills the shared status buffer on every read, so consecutive reads can differ.
        /// </summary>
        public ulong AvailPhysicalMemory
        {
            get {
                MemoryInfoEx.GetGlobalMemoryStatusEx(ref memInfo);
                return memInfo.ullAvailPhys; }
        }

        /// <summary>
        /// Combines the stored total with a fresh available figure: 8 GiB total and 3 GiB available
        /// give 5 GiB used.
        /// </summary>
        public ulong UsedPhysicalMemory
        {
            get { return TotalPhysicalMemory - AvailPhysicalMemory; }
        }

        /// <summary>
        /// The getter reads the registry flag. The setter writes nothing itself but sends START or
        /// STOP to the service, and silently does nothing if keepServiceOn fails.
        /// </summary>
        public bool AutoMemOptEnabled
        {
            get { return getRegBoolState(autoMemOptStateRegistry); }
            set
            {
                if (keepServiceOn(serviceName))
                {
                    ServiceController autoMemOptController = new ServiceController(serviceName);                   
                    if (value)
                    {                                               
                        autoMemOptController.ExecuteCommand((int) PipeCommand.START);
                    }
                    else
                    {
                        autoMemOptController.ExecuteCommand((int)PipeCommand.STOP);                        
                    }
                    autoMemOptController.Close();
                }
            }
        }

        /// <summary>
        /// Same pattern as AutoMemOptEnabled, using the AutoInform registry flag and the
        /// AUTOINFORMSTART and AUTOINFORMSTOP commands.
        /// </summary>
        public bool AutoInformEnabled
        {
            get { return getRegBoolState(autoInformStateRegistry); }
            set
            {
                if (keepServiceOn(serviceName))
                {
                    ServiceController autoInformController = new ServiceController(serviceName);
                    if (value)
                    {
                        autoInformController.ExecuteCommand((int)PipeCommand.AUTOINFORMSTART);
                    }
                    else
                    {
                        autoInformController.ExecuteCommand((int)PipeCommand.AUTOINFORMSTOP);
                    }
                    autoInformController.Close();
                }
            }
        }
                
        /// <summary>
        /// With thread true, the trim runs on a new thread and this method returns at once, so the
        /// MemoryUsageChange notification arrives later on that thread. Otherwise it trims and
        /// notifies before returning.
        /// </summary>
        public void FreePhysicalMemory(bool thread)
        {
            if (thread)
            {
                Thread memOptThread = new Thread(memOptProc);
                memOptThread.Start();
            }
            else
            {
                memOptProc();
            }
        }

        /// <summary>
        /// True only when the service is running, its remoting endpoint answers, and both ratios
        /// meet their thresholds. For example, 0.70 and 0.40 give true, while 0.70 and 0.20 give
        /// false. Every failure path returns false.
        /// </summary>
        public bool MemoryUpgradeSuggestion
        {
            get
            {
                bool returnValue = false;
                if (keepServiceOn(serviceName))
                {
                    TcpChannel channel = new TcpChannel();
                    object getReg = RegControl.RegGetValue(portRegistry);
                    // Fallback port used when the registry holds no port value.
                    string port = "23223";
                    if (getReg != null)
                    {
                        try
                        {
                            port = getReg.ToString();
                        }
                        catch
                        {                                               
                            return returnValue;
                        }
                    }
                    try
                    {
                        // A RemotingException here is ignored and the lookup still proceeds; any
                        // other exception returns false before a proxy is created.
                        ChannelServices.RegisterChannel(channel);
                    }
                    catch (RemotingException)
                    {
                        
                    }
                    catch
                    {                        
                        return returnValue;
                    }
                    try
                    {
                        // GetObject only builds a proxy; the service is first contacted by the
                        // ratio calls below, which is where connection failures surface.
                        ServiceRemotingInterface remote =
                            (ServiceRemotingInterface)
                            Activator.GetObject(typeof(ServiceRemotingInterface),
                                                "tcp://localhost:" + port + "/MyRemote");
                        
                        if (remote != null)
                        {                            
                            if (remote.GetAbove60_ratio() >= 0.66 && remote.GetAbove80_ratio() >= 0.33)
                            {
                                returnValue = true;
                            }
                        }
                        ChannelServices.UnregisterChannel(channel);
                    }
                    catch (RemotingException)
                    {
                        // Unregisters only if this channel is the one registered under its name,
                        // since registration may have failed earlier.
                        if (ChannelServices.GetChannel(channel.ChannelName) == channel)
                            ChannelServices.UnregisterChannel(channel);
                    }
                    catch
                    {
                        ChannelServices.UnregisterChannel(channel);
                    }
                }                
                return returnValue;
            }
        }
        #endregion

        #region helper
        /// <summary>
        /// Returns true when the service is already running, or when it reaches Running within
        /// waitStatus after being started from Stopped or Paused. A null name, a missing service, a
        /// failed start or a timeout returns false.
        /// </summary>
        bool keepServiceOn(String service)
        {
            if (service == null)
                return false;

            ServiceController controller = new ServiceController(service);

            try
            {
                if (controller.Status.Equals(ServiceControllerStatus.Stopped) || controller.Status.Equals(ServiceControllerStatus.Paused))
                {
                    controller.Start();
                   
                    controller.WaitForStatus(ServiceControllerStatus.Running, waitStatus);
                }

                controller.Close();
                controller.Dispose();
                return true;
            }
            catch
            {
                if (!controller.Equals(null))
                {
                    controller.Close();
                    controller.Dispose();
                }

                return false;
            }
        }
       
        #endregion
    }
}
