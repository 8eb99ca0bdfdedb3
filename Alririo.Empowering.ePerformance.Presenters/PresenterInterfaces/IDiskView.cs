/*
 * Receives the six disk figures from DiskPresenter, whose Updater threads call these setters off
 * the caller's thread. Disk holds the presenter the view is bound to, and ControlObject is the
 * control the main window hosts.
 */
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.ePerformance.Models;

namespace Alririo.Empowering.ePerformance.PresenterInterfaces
{
    public interface IDiskView
    {
        void SetTmpInternetFilesSize(long tmpInternetFilesSize);
        void SetTmpSystemFilesSize(long tmpSystemFilesSize);
        void SetInternetCookiesNumber(long internetCookiesNumber);
        void SetRecycleBinSize(long recycleBinSize);
        void SetRecentlyAccessedURLsNumber(long recentlyAccessedURLsNumber);
        void SetSavedInternetPwdsNumber(long savedInternetPwdsNumber);

        DiskPresenter Disk { get; set; }
        Control ControlObject { get; }
    }
}
