/*
 * Turns groups of Windows registry tweaks for startup, shutdown, responsiveness, boot
 * defragmentation and TCP/IP on or off, and reports whether each group is fully applied. Each
 * getter compares every value in its group against the enabled setting and combines the results
 * with the non-short-circuit &. All values are therefore always read, and any mismatch or missing
 * value gives false. Each setter writes either the enabled set or the restore set, then notifies
 * observers with the matching SpeedOptionUpdate code. On 64-bit Windows, AlwaysUnloadDLL and the
 * boot defragmentation value go through Library's Win32 registry calls instead of RegControl.
 */
using System;
using System.Collections;
using Alririo.Empowering.ePerformance.ePerformanceLibrary;
using Alririo.Empowering.Shared;
using Alririo.Empowering.Shared.Patterns;

namespace Alririo.Empowering.ePerformance.Models
{
	#region SpeedOptionUpdate enumeration
	/// <summary>
	/// Change codes passed to Notify; each setter below raises its own member.
	/// </summary>
	public enum SpeedOptionUpdate
	{
		TurboStartup = 0,
		TurboShutdown,
		PerfEnhance,
		DiskDefrag,
		NetworkBooster
	}
	#endregion

	/// <summary>
	/// Holds no state of its own; every property reads or writes the registry directly on each
	/// access.
	/// </summary>
	public class SpeedModel : Subject
	{
		#region public method
		public SpeedModel()
		{
		}
		#endregion
		#region check value
		/// <summary>
		/// Compares string forms, so an integer 1 matches both a stored "1" and a stored 1, while a
		/// missing value gives false. checkedValue must not be null when the value exists.
		/// </summary>
		private bool checkValue(string valueName, object checkedValue)
		{
			object getValue = RegControl.RegGetValue(valueName);
			if(getValue != null && getValue.ToString().Equals(checkedValue.ToString()))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Same comparison as checkValue, but reads through Library.Win32RegGetValue; the getters
		/// use it only when Library.Is64BitWindows is true.
		/// </summary>
		private bool checkValueX64(string valueName, object checkedValue)
		{
			object getValue = Library.Win32RegGetValue(valueName);
			if (getValue != null && getValue.ToString().Equals(checkedValue.ToString()))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion
		/// <summary>
		/// Enabled means EnablePrefetcher 1 and AutoChkTimeOut 3. With EnablePrefetcher at 3, the
		/// first check compares "3" to "1" and the property reads false.
		/// </summary>
		public bool TurboStartupEnabled
		{
			get
			{
				return checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\PrefetchParameters\\EnablePrefetcher",1) &
					   checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\AutoChkTimeOut",3);
			}
			set
			{
				if(value) 
				{	
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\PrefetchParameters\\EnablePrefetcher",1);
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\AutoChkTimeOut",3);
				}
				else 
				{	
					
					 // Restore values are EnablePrefetcher 3 and AutoChkTimeOut 10, which the
					 // getter reports as disabled.
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\PrefetchParameters\\EnablePrefetcher",3);
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\AutoChkTimeOut",10);
				}
				// Raised after the writes whatever they returned, since RegSetValue results are
				// not checked.
				Notify((int)SpeedOptionUpdate.TurboStartup);
			}
		}

		/// <summary>
		/// Both timeouts are stored and compared as the string "1000"; the restore branch writes
		/// "20000".
		/// </summary>
		public bool TurboShutdownEnabled
		{
			get
			{
				return	checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\WaitToKillServiceTimeout","1000") &
						checkValue("HKCU\\Control Panel\\Desktop\\WaitToKillAppTimeout","1000");

			}
			set
			{
				if(value) 
				{	
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\WaitToKillServiceTimeout","1000");
					RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\WaitToKillAppTimeout","1000");
				}
				else 
				{	
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\WaitToKillServiceTimeout","20000");
					RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\WaitToKillAppTimeout","20000");
				}			
				Notify((int)SpeedOptionUpdate.TurboShutdown);
			}
		}

		public bool PerformanceEnhanceEnabled
		{
			get
			{
				// AlwaysUnloadDLL is read through checkValueX64 on 64-bit Windows and checkValue
				// otherwise; the other five values always use checkValue.
				return (!Library.Is64BitWindows ? checkValue("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "1") : checkValueX64("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "1")) 
					& checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\IoPageLockLimit", 67108864) 
					& checkValue("HKCU\\Control Panel\\Desktop\\AutoEndTasks","1")
					& checkValue("HKCU\\Control Panel\\Desktop\\HungAppTimeout","200")
					& checkValue("HKCU\\Control Panel\\Desktop\\MenuShowDelay","0")
					& checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\DisablePagingExecutive",1);

			}
			set
			{
				// Writes the six values the getter checks, choosing the registry API for
				// AlwaysUnloadDLL by platform exactly as the getter does.
				if(value) 
				{	
                    if (!Library.Is64BitWindows)
                    {
                        RegControl.RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "1");
                    }
                    else
                    {
                        Library.Win32RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "1");
                    }
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\IoPageLockLimit",67108864);
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\AutoEndTasks","1");
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\HungAppTimeout","200");
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\MenuShowDelay","0");
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\DisablePagingExecutive",1);	
				}
				else 
				{	
                    if (!Library.Is64BitWindows)
                    {
                        RegControl.RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "0");	
                    }
                    else
                    {
                        Library.Win32RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\AlwaysUnloadDLL", "0");	
                    }
					
					 // Restore values such as IoPageLockLimit 0, HungAppTimeout 5000 and
					 // MenuShowDelay 400 make the getter report disabled.
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\IoPageLockLimit",0);		
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\AutoEndTasks","0");
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\HungAppTimeout","5000");
					 RegControl.RegSetValue("HKCU\\Control Panel\\Desktop\\MenuShowDelay","400");
					 RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Memory Management\\DisablePagingExecutive",0);		
				}			
				Notify((int)SpeedOptionUpdate.PerfEnhance);
			}
		}

		public bool DiskDefragEnabled
		{
			get
			{
				// Enabled only when the stored value is exactly "Y"; the setter writes "N" to
				// disable.
				return Library.Is64BitWindows ? checkValueX64("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable", "Y")
					: checkValue("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable","Y");
			}
			set
			{
				if(value) 
				{
                    if (!Library.Is64BitWindows)
                    {
                        RegControl.RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable", "Y");
                    }
                    else
                    {
                        Library.Win32RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable", "Y");
                    }
						
						
				}
				else 
				{
                    if (!Library.Is64BitWindows)
                    {
                        RegControl.RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable", "N");
                    }
                    else
                    {
                        Library.Win32RegSetValue("HKLM\\SOFTWARE\\Microsoft\\Dfrg\\BootOptimizeFunction\\Enable", "N");
                    }
						
				}
				Notify((int)SpeedOptionUpdate.DiskDefrag);
			
			}
		}

		/// <summary>
		/// Checks seven global TCP/IP values, then the TcpWindowSize and MTU values that
		/// RegGetValues gathers under the Interfaces key. An interface entry equal to
		/// RegControl.empty counts as a mismatch, because noRegState is false; an empty list adds
		/// no checks.
		/// </summary>
		public bool NetworkBoosterEnabled
		{
			get
			{
				bool noRegState = false;
				bool state = true;
				ArrayList values = null;

				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\GlobalMaxTcpWindowSize",256960);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Tcp1323Opts",1);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\DefaultTTL",64);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUDiscovery",1);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUBHDetect",0);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\SackOpts",1);
				state &= checkValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\TcpMaxDupAcks",2);

				values = RegControl.RegGetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces", "TcpWindowSize");
				// Each interface value is ANDed in, so a single mismatched interface makes the
				// whole property false.
				for(int i=0;i < values.Count ;i++)
				{
					// Compares string forms; only "256960" keeps state true for this interface.
					if(!values[i].ToString().Equals(RegControl.empty))
					{
						state &= values[i].ToString().Equals("256960");
					}
					else
					{
						state &= noRegState;
					}
				}
				values.Clear();
				values = RegControl.RegGetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces","MTU");
				for(int i=0;i < values.Count ;i++)
				{
					if(!values[i].ToString().Equals(RegControl.empty))
					{
						// Only an MTU of "1500" keeps state true for this interface.
						state &= values[i].ToString().Equals("1500");
					}
					else
					{
						state &= noRegState;
					}
				}
				values.Clear();
				return state;
			}
			set
			{
				if(value) 
				{		
					// Writes exactly what the getter checks, including 256960 for the global and
					// per-interface window sizes and 1500 for the interface MTU.
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\GlobalMaxTcpWindowSize",256960);
					RegControl.RegSetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces","TcpWindowSize",256960);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Tcp1323Opts",1);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\DefaultTTL",64);					
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUDiscovery",1);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUBHDetect",0);					
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\SackOpts",1);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\TcpMaxDupAcks",2);					
					RegControl.RegSetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces","MTU", 1500);
				}
				else 
				{						
					// In the restore branch, only GlobalMaxTcpWindowSize, TcpWindowSize,
					// Tcp1323Opts, DefaultTTL and MTU differ from the enabled branch. The PMTU,
					// SackOpts and TcpMaxDupAcks values are written the same in both.
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\GlobalMaxTcpWindowSize",8192);					
					RegControl.RegSetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces","TcpWindowSize",8192);		
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Tcp1323Opts",3);	
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\DefaultTTL",128);					
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUDiscovery",1);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\EnablePMTUBHDetect",0);										
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\SackOpts",1);
					RegControl.RegSetValue("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\TcpMaxDupAcks",2);					
					RegControl.RegSetValues("HKLM\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces","MTU",0xFFFFFFFF);
				}
					
				Notify((int)SpeedOptionUpdate.NetworkBooster);
			}
		}
	}
}
