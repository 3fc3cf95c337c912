/*
 * Provides the launcher's settings window. It loads saved login, password, progress-bar style,
 * game folder and download speed limit into the controls, and writes them back on save. Its
 * buttons download or delete three patch files in the game's data folder and install addons from a
 * fixed catalogue into the game folder. All work is reported through the owning MainWindow's play
 * button, progress bars and labels, which are disabled or shown while a download runs and restored
 * in finally blocks. Addon state lives in availableAddons; DetectInstalledAddons derives it from
 * the disk, and RefreshAddonsList_Click rebinds the list so the view shows it.
 */
using Launcher.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Launcher.HelpClasses.Utilities;
using MessageBox = System.Windows.MessageBox;
using System.Text.RegularExpressions;

namespace Launcher
{
    /// <summary>
    /// Логика взаимодействия для Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        #region Init
        public Settings()
        {
            // InitializeComponent must run first because the cursor assignments below use the
            // named elements it creates from the XAML.
            InitializeComponent();

            // The ?? throw turns a null result from the resource lookup into an exception, so the
            // window fails to construct rather than showing default cursors.
            var defaultCursorStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/img/cursors/wow.cur"))?.Stream
                          ?? throw new NullReferenceException("Resource not found wow.cur");
            var textCursorStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/img/cursors/WOW-ESCRIVIR.cur"))?.Stream
                          ?? throw new NullReferenceException("Resource not found WOW-ESCRIVIR.cur");
            var linkCursorStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/img/cursors/WOW-ENLACE-CURSOR.cur"))?.Stream
                          ?? throw new NullReferenceException("Resource not found WOW-ENLACE-CURSOR.cur");

            // Each Cursor is built from a .cur stream; the grid gets the default pointer, the
            // version element the link pointer and NewsBox the text pointer.
            MainGrid.Cursor = new Cursor(defaultCursorStream);
            version.Cursor = new Cursor(linkCursorStream);
            NewsBox.Cursor = new Cursor(textCursorStream);

        }

        #endregion

        #region EVENTS

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a held left button can start a drag; DragMove throws if called without it.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            // DragMove blocks until the mouse is released, so the size-all cursor shows for
            // exactly the length of the drag and is then reset to the arrow.
            Cursor = System.Windows.Input.Cursors.SizeAll;
            DragMove();
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same drag behaviour as Grid_MouseDown, for the window itself, with no cursor change.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        #endregion

        #region PROPERTY

        /// <summary>
        /// One catalogue entry bound in AddonsList. Only IsSelected and IsInstalled raise
        /// PropertyChanged, so only those two change in the view without rebinding. Name, Url and
        /// Description are fixed after construction.
        /// </summary>
        public class Addon : INotifyPropertyChanged
        {
            public string Name { get; set; }
            public string Url { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// When true the archive is unpacked into the game folder root, not into
            /// Interface\AddOns, and detection looks there too.
            /// </summary>
            public bool IsCoreFile { get; set; }

            private bool isSelected;
            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    // The event is raised only on a real change, so setting the same value twice
                    // causes no redundant binding update.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                    }
                }
            }

            private bool isInstalled;
            public bool IsInstalled
            {
                get => isInstalled;
                set
                {
                    if (isInstalled != value)
                    {
                        isInstalled = value;
                        OnPropertyChanged(nameof(IsInstalled));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                // The null-conditional invoke skips raising when nothing is bound yet, for example
                // while DetectInstalledAddons runs before the list is shown.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Fixed addon catalogue, shared by detection, the list binding and both download paths.
        /// Each Url's file name without extension doubles as the folder name DetectInstalledAddons
        /// and DownloadAddon look for, so a Url ending in Foo.zip must unpack into a folder named
        /// Foo.
        /// </summary>
        private List<Addon> availableAddons = new List<Addon>
        {
            new Addon() { Name = "AutoCast-To the wow folder", Url = "https://downloads.example/launcher/addons/Autocast.zip", Description = @"You automatically cast spells according to keyboard 1 - 9 and according to the account.", IsCoreFile = true},
            new Addon() { Name = "AutoCastBot-To the wow folder", Url = "https://downloads.example/launcher/addons/AutoCastBot.zip", Description = @"You automatically cast spells according to keyboard 1 - 9 and according to the account.", IsCoreFile = true},
            new Addon() { Name = "AutoClick-To the wow folder", Url = "https://downloads.example/launcher/addons/AutoClick.zip", Description = @"You automatically click the mouse on a certain place where you set it.", IsCoreFile = true},
            new Addon() { Name = "mangadmin", Url = "https://downloads.example/launcher/addons/mangadmin.zip", Description = "Many GMs are frustrated. This addon liberates them.", IsCoreFile = false},
            new Addon() { Name = "InviteMe", Url = "https://downloads.example/launcher/addons/InviteMe.zip", Description = "Automatic sending of inv to the player who writes inv in the whisp.", IsCoreFile = false},
            new Addon() { Name = "DisplayFixNorreZo", Url = "https://downloads.example/launcher/addons/DisplayFixNorreZo.zip", Description = "Fix Show item and texture.", IsCoreFile = false},
            new Addon() { Name = "ItemRack", Url = "https://downloads.example/launcher/addons/ItemRack.zip", Description = @"An alternative to Outfitter, this Addon allows you to create named sets of Gear and then switch to them on the fly by Hotkey or Menu Option.", IsCoreFile = false},
            new Addon() { Name = "XPerl", Url = "https://downloads.example/launcher/addons/XPerl.zip", Description = @"This allows you to customize Player Group Raid and Pet Frames. Color Code Range Indicators Target Target of Target Pet Target and tons of other neat stuff. Get this Addon Just Get it.", IsCoreFile = false},
            new Addon() { Name = "ArcHUD2", Url = "https://downloads.example/launcher/addons/ArcHUD2.zip", Description = @"Places semi-circles in the center of your screen where you can see your hp, mana and cast bar.", IsCoreFile = false},
            new Addon() { Name = "eCastingBar", Url = "https://downloads.example/launcher/addons/eCastingBar.zip", Description = @"Provides an enemy Cast bar for your Target with detailed info.", IsCoreFile = false},
            new Addon() { Name = "DamageMeters", Url = "https://downloads.example/launcher/addons/DamageMeters.zip", Description = @"As it sounds, this is another Damage Meter. This is an older Addon that may be more compatible with TBC.", IsCoreFile = false},
            new Addon() { Name = "DrDamage", Url = "https://downloads.example/launcher/addons/DrDamage.zip", Description = @"Adds an average Damage or Healing number to your Action Bar Buttons that indicates the effectiveness of the skill. These numbers are generated based on your combat log and so your Gear, Talents and Skill Ranks are taken into account. Very useful.", IsCoreFile = false},
            new Addon() { Name = "QuestHelper", Url = "https://downloads.example/launcher/addons/QuestHelper.zip", Description = @"This adds a detailed Quest Tracker, Mini-map Waypoints and Kill Zones to complete objectives. The functionality is much like what Blizzard developed several expansions later. Very Useful.", IsCoreFile = false},
			new Addon() { Name = "Afflicted", Url = "https://downloads.example/launcher/addons/Afflicted.zip", Description = "An addon that shows enemy CDs such as silence, kick, pummel, etc. More in the picture..", IsCoreFile = false},
			new Addon() { Name = "Quartz", Url = "https://downloads.example/launcher/addons/quartz.zip", Description = "Player castbar, target castbar, focus castbar, ... MS when casting ... command /quartz.", IsCoreFile = false},
			new Addon() { Name = "Recount", Url = "https://downloads.example/launcher/addons/Recount.zip", Description = "Recount, an addon that records DMG, HEAL, DPS, etc... Both of individuals and of the whole raid, this addon is for pvE. The command /recount show.", IsCoreFile = false},
            new Addon() { Name = "Gladdy", Url = "https://downloads.example/launcher/addons/Gladdy.zip", Description = "Modified gladius to 2.4.3 (originally wotlk addon) which has all functions from wotlk, complete arena frames + PvP trinket track, CC effects and DR. Command /gladdy gui.", IsCoreFile = false},
			new Addon() { Name = "ArenaCalculator", Url = "https://downloads.example/launcher/addons/ArenaCalculator.zip", Description = "It shows how many arena points you get for your rating + arena calculator directly in the game. You enter a rating and the addon calculates how many points you will get, or you enter the number of points and the addon calculates how many ratings you need..", IsCoreFile = false},
			new Addon() { Name = "Chatter", Url = "https://downloads.example/launcher/addons/Chatter.zip", Description = " Chat Interface replacement. Customize Size, Layout and Channel display. Color code message types for easy reading. Configure flashing notifications of important text. This is an old favorite of mine.", IsCoreFile = false},
			new Addon() { Name = "SW_Stats", Url = "https://downloads.example/launcher/addons/SW_Stats.zip", Description = "Yet another Damage Meter. This one fell by the wayside because Recount was newer and being updated more regularly. Still a respectable Damage Meter however.", IsCoreFile = false},
			new Addon() { Name = "ArenaPointyPsycho", Url = "https://downloads.example/launcher/addons/ArenaPointyPsycho.zip", Description = "It shows how many arena points you get for your rating + arena calculator directly in the game. You enter a rating and the addon calculates how many points you will get, or you enter the number of points and the addon calculates how many ratings you need.", IsCoreFile = false},
			new Addon() { Name = "RaidRoll", Url = "https://downloads.example/launcher/addons/RaidRoll.zip", Description = "Raid Roll is an addon that can be used to perform a raid roll. A raid roll lists all players with an ID beside their name.", IsCoreFile = false},
			new Addon() { Name = "Cartographer", Url = "https://downloads.example/launcher/addons/Cartographer.zip", Description = @"Cartographer is a modular, lightweight, and efficient framework for manipulation of the world map.", IsCoreFile = false},
            new Addon() { Name = "Bartender 4", Url = "https://downloads.example/launcher/addons/Bartender4.zip", Description = @"Probably the most solid Action Bar replacement for TBC. Completely movable resizable and with it’s own hotkeys separate from the Blizzard Action Bars.", IsCoreFile = false},
            new Addon() { Name = "Move Anything", Url = "https://downloads.example/launcher/addons/MoveAnything.zip", Description = @"Unlocks the Mini Map NPC Quest and Talk Windows Auction House Chat Combo Point and Energy Bars. Almost every UI Window can be unlocked and moved with this Addon.", IsCoreFile = false}
        };

        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards any edits, because settings are written only by ButtonSave_Click.
            Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The speed text is checked before anything is saved, so an invalid value leaves every
            // stored setting untouched. Pasted text skips the PreviewTextInput filter, which this
            // parse still catches.
            if (!double.TryParse(SpeedValue.Text, out double speedValue))
            {
                MessageBox.Show("The download speed limit must be a number!", "Speed limit error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // GetValueOrDefault maps an indeterminate check box to false.
            Properties.Settings.Default.IsAutoLogin = Autologin.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Login = Login.Text;
            Properties.Settings.Default.Password = Password.Password;
            Properties.Settings.Default.ProgressBarType = ProgressType.SelectedIndex;
            Properties.Settings.Default.GameFolder = Folder.Text;
            // The limit is stored in bytes: the unit index picks the power of 1024. For example 5
            // with index 0 gives 5 × 1024 = 5120, and with index 1 gives 5 × 1048576 = 5242880.
            // The cast truncates any fraction.
            Properties.Settings.Default.DownloadSpeedLimit = (long)(speedValue * Math.Pow(1024, SpeedType.SelectedIndex + 1));
            // Save persists the user-scoped settings; without it the values last only for this
            // run.
            Properties.Settings.Default.Save();

            // When the owner reports downloads in progress, its byte counters are zeroed and its
            // stopwatch restarted, so its measurement starts fresh from the moment the new limit
            // was saved.
            if (Owner is MainWindow mainWindow && mainWindow.AnyDownloads)
            {
                mainWindow.CurrentBytes = 0;
                mainWindow.CurrentFileBytes = 0;
                mainWindow.StopWatch.Stop();
                // Reset followed by Start, not Restart, gives the same effect: elapsed time goes
                // back to zero and timing resumes.
                mainWindow.StopWatch.Reset();
                mainWindow.StopWatch.Start();
            }
                
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Login.Text = Properties.Settings.Default.Login;
            Password.Password = Properties.Settings.Default.Password;
            Autologin.IsChecked = Properties.Settings.Default.IsAutoLogin;
            ProgressType.SelectedIndex = Properties.Settings.Default.ProgressBarType;
            Folder.Text = Properties.Settings.Default.GameFolder;
            // DetectSize turns the stored byte count back into text and reports a unit index
            // through type. That index is used directly as SpeedType.SelectedIndex, so it must
            // follow the same 1024-power scheme as ButtonSave_Click.
            SpeedValue.Text = Updater.DetectSize(Properties.Settings.Default.DownloadSpeedLimit, out int type);
            SpeedType.SelectedIndex = type;
            // Binds the list first; DetectInstalledAddons then sets each entry's flags from disk
            // and rebinds it again.
            RefreshAddonsList_Click(null, null);
            DetectInstalledAddons();
        }    

        private async void DownloadHDPatch_Click(object sender, RoutedEventArgs e)
        {
            // Without a MainWindow owner there is no progress UI to drive, so nothing is
            // downloaded.
            if (!(Owner is MainWindow mainWindow)) return;

            string gameFolder = Properties.Settings.Default.GameFolder;
            // The folder is read from saved settings, not from the Folder text box, so an unsaved
            // folder change is not used here.
            string dataFolder = Path.Combine(gameFolder, "data");

            // Dict of name + Url HD files
            Dictionary<string, string> patchFiles = new Dictionary<string, string>
            {
                { "patch-3.MPQ", "https://downloads.example/launcher/patch-3.MPQ" },
                { "patch-4.MPQ", "https://downloads.example/launcher/patch-4.MPQ" },
                { "patch-5.MPQ", "https://downloads.example/launcher/patch-5.MPQ" }
            };

            // Any failure in the HEAD requests, the downloads or the file access ends up in the
            // single catch below. Files already finished stay on disk.
            try
            {
                // Creating a data folder if it doesn't exist
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                mainWindow.btn_play.IsEnabled = false;
                mainWindow.btn_play.Opacity = 0.5;
                mainWindow.DownloadBar.Visibility = Visibility.Visible;
                mainWindow.progress.Value = 0;
                mainWindow.progress_file.Value = 0;
                mainWindow.labelmsg.Content = "Downloading HD Patches...";
                mainWindow.labelprogress.Content = "";
                // totalBytes is filled by the HEAD pass before any download starts, so the overall
                // percentage has a fixed denominator. WebResponse.ContentLength is -1 when the
                // server sends no length, which lowers that sum.
                long totalBytes = 0;
                long totalReceived = 0;
                // One stopwatch covers all files, so the speed shown is an average since the first
                // download began, not the current rate.
                Stopwatch stopwatch = Stopwatch.StartNew();

                using (var client = new System.Net.WebClient())
                {
                    int totalFiles = patchFiles.Count;
                    int currentFileIndex = 1;
                    // doneBytes holds the on-disk size of files already completed; the progress
                    // handler adds the current file's received bytes to it.
                    long doneBytes = 0;

                    foreach (var patch in patchFiles)
                    {
                        System.Net.WebRequest request = System.Net.WebRequest.Create(patch.Value);
                        request.Method = "HEAD";
                        // Each HEAD response is disposed inside the loop so its connection is
                        // released before the next request.
                        using (System.Net.WebResponse response = await request.GetResponseAsync())
                        {
                            totalBytes += response.ContentLength;
                        }
                    }

                    foreach (var patch in patchFiles)
                    {
                        string destinationPath = Path.Combine(dataFolder, patch.Key);

                        client.DownloadProgressChanged += (s, ev) =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Example: with files of 100 MB, 200 MB and 300 MB (600 MB in
                                // total), 50 MB into the second file doneBytes is 100 MB and
                                // totalReceived is 150 MB. The overall bar shows 25% and the file
                                // bar 25%.
                                totalReceived = doneBytes + ev.BytesReceived;
                                double percentage = (double)totalReceived / totalBytes * 100;
                                double fileProgress = (double)ev.BytesReceived / ev.TotalBytesToReceive * 100;

                                double elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
                                // The speed is in MiB per second over the total elapsed time.
                                // Example: 150 MiB after 60 s gives 2.50 MB/s. The remaining time
                                // converts it back to bytes per second: 450 MiB left at 2.5 MiB/s
                                // is 180 s, shown as 03:00.
                                double speed = totalReceived / (1024.0 * 1024.0) / elapsedSeconds;
                                double timeRemaining = (totalBytes - totalReceived) / (speed * 1024.0 * 1024.0);

                                mainWindow.progress.Value = Math.Round(percentage);
                                mainWindow.progress_file.Value = Math.Round(fileProgress);
                                mainWindow.labelprogress.Content =
                                    $"Downloading HD Patch {currentFileIndex}/{totalFiles} - " +
                                    $"{Math.Round(fileProgress)}% ({ev.BytesReceived / (1024.0 * 1024.0):0.0}MB / {ev.TotalBytesToReceive / (1024.0 * 1024.0):0.0}MB) - " +
                                    $"{speed:0.00}MB/s - Time Remaining: {TimeSpan.FromSeconds(timeRemaining):mm\\:ss}";
                            });
                        };

                        // Awaiting each file keeps the downloads one after another on the one
                        // WebClient; it cannot run two downloads at once.
                        await client.DownloadFileTaskAsync(new Uri(patch.Value), destinationPath);
                        // The size is taken from the written file, not from the HEAD length, so
                        // the overall figure follows what actually arrived on disk.
                        doneBytes += new FileInfo(destinationPath).Length;
                        currentFileIndex++;
                    }
                }

                stopwatch.Stop();
                mainWindow.labelmsg.Content = "HD Patches downloaded successfully!";
                // Minutes and Seconds are the TimeSpan components, not totals; a run of 1 h 2 m 5
                // s reads as 2m 5s.
                mainWindow.labelprogress.Content = $"Download completed in {stopwatch.Elapsed.Minutes}m {stopwatch.Elapsed.Seconds}s";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error downloading HD Patches: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The finally block restores the owner's controls on success and on failure alike.
                // labelmsg is not cleared, so the success text or the downloading message stays
                // visible.
                mainWindow.btn_play.IsEnabled = true;
                mainWindow.btn_play.Opacity = 1;
                mainWindow.DownloadBar.Visibility = Visibility.Hidden;
                mainWindow.progress.Value = 0;
                mainWindow.progress_file.Value = 0;
                mainWindow.labelprogress.Content = "";
            }
        }

        private void DeleteHDPatch_Click(object sender, RoutedEventArgs e)
        {
            string gameFolder = Properties.Settings.Default.GameFolder;
            string dataFolder = Path.Combine(gameFolder, "data");

            // These names must match the keys in DownloadHDPatch_Click, or files it downloads will
            // not be removed here.
            string[] patchFiles = new string[] { "patch-3.MPQ", "patch-4.MPQ", "patch-5.MPQ" };

            try
            {
                int deletedCount = 0;

                foreach (string patchFile in patchFiles)
                {
                    string filePath = Path.Combine(dataFolder, patchFile);

                    // Missing files are skipped, so deleting twice raises no error; the second run
                    // just reports that nothing was found.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        deletedCount++;
                    }
                }

                // The success message appears if at least one of the three files was removed, even
                // when the others were absent.
                if (deletedCount > 0)
                {
                    MessageBox.Show("HD Patches have been deleted successfully!", "Deletion Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("No HD Patches found to delete!", "Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error deleting HD Patches: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder picker, since WPF has no built-in one. Starting at
            // MyComputer lets the user choose any drive.
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "Select the folder with the game client",
                RootFolder = Environment.SpecialFolder.MyComputer,
                ShowNewFolderButton = false
            };

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // A folder is accepted only if it directly contains the executable named here;
            // subfolders are not searched. The choice fills the text box only and takes effect on
            // Save.
            if (File.Exists(Path.Combine(dialog.SelectedPath, "Wow.exe")))
            {
                Folder.Text = dialog.SelectedPath;
            }
            else
            {
                MessageBox.Show("The file \"Wow.exe\" was not found!\nPlease select the correct folder with the game!", "Folder selection error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ResetPath_Click(object sender, RoutedEventArgs e)
        {
            // This placeholder text is written to GameFolder on the next Save like any path, and
            // Path.Combine in the other handlers then treats it as a relative folder name.
            Folder.Text = "Not specified";
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes proceeds; No, Cancel and closing the dialog all leave the files alone.
            if (MessageBox.Show("Are you sure you want to delete all downloaded server files?", "Deletion confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (Owner is MainWindow mainWindow)
                {
                    // The actual deletion is done by the owner window; with no MainWindow owner
                    // the confirmation has no effect.
                    mainWindow.DeletePatches();
                }
            }
        }

        private void RefreshAddonsList_Click(object sender, RoutedEventArgs e)
        {
            // List<Addon> sends no collection change notices, so clearing and reassigning
            // ItemsSource makes the list control re-read and redraw every entry.
            AddonsList.ItemsSource = null;
            AddonsList.ItemsSource = availableAddons;
        }

        private async void DownloadAddons_Click(object sender, RoutedEventArgs e)
        {
            if (!(Owner is MainWindow mainWindow)) return;

            // Entries that are both selected and installed are left out, so ticking an installed
            // addon never downloads it again.
            var selectedAddons = availableAddons.Where(a => a.IsSelected && !a.IsInstalled).ToList();

            if (!selectedAddons.Any())
            {
                mainWindow.labelmsg.Content = "No new addons selected for download.";
                return;
            }

            // The AddOns folder is created up front even if every selected addon is a core file.
            string addonsFolderPath = Path.Combine(Properties.Settings.Default.GameFolder, "Interface", "AddOns");
            if (!Directory.Exists(addonsFolderPath))
            {
                Directory.CreateDirectory(addonsFolderPath);
            }

            mainWindow.btn_play.IsEnabled = false;
            mainWindow.btn_play.Opacity = 0.5;
            mainWindow.DownloadBar.Visibility = Visibility.Visible;
            mainWindow.progress.Value = 0;
            mainWindow.labelmsg.Content = $"Downloading {selectedAddons.Count} Addon(s)...";
            int totalAddons = selectedAddons.Count;
            int currentIndex = 0;
            
            try
            {
                foreach (var addon in selectedAddons)
                {
                    // Core-file addons unpack into the game folder root; the others go into
                    // Interface\AddOns.
                    string destinationFolder = addon.IsCoreFile ? Properties.Settings.Default.GameFolder : addonsFolderPath;
                    Directory.CreateDirectory(destinationFolder);

                    // The temporary archive is named after the display Name, which may contain
                    // spaces, and sits inside the destination folder until extraction removes it.
                    string destinationZip = Path.Combine(destinationFolder, addon.Name + ".zip");
                    mainWindow.labelprogress.Content = $"Downloading {addon.Name} ({currentIndex + 1}/{totalAddons})...";
                    using (var client = new System.Net.WebClient())
                    {
                        client.DownloadProgressChanged += (s, ev) =>
                        {
                            // ProgressPercentage is per file, so the bar restarts from 0 for each
                            // addon; overall position shows only in the n/total label text.
                            mainWindow.progress.Value = ev.ProgressPercentage;
                        };

                        await client.DownloadFileTaskAsync(new Uri(addon.Url), destinationZip);
                    }

                    // ExtractToDirectory throws if any file in the archive already exists in the
                    // destination. That ends the whole loop in the catch and leaves the downloaded
                    // archive on disk.
                    System.IO.Compression.ZipFile.ExtractToDirectory(destinationZip, destinationFolder);
                    File.Delete(destinationZip);

                    // Flags are set per addon as it completes, so after a mid-list failure the
                    // earlier addons stay marked installed and the later ones are not tried.
                    addon.IsInstalled = true;
                    addon.IsSelected = true;
                    currentIndex++;
                }

                mainWindow.labelmsg.Content = "All selected addons have been downloaded and applied!";
                mainWindow.labelprogress.Content = "Download complete.";
                mainWindow.progress.Value = 100;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error downloading addons: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                mainWindow.btn_play.IsEnabled = true;
                mainWindow.btn_play.Opacity = 1;
                mainWindow.DownloadBar.Visibility = Visibility.Hidden;
                mainWindow.progress.Value = 0;
                mainWindow.labelprogress.Content = "";
            }

            // Runs after the finally block on success and on failure, so the list shows whichever
            // addons were marked installed before any error.
            RefreshAddonsList_Click(null, null);
        }

        /// <summary>
        /// A synchronous single-addon install. Unlike DownloadAddons_Click it first removes an
        /// existing folder for the addon and reports each failure with its own message, returning
        /// before the addon is marked installed.
        /// </summary>
        private void DownloadAddon(Addon addon)
        {
            string addonsFolder = Path.Combine(Properties.Settings.Default.GameFolder, "Interface", "AddOns");

            if (!Directory.Exists(addonsFolder))
            {
                Directory.CreateDirectory(addonsFolder);
                System.Windows.MessageBox.Show("Folders AddOns is created: " + addonsFolder, "folders created", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            string destinationFolder;
            if (addon.IsCoreFile)
            {
                destinationFolder = Properties.Settings.Default.GameFolder;
            }
            else
            {
                destinationFolder = addonsFolder;
            }

            Directory.CreateDirectory(destinationFolder);

            string destinationZip = Path.Combine(destinationFolder, addon.Name + ".zip");

            if (!addon.IsCoreFile)
            {
                // The old folder name is the Url's file name without extension; for example a Url
                // ending in Foo.zip gives Foo. Core-file addons skip this step because their
                // content sits in the game folder root.
                string oldAddonFolder = Path.Combine(destinationFolder, Path.GetFileNameWithoutExtension(addon.Url));
                if (Directory.Exists(oldAddonFolder))
                {
                    try
                    {
                        Directory.Delete(oldAddonFolder, true);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Failed to delete old addon " + addon.Name + ": " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    // DownloadFile blocks the UI thread until the archive has fully arrived.
                    client.DownloadFile(new Uri(addon.Url), destinationZip);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Download error " + addon.Name + ": " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(destinationZip, destinationFolder);
                File.Delete(destinationZip);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unpacking error " + addon.Name + ": " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            addon.IsInstalled = true;
            addon.IsSelected = true;
            // Saving settings here stores nothing specific to the addon; installed state is
            // derived from folders by DetectInstalledAddons, not kept in settings.
            Properties.Settings.Default.Save();

            MessageBox.Show(addon.Name + " successfully downloaded and applied!", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void DetectInstalledAddons()
        {
            // Installed state is read only from the file system: an addon counts as installed when
            // a folder named after its Url's file name exists.
            string addonsFolder = Path.Combine(Properties.Settings.Default.GameFolder, "Interface", "AddOns");
            if (Directory.Exists(addonsFolder))
            {
                foreach (var addon in availableAddons)
                {
                    // Core-file addons are looked for in the game folder root and the rest in
                    // AddOns; selection is set to match, so installed entries appear ticked.
                    if (Directory.Exists(Path.Combine(addon.IsCoreFile ? Properties.Settings.Default.GameFolder : addonsFolder, Path.GetFileNameWithoutExtension(addon.Url))))
                    {
                        addon.IsInstalled = true;
                        addon.IsSelected = true;
                    }
                    else
                    {
                        addon.IsInstalled = false;
                        addon.IsSelected = false;
                    }
                }
            }
            else
            {
                // When AddOns does not exist, every entry, core files included, is marked not
                // installed without checking the game folder.
                foreach (var addon in availableAddons)
                {
                    addon.IsInstalled = false;
                    addon.IsSelected = false;
                }
            }
            // Rebinding is needed because the list may already have been bound before these flags
            // changed.
            RefreshAddonsList_Click(null, null);
        }

        private void SpeedValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the typed input, so keystrokes other than digits never reach
            // the box; a decimal point is rejected too.
            e.Handled = !IsTextAllowed(e.Text);
        }
        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than digits, so text is allowed only
            // when that match fails. An empty string has no match and is allowed.
            var regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
    }
}
