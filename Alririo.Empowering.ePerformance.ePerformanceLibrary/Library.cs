/*
 * Reads and writes single registry values, checks for administrator rights and reports the WOW64
 * status of the running process, all through static members. A value path such as
 * "HKLM\Software\App\Name" is first split by win32OpenRegValue into a root hive, a subkey and a
 * value name, and the subkey is opened. The getter and setter then query or write that value and
 * close the handle they received. The administrator check is computed once and cached behind a
 * mutex shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics.Tracing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Text;
using Microsoft.Win32;

namespace Alririo.Empowering.ePerformance.ePerformanceLibrary
{
    public class Library
    {
        //
        // ****** Convention ******
        // if method is static then member must be static
        //

        public const long HKEY_CLASSES_ROOT = -0x80000000;
        /// <summary>
        /// Predefined root key handles, cast to IntPtr when passed as the hKey argument of
        /// RegOpenKeyEx.
        /// </summary>
        public const long HKEY_CURRENT_USER = -0x7FFFFFFF;
        public const long HKEY_LOCAL_MACHINE = -0x7FFFFFFE;
        public const long HKEY_USERS = -0x7FFFFFFD;
        public const long HKEY_CURRENT_CONFIG = -0x7FFFFFFB;
        public const long HKEY_DYN_DATA = -0x7FFFFFFA;
        /// <summary>
        /// Access mask bits; the WOW64 flags are OR-ed into the access mask to pick a registry
        /// view.
        /// </summary>
        public const int KEY_QUERY_VALUE = 0x1;
        public const int KEY_SET_VALUE = 0x2;
        public const int KEY_CREATE_SUB_KEY = 0x4;
        public const int KEY_ENUMERATE_SUB_KEYS = 0x8;
        public const int KEY_NOTIFY = 0x10;
        public const int KEY_CREATE_LINK = 0x20;
        public const int KEY_READ = 0x19;
        public const int KEY_WRITE = 0x6;
        public const int KEY_EXECUTE = 0x19;
        public const int KEY_ALL_ACCESS = 0x3f;
        public const int KEY_WOW64_32KEY = 0x0200;
        public const int KEY_WOW64_64KEY = 0x0100;
        public const int KEY_WOW64_RES = 0x0300;

        /// <summary>
        /// Registry data type codes as returned in lpType or passed as dwType; only REG_SZ and
        /// REG_DWORD are decoded here.
        /// </summary>
        public const uint REG_NONE = 0;
        public const uint REG_SZ = 1;
        public const uint REG_BINARY = 3;
        public const uint REG_DWORD = 4;
        public const uint REG_DWORD_LITTLE_ENDIAN = 4;
        public const uint REG_DWORD_BIG_ENDIAN = 5;
        public const uint REG_LINK = 6;
        public const uint REG_MULTI_SZ = 7;
        public const uint REG_RESOURCE_LIST = 8;

        /// <summary>
        /// Selects the access mask win32OpenRegValue requests: read uses KEY_READ, write uses
        /// KEY_ALL_ACCESS, each combined with KEY_WOW64_64KEY.
        /// </summary>
        private enum Win32RegOpenType
        {
            read,
            write,
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegOpenKeyEx")]
        public static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, IntPtr sam, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegCloseKey")]
        public static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Called once with a null lpData to learn the size and once with an allocated buffer to
        /// fill it.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "RegQueryValueEx")]
        private static extern int RegQueryValueEx(
            IntPtr hKey,
            string lpValueName,
            int lpReserved,
            out uint lpType,
            IntPtr lpData,
            out uint lpcbData);

        [DllImport("advapi32.dll")]
        private static extern long RegFlushKey(IntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "RegSetValueEx")]
        private static extern int RegSetValueEx(
            IntPtr hKey,
            String lpValueName,
            int Reserved,
            uint dwType,
            IntPtr lpData,
            int cbData);

        /// <summary>
        /// Cache for isAdmin: isAdminRead records that previousResult has been computed, and
        /// isAdminMutex serialises the first computation between threads.
        /// </summary>
        static private bool isAdminRead = false;
        static private bool previousResult = false;
        static private Mutex isAdminMutex = new Mutex();

        /// <summary>
        /// Returns null when RegOpenKeyEx reports a nonzero error; otherwise returns a two-item
        /// list of the opened key handle and the bare value name, and the caller must close that
        /// handle.
        /// </summary>
        private static ArrayList win32OpenRegValue(string valuename, Win32RegOpenType optype)
        {
            ///
            ///  pre-process
            ///
            int rootkeyid = -1;
            IntPtr rootkeyhandle = IntPtr.Zero;

            ArrayList returnvalue = null;

            // Only the HKLM/HKEY_LOCAL_MACHINE and HKCU/HKEY_CURRENT_USER prefixes select a hive.
            if (valuename.StartsWith("HKLM") || valuename.StartsWith("HKEY_LOCAL_MACHINE"))
            {
                rootkeyid = 0;
            }
            else if (valuename.StartsWith("HKCU") || valuename.StartsWith("HKEY_CURRENT_USER"))
            {
                rootkeyid = 1;
            }

            // The text after the last backslash is the value name and the text between the first
            // and last backslash is the subkey; for "HKLM\Software\App\Name" the subkey is
            // "Software\App" and the value name is "Name".
            int indexOf = valuename.LastIndexOf("\\");
            string subkeyname = valuename.Remove(indexOf, valuename.Length - indexOf).Remove(0, valuename.IndexOf("\\") + 1);
            valuename = valuename.Remove(0, indexOf + 1);

            ///
            ///   open registry
            ///
            long result = 0;

            switch (rootkeyid)
            {
                case 0:
                    if (optype == Win32RegOpenType.read)
                    {
                        result = RegOpenKeyEx((IntPtr)Library.HKEY_LOCAL_MACHINE, subkeyname, 0, (IntPtr)(KEY_READ | KEY_WOW64_64KEY), out rootkeyhandle);
                    }
                    else
                    {
                        result = RegOpenKeyEx((IntPtr)Library.HKEY_LOCAL_MACHINE, subkeyname, 0, (IntPtr)(KEY_ALL_ACCESS | KEY_WOW64_64KEY), out rootkeyhandle);
                    }
                    break;
                case 1:
                    if (optype == Win32RegOpenType.read)
                    {
                        result = RegOpenKeyEx((IntPtr)Library.HKEY_CURRENT_USER, subkeyname, 0, (IntPtr)(KEY_READ | KEY_WOW64_64KEY), out rootkeyhandle);
                    }
                    else
                    {
                        result = RegOpenKeyEx((IntPtr)Library.HKEY_CURRENT_USER, subkeyname, 0, (IntPtr)(KEY_ALL_ACCESS | KEY_WOW64_64KEY), out rootkeyhandle);
                    }
                    break;
            }

            if (result != 0)
            {
                return returnvalue;
            }

            returnvalue = new ArrayList();
            returnvalue.Add(rootkeyhandle);
            returnvalue.Add(valuename);

            return returnvalue;
        }

        /// <summary>
        /// Returns a string for REG_SZ, an int for REG_DWORD, and null if the key cannot be opened,
        /// the query fails, the data is empty or the type is any other.
        /// </summary>
        public static object Win32RegGetValue(string valuename)
        {
            ArrayList fullargs = win32OpenRegValue(valuename, Win32RegOpenType.read);

            //
            //  User input is wrong due to open reg failed
            //
            object returnvalue = null;

            if (fullargs == null)
            {
                return returnvalue;
            }

            IntPtr handle = (IntPtr)(fullargs[0]);
            valuename = fullargs[1].ToString();

            ///
            ///   GetValue
            ///

            uint type = 0;
            uint size = 0;

            // The first query passes no buffer, so it only reports the data size in bytes; a value
            // whose size is zero is treated as absent.
            if ( RegQueryValueEx(handle, valuename, 0, out type, IntPtr.Zero, out size ) == 0 && size > 0 )
            {
                IntPtr valueptr = Marshal.AllocHGlobal((int)size);
                int value_result = RegQueryValueEx(handle, valuename, 0, out type, valueptr, out size);
                if ( value_result == 0 )
                {    

                    switch(type)
                    {
                        case REG_SZ: 
                        string tmp = Marshal.PtrToStringAnsi(valueptr);
                        // The reported size counts the terminating null byte, so a stored "abc"
                        // gives size 4, which becomes 3, and the string is cut to at most 3
                        // characters.
                        size = size - 1;
                        if (tmp.Length > size)
                        {
                            tmp = tmp.Remove((int)size, (int)(tmp.Length - size));
                        }
                        returnvalue = tmp;
                        break;
                        case REG_DWORD:
                        returnvalue = Marshal.ReadInt32(valueptr);
                        break;
                    }
                }

                // The buffer is freed whether or not the second query succeeded.
                Marshal.FreeHGlobal(valueptr);
            }

            RegCloseKey(handle);
            return returnvalue;
        }

        /// <summary>
        /// Stores assign.ToString() as a REG_SZ value; it returns silently if the key cannot be
        /// opened, and the result of RegSetValueEx is not checked.
        /// </summary>
        public static void Win32RegSetValue(string valuename, object assign)
        {
            ArrayList fullargs = win32OpenRegValue(valuename, Win32RegOpenType.write);

             //
            //  User input is wrong due to open reg failed
            //
            if (fullargs == null)
            {
                return;
            }

            IntPtr handle = (IntPtr)(fullargs[0]);
            valuename = fullargs[1].ToString();

            //
            //   SetValue
            //
            byte[] valuebytes = Encoding.Default.GetBytes(assign.ToString());
            // One extra byte holds the terminating null, so the value 42 becomes the two bytes of
            // "42" plus a zero, a buffer of 3.
            int buffersize = (valuebytes.Length + 1);

            IntPtr bufferOfValue = Marshal.AllocHGlobal(buffersize);
            Marshal.Copy(valuebytes, 0, bufferOfValue, buffersize - 1);
            //
            // Please note’0’is critical paremeter.
            //
            Marshal.WriteByte(bufferOfValue, buffersize - 1, 0x00);

            RegSetValueEx(handle, valuename, 0, REG_SZ, bufferOfValue, buffersize);

            Marshal.FreeHGlobal(bufferOfValue);
            // Flushes the key to storage before the handle is released; the buffer is already
            // freed because RegSetValueEx has returned.
            RegFlushKey(handle);
            RegCloseKey(handle);
        }

        public static bool IsAdmin
        {
            get
            {
                return isAdmin();
            }
        }

        /// <summary>
        /// Returns the Wow64Process flag reported for the current process, or false when
        /// IsWow64Process itself fails.
        /// </summary>
        public static bool Is64BitWindows
        {
            get
            {
                bool returnvalue = false;
                if (IsWow64Process(GetCurrentProcess(), out returnvalue))
                {
                    return returnvalue;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The first caller evaluates membership of the built-in Administrators role for the
        /// current Windows identity, and every later call returns the cached previousResult without
        /// checking again.
        /// </summary>
        private static bool isAdmin()
        {
            isAdminMutex.WaitOne();

            if (!isAdminRead)
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool hasAdministrativeRight = (principal.IsInRole(WindowsBuiltInRole.Administrator));
                if (hasAdministrativeRight == true)
                {
                    previousResult = true;
                }
                else
                {
                    previousResult = false;
                }

                isAdminRead = true;
            }

            // Released on the only path out of the method, so each WaitOne is paired with one
            // ReleaseMutex.
            isAdminMutex.ReleaseMutex();
            return previousResult;
        }

        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("Kernel32.dll")]
        private static extern bool IsWow64Process(IntPtr hProcess, out bool Wow64Process);
    }
}
