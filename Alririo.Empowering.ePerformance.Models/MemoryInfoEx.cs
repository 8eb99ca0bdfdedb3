/*
 * Exposes kernel32 memory-status calls: GlobalMemoryStatus with 32-bit counters in MEMORY_INFO,
 * and GlobalMemoryStatusEx with 64-bit counters in MEMORYSTATUSEX. GetGlobalMemoryStatusEx fills
 * in dwLength before the call, which the native function requires, and returns its success flag.
 */
using System.Runtime.InteropServices;

namespace Alririo.Empowering.ePerformance.Models
{
    public class MemoryInfoEx
    {


        [DllImport("kernel32")]
        public static extern void GlobalMemoryStatus(ref MEMORY_INFO meminfo);


        /// <summary>
        /// Memory info structure of operation system.
        /// </summary>
        public struct MEMORY_INFO
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        //GetGlobalMemoryStatus為實際使用的GlobalMemoryStatusEx

        public struct MEMORYSTATUSEX
        {
            public int dwLength;
            public int dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        /// <summary>
        /// dwLength is set from Marshal.SizeOf on every call, so callers can pass a
        /// default-initialized structure. A false result means the native call failed and the
        /// counters should not be used.
        /// </summary>
        public static bool GetGlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer)
        {
            lpBuffer.dwLength = Marshal.SizeOf(lpBuffer);
            return GlobalMemoryStatusEx(ref lpBuffer);
        }


    }
}
