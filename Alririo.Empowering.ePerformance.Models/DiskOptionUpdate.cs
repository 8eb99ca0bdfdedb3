/*
 * Lists the disk cleanup options as consecutive integer codes from zero in declaration order, so
 * reordering the members changes their values.
 */
using System.ServiceProcess;
using Alririo.Empowering.ePerformance.ePerformanceLibrary;
using Alririo.Empowering.Shared;
using Alririo.Empowering.Shared.Patterns;

namespace Alririo.Empowering.ePerformance.Models
{
    #region DiskOptionUpdate enumeration
    public enum DiskOptionUpdate
	{
		TmpInternetFiles = 0,		
		TmpSystemFiles,
		InternetCookies,
		RecycleBinFiles,
		RecentlyAccessedURLs,
		SavedInternetPwds
	}
	#endregion
	
}
