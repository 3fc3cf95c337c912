using System;

namespace Launcher.HelpClasses.Utilities
{
    public static class Updater
    {
        /// <summary>
        /// Converts bytes to the largest of KB, MB, GB in which the value is at least 1.
        /// type: 0 = KB, 1 = MB, 2 = GB (the items of SpeedType in Settings)
        /// </summary>
        public static string DetectSize(long bytes, out int type)
        {
            double value = bytes / 1024.0;
            type = 0;
            while (type < 2 && value >= 1024)
            {
                value /= 1024;
                type++;
            }
            return Math.Round(value, 2).ToString();
        }
    }
}
