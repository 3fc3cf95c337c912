/*
 * Runs the launcher's main window: the settings button opens the Settings dialog, the play button
 * starts Wow.exe from the saved game folder or shows a message in labelmsg if it is missing, and
 * DeletePatches clears patch-*.MPQ files from the game's data folder and reports how many it
 * removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool AnyDownloads;
        public long CurrentBytes;
        public long CurrentFileBytes;
        public Stopwatch StopWatch = new Stopwatch();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Btn_settings_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until Settings closes; setting Owner keeps the dialog over this
            // window.
            new Settings { Owner = this }.ShowDialog();
        }

        private void Btn_play_Click(object sender, RoutedEventArgs e)
        {
            string gameFolder = Properties.Settings.Default.GameFolder;
            string wowPath = Path.Combine(gameFolder, "Wow.exe");

            if (!File.Exists(wowPath))
            {
                labelmsg.Content = "The file \"Wow.exe\" was not found! Select the game folder in Settings.";
                return;
            }

            // WorkingDirectory points the started process at the game folder rather than the
            // launcher's own folder.
            Process.Start(new ProcessStartInfo(wowPath) { WorkingDirectory = gameFolder });
        }

        public void DeletePatches()
        {
            string dataFolder = Path.Combine(Properties.Settings.Default.GameFolder, "data");
            int deletedCount = 0;

            if (Directory.Exists(dataFolder))
            {
                foreach (string filePath in Directory.GetFiles(dataFolder, "patch-*.MPQ"))
                {
                    // The match ignores case, so "PATCH-2.mpq" is kept as well.
                    if (string.Equals(Path.GetFileName(filePath), "patch-2.MPQ", StringComparison.OrdinalIgnoreCase))
                        continue;

                    File.Delete(filePath);
                    deletedCount++;
                }
            }

            // A missing data folder reports 0 deleted files.
            labelmsg.Content = $"Deleted {deletedCount} downloaded server file(s).";
        }
    }
}
