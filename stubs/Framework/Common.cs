/*
 * Stand-in for the Empowering framework's common helpers that ePerformance calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Alririo.Empowering.Shared
{
    public class Common
    {
        private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// The size in the given unit ("MB"), or in the largest unit that keeps it at 1 or more when
        /// unit is null, with that many decimals and the unit's name: "1536.0 MB", "1.50 GB".
        /// </summary>
        public static string GetSizeString(long bytes, string unit, int decimals)
        {
            int index = unit == null ? 0 : Array.IndexOf(units, unit.ToUpperInvariant());
            if (index < 0)
                throw new ArgumentException("Unknown unit: " + unit);
            if (unit == null)
                while (index < units.Length - 1 && Math.Abs(bytes) >= Math.Pow(1024, index + 1))
                    index++;
            double value = bytes / Math.Pow(1024, index);
            return value.ToString("F" + decimals) + " " + units[index];
        }

        /// <summary>
        /// Opens the help file BaseFolder\folder\name.chm with the desktop's opener (xdg-open), or
        /// tells the user that there is none.
        /// </summary>
        public static void LaunchHelp(string folder, string name, string title)
        {
            object baseFolder = RegControl.RegGetValue(@"HKLM\SOFTWARE\Alririo\Empowering Technology 2.0\Framework\BaseFolder");
            string path = baseFolder == null ? null : Path.Combine(Path.Combine(baseFolder.ToString(), folder), name + ".chm");
            if (path != null && File.Exists(path))
            {
                try
                {
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
                    return;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
            MessageBox.Show("No help file can be opened for " + title + ".", title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
