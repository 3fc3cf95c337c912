using System;
using Launcher.HelpClasses.Utilities;
using Xunit;

namespace Launcher.Tests
{
    public class UpdaterTests
    {
        // A speed limit saved the way Settings.ButtonSave_Click saves it shows again as the same value and unit.
        [Theory]
        [InlineData(0, 0)]
        [InlineData(512, 0)]
        [InlineData(1.5, 1)]
        [InlineData(2, 2)]
        [InlineData(2048, 2)]
        public void DetectSize_ReadsBackTheSavedSpeedLimit(double value, int speedType)
        {
            long saved = (long)(double.Parse(value.ToString()) * Math.Pow(1024, speedType + 1));

            string shown = Updater.DetectSize(saved, out int type);

            Assert.Equal(value, Convert.ToDouble(shown));
            Assert.Equal(speedType, type);
        }
    }
}
