/*
 * Stand-in for the Empowering framework's plug-in contract: what a plug-in implements and the host
 * program (the framework) calls. Only the members that ePerformance uses.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.Windows.Forms;

namespace Alririo.Empowering.Framework.Interface
{
    public enum AppFeature
    {
        WIDGET,
        MODELIZATION
    }

    public class AppFeatureCollection : Collection<AppFeature>
    {
    }

    public class IPluginDelegates
    {
        /// <summary>Raised by a plug-in when the host should read its data (the tooltip) again.</summary>
        public delegate void UpdateHandler(object sender, EventArgs e);
    }

    public interface IPlugin
    {
        AppFeatureCollection AppFeatures { get; }
        string AppName { get; }
        /// <summary>"Name,Major.Minor.Build".</summary>
        StringCollection Version { get; }
        string Tooltip { get; }
        int ID { get; }
        Image AppIcon { get; }
        AlphaImageList AppHoverImage { get; }
        int AppHoverImageInterval { get; }
        Image AppHoverTextImage { get; }
        Image AppFormImage { get; }
        Image AppFormTextImage { get; }
        Cursor AppDNDCursor { get; }
        Form Widget { get; }
        UserControl AppPage { get; }
        /// <summary>The controls the host shows as the page's function buttons.</summary>
        ArrayList AppFuncBtns { get; }
        void ShowWidget();
        void CloseWidget();
        void HideWidget();
        void ShowPage();
        void HidePage();
        void ClosePage();
        void LaunchHelp();
        event IPluginDelegates.UpdateHandler OnUpdateApp;
    }
}

namespace Alririo.Empowering.Windows.Forms
{
    /// <summary>A list of images, shown in turn as an animation.</summary>
    public class AlphaImageList : Collection<Image>
    {
    }
}
