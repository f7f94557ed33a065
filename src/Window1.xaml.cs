/*
 * Drives the main window of a tool that watches a list of input folders, feeds an output folder
 * and can run scheduled backups. Window_Loaded pulls settings from the current user's registry
 * into the controls, and WriteSettings pushes them back on every start, stop and close.
 * ConditionallyInitializeUIState recomputes which controls are enabled whenever the folder list or
 * output path changes. The start/stop button validates folders, emails and backup options,
 * snapshots the controls into an InMemoryData through LoadUsersInput and passes it to mainEngine,
 * while a half-second timer blinks the title and refreshes the last-backup labels. Events from
 * other threads are marshalled onto the dispatcher, and hiding the window shows a tray icon that
 * restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using System.ComponentModel;

namespace RalveLix
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
        /// <summary>
        /// The two blink strings differ only in which side of the title a single space sits on.
        /// TitleUpdateTimer_Tick swaps between them, so the title visibly shifts while watching is
        /// on.
        /// </summary>
        static string TitleString = "www.photo-organizer.example - Version " + StaticUtil.ASSEMBLY_VERSION;
        static string blink1 = " " + TitleString;
        static string blink2 = TitleString + " ";

        /// <summary>
        /// Created with the window, initialised in Window_Loaded, started and stopped from the
        /// start/stop button, and disposed in Window1_Closing.
        /// </summary>
        GARSALINMainEngine mainEngine = new GARSALINMainEngine();
        /// <summary>
        /// Set to true by the shutdown event so that the close triggered by Application.Shutdown
        /// skips the confirmation prompt in Window1_Closing.
        /// </summary>
        public bool SuppressPrompt = false;

        /// <summary>
        /// Decides which branch btnStartStop_Click takes: false means the click starts watching,
        /// true means it asks to stop.
        /// </summary>
        bool running;
        /// <summary>
        /// Created in Window_Loaded but started only when watching begins; StopEverything stops it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer TitleUpdateTimer;
		/// <summary>
		/// Reset to 1 each time watching starts.
		/// </summary>
		public int TimeSpanFactor;		
        /// <summary>
        /// Disposed and set to null in Window1_Closing, which is why ShowTrayIcon and button1_Click
        /// check for null before touching it.
        /// </summary>
        System.Windows.Forms.NotifyIcon m_notifyIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// Last window state seen by OnStateChanged, reapplied when the tray icon is clicked;
        /// starts as Normal.
        /// </summary>
        private WindowState m_storedWindowState = WindowState.Normal;
        /// <summary>
        /// Copied into the status label by StatusUpdateTimer_Tick.
        /// </summary>
        public string StatusToUpdate;

		public Window1()
		{
			InitializeComponent();

            // Allows minimising only, so the window cannot be resized or maximised by the user.
            this.ResizeMode = ResizeMode.CanMinimize;
			// The status bar and update job raise these static events, possibly from worker
			// threads, so each handler below marshals onto the dispatcher before touching
			// controls.
			StatusBarMsg.StatusChanged += new EventHandler<ProgressChangedArgs>(StatusBarMsg_StatusChanged);            
            AutoUpdateJob.ShutdownEvent += new EventHandler<EventArgs>(AutoUpdateJob_ShutdownEvent);                  
            AutoUpdateJob.ShowUpdateAvailableEvent += new EventHandler<EventArgs>(AutoUpdateJob_ShowUpdateAvailableEvent);
            ((INotifyCollectionChanged)lstFolders.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(Window1_CollectionChanged);
            // Both adding or removing input folders and editing the output path rerun the
            // enable/disable rules in ConditionallyInitializeUIState.
            outputFolder.TextChanged += new TextChangedEventHandler(OutputFolder_TextChanged);                       
                        
            // Shown as a balloon by button1_Click when the window is hidden to the tray.
            m_notifyIcon.BalloonTipText =  "garsaLin is minimized to system tray and monitoring input folders for new photos.";
            m_notifyIcon.BalloonTipTitle = "garsaLin";
            m_notifyIcon.Text = m_notifyIcon.BalloonTipTitle;

            // set the icon for the System Tray        
            object icon = Properties.Resources.ResourceManager.GetObject("icon");
            // The resource must be a System.Drawing.Icon; any other type makes this cast throw
            // inside the constructor.
            m_notifyIcon.Icon = (System.Drawing.Icon)icon;                                    
            m_notifyIcon.Click += new System.EventHandler(m_notifyIcon_Click);
            running = false;

            // Stays hidden until the update job raises ShowUpdateAvailableEvent.
            this.UpdateAvailable.Visibility = System.Windows.Visibility.Hidden;
		}
        
        private void AutoUpdateJob_ShowUpdateAvailableEvent(object sender, EventArgs e)
        {
            // Invoke is synchronous, so the raising thread waits until the notice is visible.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    this.UpdateAvailable.Visibility = System.Windows.Visibility.Visible;
                }
                ));
        }

        void AutoUpdateJob_ShutdownEvent(object sender, EventArgs e)
        {    
            // Set before Shutdown so that Window1_Closing sees it and does not ask the user to
            // confirm. NotifyUserIfAnUpdateAvailable also calls this handler directly on the UI
            // thread, where Invoke runs the delegate at once.
            SuppressPrompt = true;           
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
            delegate()
            {
                Application.Current.Shutdown();
            }
            ));
        }
        
        void StatusBarMsg_StatusChanged(object sender, ProgressChangedArgs e)
        {
            // On the UI thread the label is set directly; Invoke from that thread would also work
            // but is not needed.
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Status.Content = e.Progress;
            }
            else
            {
                try
                {
                    // Any exception from the marshalled call is swallowed, so the thread that
                    // raised the status change never sees a failure from the label update.
                    this.Dispatcher.Invoke(new Action(() => Status.Content = e.Progress), DispatcherPriority.Normal);                    
                }
                catch (Exception )
                { 
                }
            }
        }

		private void OutputFolder_TextChanged(object sender, TextChangedEventArgs e)
		{
			ConditionallyInitializeUIState();
		}

		private void Window1_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			ConditionallyInitializeUIState();
		}        
        
        public static string _del_GetCurrentVersion()                
        {
            // Returns the file version stamped on the executing assembly's file on disk, not the
            // assembly version used in TitleString.
            Assembly assem = Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assem.Location);
            return fvi.FileVersion;
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // Records every state change, including Minimized, so a tray click brings back exactly
            // the last state.
            m_storedWindowState = WindowState;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The tray icon is visible exactly while the window is hidden.
            ShowTrayIcon(!IsVisible);
        }

        private void ShowTrayIcon(bool show)
        {
            if (m_notifyIcon != null)
                m_notifyIcon.Visible = show;
        }

        private void m_notifyIcon_Click(object sender, EventArgs e)
        {          
            // Show must come first; setting WindowState on a hidden window would not bring it back
            // on screen.
            this.Show();
            WindowState = m_storedWindowState;                   
        }

        /// <summary>
        /// Recomputes the enabled state of dependent controls from the current folder list, output
        /// path, button label and backup check boxes. For example, with one input folder and an
        /// empty output path, output and browse are enabled, Remove follows the list selection, and
        /// Emails, auto-tag and start stay disabled until an output path is typed.
        /// </summary>
        void ConditionallyInitializeUIState()
        {
            if (lstFolders.Items.Count > 0)
            {
                if (lstFolders.SelectedItems.Count > 0)
                {
                    btnRemove.IsEnabled = true;
                }
                else
                {
                    btnRemove.IsEnabled = false;
                }
                outputFolder.IsEnabled = true;
                btnBrowse.IsEnabled = true;
            }
            else
            {
                btnRemove.IsEnabled = false;
                outputFolder.IsEnabled = false;
                btnBrowse.IsEnabled = false;
            }


            // Watching can only be started when there is at least one input folder and a non-empty
            // output path.
            if (!string.IsNullOrEmpty(outputFolder.Text) && lstFolders.Items.Count > 0)
            {
                Emails.IsEnabled = true;
                ShouldAutoTag.IsEnabled = true;
                btnStartStop.IsEnabled = true;
            }
            else
            {
                Emails.IsEnabled = false;
                ShouldAutoTag.IsEnabled = false;
                btnStartStop.IsEnabled = false;
            }

            // Relies on the exact label text set by UpdateStartButton; changing that text there
            // without changing it here would leave Hide permanently disabled.
            if (btnStartStop.Content.ToString() == "|| Stop")
            {
                btnHide.IsEnabled = true;
            }
            else
            {
                btnHide.IsEnabled = false;
            }

            // Enable backup things
            if (EnableBackup.IsChecked == true)
            {
                BackupPanel.IsEnabled = true;
            } else {
                BackupPanel.IsEnabled = false;
            }

            // IsChecked is a nullable bool, so comparing with true treats an indeterminate check
            // box as unchecked.
            if (DefaultBackup.IsChecked == true) // Default 
            {
                OtherBackupTextBox.IsEnabled = false;
            } else {
                OtherBackupTextBox.IsEnabled = true;
            }

            // Keeps the default backup source equal to the output folder every time the rules run,
            // which is what WriteSettings then stores as DefaultBackupPath.
            DefaultBackupSource.Text = outputFolder.Text;

            if (DestinationOneFile.IsChecked == true)
            {   
                BackupDestinationOne.IsEnabled = true;
                ButtonBackupOnePick.IsEnabled = true;
            }
            else
            {   
                BackupDestinationOne.IsEnabled = false;
                ButtonBackupOnePick.IsEnabled = false;
            }
            
            if (DestinationTwoFile.IsChecked == true)
            {
                BackupDestinationTwo.IsEnabled = true;
                ButtonBackupTwoPick.IsEnabled = true;
            }
            else
            {    
                BackupDestinationTwo.IsEnabled = false;
                ButtonBackupTwoPick.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reads the AutoUpdate setting, asks AutoUpdateJob whether a newer version exists and, if
        /// so, offers to open the product web page. Accepting opens it in the default browser and
        /// shuts the application down without the close prompt.
        /// </summary>
        private void NotifyUserIfAnUpdateAvailable()
        {
            bool isUpdateDisabled = false;
            CRegistry registry = new CRegistry();
            registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            registry.SubKey = "Software\\garsaLin\\Settings\\";
            // A missing or empty AutoUpdate value leaves the check on, and "False", stored when
            // the user turned automatic update off, turns it off. bool.Parse accepts only
            // "True" or "False" in any case and throws otherwise. Window_Loaded catches that, and
            // any other failure here, and simply skips the check.
            if (!string.IsNullOrEmpty(registry.Read("AutoUpdate")))
            {
                isUpdateDisabled = !bool.Parse(registry.Read("AutoUpdate"));
            }

            if (isUpdateDisabled)
            {
                return;
            }

            StaticUtil.SendLog("Checking for updates.");

            bool connectionIssue = true;
            // The returned bool alone decides whether to continue; false ends the method silently.
            if (!AutoUpdateJob.IfUpdateAvailable(null, AutoUpdateJob.CheckForUpdateURL, ref connectionIssue)) return;

            StaticUtil.SendLog("Newer version is available.");

            MessageBoxResult result = MessageBox.Show("Newer version is available. We strongly recommended to download latest version. Proceed to www.photo-organizer.example ?",
                GlobalCache.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                ProcessStartInfo sInfo = new ProcessStartInfo("http://www.photo-organizer.example");
                Process.Start(sInfo);

                // Reuses the shutdown handler so SuppressPrompt is set before the window starts
                // closing.
                AutoUpdateJob_ShutdownEvent(this, null);
            }
            else
            {
                StaticUtil.SendLog("User do not want to download now.");

            }
        }

		/// <summary>
		/// Runs once when the window loads. The order matters: the update check runs first with all
		/// errors ignored, the desktop folders are registered before ReadSettings so a first run
		/// sees them, and settings are loaded before the UI rules and engine Init. Command-line
		/// arguments are handled last.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
                  NotifyUserIfAnUpdateAvailable();
            }
            catch
            {
            }            
            
            // Started here and stopped in Window1_Closing, where the elapsed time is logged as the
            // run length.
            GlobalCache.stopWatch.Start();
            // Must precede ReadSettings; on a first run it writes ScanPaths and OutputPath into
            // the registry so they are loaded straight into the controls.
            CreateGarsaLinTrialFolder();

            ReadSettings();
			
			ConditionallyInitializeUIState();
            mainEngine.Init();
            // Created here but not started; btnStartStop_Click starts it when watching begins.
            TitleUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            TitleUpdateTimer.Interval = TimeSpan.FromMilliseconds(GlobalCache.HALF_SECOND);
            TitleUpdateTimer.Tick += new EventHandler(TitleUpdateTimer_Tick);
            // The title must start as one of the two blink strings, or the tick handler's
            // comparisons would never match and the title would not change.
            Title = blink1;

            // Subscribed only after loading, so closing before this point skips the confirmation,
            // settings save and cleanup.
            this.Closing += new CancelEventHandler(Window1_Closing);

            // args[0] is the executable path, so args[1] is the first real argument; it is
            // compared case-insensitively.
            string[] args = Environment.GetCommandLineArgs();
            GlobalCache globalCache = new GlobalCache();
			if (args.Length > 1)
			{							
				if (args[1].ToLower() == "start")
				{
                    try
                    {
                        // Deletes a leftover UpdateModule.exe in the current working directory
                        // before auto-starting.
                        if (File.Exists("UpdateModule.exe"))
                        {
                            File.Delete("UpdateModule.exe");
                        }
                        // A null sender makes btnStartStop_Click skip the start confirmation
                        // dialog, so a command-line start needs no user input.
                        btnStartStop_Click(null, null);
                    }
                    catch(Exception excep)
                    {
                        StaticUtil.LogException("Can't auto start", excep);
                    }
                }

                if (args[1].ToLower() == "version")
                {
                    try
                    {
                        // Written relative to the current working directory; the time uses the
                        // current culture's default format.
                        File.WriteAllText("garsaLinVersion.txt", string.Format("Version={0};LastUpdate={1}", StaticUtil.ASSEMBLY_VERSION, DateTime.Now));
                    }
                    catch(Exception excep)
                    {
                        StaticUtil.LogException("Can't dump version", excep);
                    }
                    finally
                    {
                     // In finally, so the application is told to exit whether or not the version
                     // file was written.
                     Application.Current.Shutdown();   
                    }
                }
			}
          
			// The block is empty, so only the StatusBarMsg constructor and its Dispose run here.
			using (StatusBarMsg displayMsg = new StatusBarMsg(true))
			{
			}
        }


        /// <summary>
        /// Creates two working folders on the desktop when they are missing. A newly created source
        /// folder is appended to the stored ScanPaths, and a newly created destination becomes
        /// OutputPath only when none is stored yet. Each folder has its own try, so a failure with
        /// one is logged and does not stop the other.
        /// </summary>
        private void CreateGarsaLinTrialFolder()
        {
            string sourceFolderName = "GarsaLin Source";
            string destinationFolderName = "GarsaLin Destination";

            string garsaLinSourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), sourceFolderName);
            string tagEZdestinationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), destinationFolderName);

            if (Directory.Exists(garsaLinSourceFolder) == false)
            {
                try
                {                    
                    Directory.CreateDirectory(garsaLinSourceFolder);

                    // Add to list of scan path 
                    CRegistry registry = new CRegistry();
                    registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
                    registry.SubKey = "Software\\garsaLin\\Settings\\";
                    // RemoveEmptyEntries drops blanks, so a stored value of "C:\A,,C:\B" yields
                    // two paths before the desktop folder is appended.
                    List<string> allScanPaths = new List<string>(registry.Read("ScanPaths").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    // Windows paths are case-insensitive, so the duplicate check ignores case.
                    if (!allScanPaths.Contains(garsaLinSourceFolder, StringComparer.OrdinalIgnoreCase))
                    {
                        allScanPaths.Add(garsaLinSourceFolder);
                    }

                    string[] scanPaths = allScanPaths.ToArray();
                    registry.Write("ScanPaths", string.Join(",", scanPaths));
                }
                catch (Exception excep)
                {
                    StaticUtil.SendLog("Error creating GarsaLin Source folder : " + excep.Message);
                }
            }

            if (Directory.Exists(tagEZdestinationFolder) == false)
            {
                try
                {
                    Directory.CreateDirectory(tagEZdestinationFolder);

                    CRegistry registry = new CRegistry();
                    registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
                    registry.SubKey = "Software\\garsaLin\\Settings\\";
                    string outputPath = registry.Read("OutputPath");

                    // Only fills an empty OutputPath, so an output folder the user already chose
                    // is kept.
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        registry.Write("OutputPath", tagEZdestinationFolder);
                    }                    
                }
                catch (Exception excep)
                {
                    StaticUtil.SendLog("Error creating GarsaLin Destination: " + excep.Message);
                }
            }
            
        }

		/// <summary>
		/// Asks for confirmation only while the engine is alive and the close was not triggered by
		/// the shutdown event; answering No cancels the close. Otherwise settings are saved before
		/// the engine is stopped and disposed, and the tray icon is hidden, disposed and cleared.
		/// </summary>
		void Window1_Closing(object sender, CancelEventArgs e)
		{
            if (mainEngine.IsAlive())
            {
                if (!SuppressPrompt)
                {
                    MessageBoxResult result = MessageBox.Show("Are you sure you want to stop and close?", GlobalCache.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
			}

			WriteSettings();
            StopEverything();
            mainEngine.Dispose();
            m_notifyIcon.Visible = false;
            m_notifyIcon.Dispose();
            // Cleared so that ShowTrayIcon and button1_Click, which check for null, skip the
            // disposed icon.
            m_notifyIcon = null;
            StaticUtil.SendLog("Shutting down normally.");
            GlobalCache.stopWatch.Stop();

            // Logs the total run time measured since Window_Loaded started the stopwatch.
            StaticUtil.SendLog(string.Format("Ran for : {0}", StaticUtil.ToHumanTimeString(GlobalCache.stopWatch.Elapsed, 3)));            
		}        
                
        public void DeleteStartupFolderShortcuts(string targetExeName)
        {
            // Each file is deleted only if it exists, so calling this with no shortcuts present
            // does nothing.
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            // Both names are removed because CreateStartupFolderShortcut copies to "garsaLin.lnk" or
            // to "tag EZ.lnk", depending on which source shortcut exists.
            if (File.Exists(startupFolder + @"\tag EZ.lnk"))
            {
                File.Delete(startupFolder + @"\tag EZ.lnk");               
            }

            if (File.Exists(startupFolder + @"\garsaLin.lnk"))
            {
                File.Delete(startupFolder + @"\garsaLin.lnk");
            }
        }

        public string GetShortcutTargetFile(string shortcutFilename)
        {
            return string.Empty;
        }

        /// <summary>
        /// Copies a shortcut into the current user's Startup folder, preferring one next to the
        /// executable and falling back to the shared Start Menu one. File.Copy without overwrite
        /// throws if the target exists, which is why btnStartStop_Click deletes both names first;
        /// it also throws if the fallback shortcut is missing, and the caller logs that.
        /// </summary>
        public void CreateStartupFolderShortcut()
        {
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string commonShortCut = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"\Programs\garsaLin\tag EZ.lnk";
            string selfShortCut = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\garsaLin.lnk";

            if (File.Exists(selfShortCut))
            {
                File.Copy(selfShortCut, startupFolder + @"\garsaLin.lnk");
            }
            else
            {
                File.Copy(commonShortCut, startupFolder + @"\tag EZ.lnk");
            }
        }

        void StatusUpdateTimer_Tick(object sender, EventArgs e)
        {            
            // Copies the latest pending status text into the status label on the UI thread.
            Status.Content = StatusToUpdate;            
        }

        /// <summary>
        /// Besides toggling the title every half second, it opens the settings database afresh and
        /// reloads both last-backup times, so the labels pick up backups completed by the engine.
        /// </summary>
        void TitleUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (Title == blink1)
            {
                Title = blink2;
            }
            else if (Title == blink2)
            {
                Title = blink1;
            }

            FileBasedDB settingsDB = new FileBasedDB(GlobalCache.GlobalSettingDB);
            BackupLastTakenOne.Content = settingsDB.Read(GlobalCache.GlobalSettingKeyName_LastBackupOneDone);
            BackupLastTakenTwo.Content = settingsDB.Read(GlobalCache.GlobalSettingKeyName_LastBackupTwoDone);
        }

        /// <summary>
        /// While watching (enable false) it locks the add button, the backup and advanced tabs and
        /// all inputs, but turns Hide on so the window can still go to the tray. When enabling, it
        /// defers to ConditionallyInitializeUIState instead of enabling everything, so dependent
        /// controls follow their usual rules.
        /// </summary>
        private void EnableAllOtherControl(bool enable)
        {
            btnAdd.IsEnabled = enable;            
            
            TabBackupGrid.IsEnabled = enable;
            TabAdvanceGrid.IsEnabled = enable;

            if (enable == false)
            {
                btnRemove.IsEnabled = enable;
                outputFolder.IsEnabled = enable;
                Emails.IsEnabled = enable;
                btnBrowse.IsEnabled = enable;
                ShouldAutoTag.IsEnabled = enable;                
                btnHide.IsEnabled = !enable; // I mean sometime we want user to click on it :)
            }

            if (enable == true)
            {
                ConditionallyInitializeUIState();
            }
        }

        private void UpdateStartButton(bool ifStarted)
        {
            if (ifStarted)
            {
                // This exact text is what ConditionallyInitializeUIState compares against to
                // enable Hide.
                btnStartStop.Content = "|| Stop";                
            }
            else
            {
                btnStartStop.Content = ">> Watch";
            }
        }

        /// <summary>
        /// Builds image-plus-text content for the start button inside a horizontal StackPanel.
        /// </summary>
        private void old_UpdateStartButton(bool ifStarted)
        {
            TextBlock t1 = new TextBlock();
            // Thickness is a struct, so this is a copy; the changes to Left and Top only take
            // effect when it is assigned back to Margin below.
            var thickness = t1.Margin;
            thickness.Left = 0;

            Image i = new Image();
            i.Height = 46;
            thickness.Top = 14;

            if (ifStarted)
            {
                t1.Text = "Stop";
                // Pack URIs load images compiled as resources into the garsaLin assembly.
                i.Source = new BitmapImage(new Uri("pack://application:,,,/garsaLin;component/Resources/pausebutton.png", UriKind.Absolute));                   
            }
            else
            {
                t1.Text = "Start..";
                i.Source = new BitmapImage(new Uri("pack://application:,,,/garsaLin;component/Resources/playimage.png", UriKind.Absolute));                   
            }

            t1.Margin = thickness;        

            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
            sp.Children.Add(i);
            sp.Children.Add(t1);

            btnStartStop.Content = sp;            
        }
        
        /// <summary>
        /// Saves every setting under the current user's Software\garsaLin\Settings key, overwriting
        /// the previous values. ReadSettings reads the same names back, falling back to defaults
        /// when a value cannot be parsed.
        /// </summary>
        private void WriteSettings()
        {
            string[] folders = new string[lstFolders.Items.Count];
            lstFolders.Items.CopyTo(folders, 0);

            CRegistry registry = new CRegistry();
            registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            registry.SubKey = "Software\\garsaLin\\Settings\\";

            // Joined with commas, because ReadSettings and CreateGarsaLinTrialFolder split on commas.
            registry.Write("ScanPaths", string.Join(",", folders));
            registry.Write("OutputPath", outputFolder.Text);
            registry.Write("EmailsToSendTo", Emails.Text);

            // These nullable check box values are passed as they are, while the backup flags below
            // are turned into an explicit true or false first.
            registry.Write("AutoTAG", ShouldAutoTag.IsChecked);   
            registry.Write("AutoUpdate", AutoUpdate.IsChecked);   
            registry.Write("LaunchOnStartup", LaunchOnStartup.IsChecked);   

            // Backup Settings
            if (EnableBackup.IsChecked == true)
            {
                registry.Write("EnableBackup", true);   
            }
            else
            {
                registry.Write("EnableBackup", false);   
            }

            if (DefaultBackup.IsChecked == true)
            {
                registry.Write("DefaultBackup", true);   
            }
            else
            {
                registry.Write("DefaultBackup", false);   
            }

            if (BackupScheduleDaily.IsChecked == true)
            {
                registry.Write("BackupScheduleDaily", true);   
            }
            else
            {
                registry.Write("BackupScheduleDaily", false);   
            }

            if (DestinationOneFile.IsChecked == true)
            {
                registry.Write("DestinationOneFile", true);   
            }
            else
            {
                registry.Write("DestinationOneFile", false);   
            }

            if (DestinationTwoFile.IsChecked == true)
            {
                registry.Write("DestinationTwoFile", true);   
            }
            else
            {
                registry.Write("DestinationTwoFile", false);   
            }

            // Stores the copy of the output folder kept in sync by ConditionallyInitializeUIState.
            registry.Write("DefaultBackupPath", DefaultBackupSource.Text);   
            registry.Write("OtherBackupPath", OtherBackupTextBox.Text);   

            registry.Write("BackupDestinationOne", BackupDestinationOne.Text);   
            registry.Write("BackupDestinationTwo", BackupDestinationTwo.Text);   
        }

        /// <summary>
        /// Loads settings written by WriteSettings into the controls. Each boolean has its own try
        /// with a fallback: auto-tag off, auto-update on, launch on startup on, backup off, default
        /// backup source, daily schedule, and both destinations off. Everything sits inside one
        /// outer try, so an unexpected failure stops the later reads and leaves those controls at
        /// their XAML values.
        /// </summary>
        private void ReadSettings()
        {
            string[] folders = new string[lstFolders.Items.Count];

            CRegistry registry = new CRegistry();
            registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            registry.SubKey = "Software\\garsaLin\\Settings\\";

            try
            {
                // Empty entries are kept by the split and skipped in the loop, so "C:\A,,C:\B"
                // adds two items. Duplicates are not removed here; LoadUsersInput skips them when
                // building the snapshot.
                folders = registry.Read("ScanPaths").Split(new string[] { "," }, StringSplitOptions.None);                
                foreach (var folder in folders)
                {
                    if (string.IsNullOrEmpty(folder))
                    {
                        continue;
                    }

                    lstFolders.Items.Add(folder);
                }

                // Setting this text raises TextChanged, and each folder added above raises
                // CollectionChanged, so the UI rules rerun as settings load.
                outputFolder.Text = registry.Read("OutputPath");                
                Emails.Text = registry.Read("EmailsToSendTo");

                ShouldAutoTag.IsChecked = false;
                try
                {
                    if (!string.IsNullOrEmpty(registry.Read("AutoTAG")))
                    {
                        ShouldAutoTag.IsChecked = bool.Parse(registry.Read("AutoTAG"));
                    }
                }
                catch 
                {
                }

                // Defaults to on, matching NotifyUserIfAnUpdateAvailable, which also treats a
                // missing value as update checking enabled.
                AutoUpdate.IsChecked = true;
                try
                {
                    if (!string.IsNullOrEmpty(registry.Read("AutoUpdate")))
                    {
                        AutoUpdate.IsChecked = bool.Parse(registry.Read("AutoUpdate"));
                    }
                }
                catch
                {
                }

                LaunchOnStartup.IsChecked = true;
                try
                {
                    if (!string.IsNullOrEmpty(registry.Read("LaunchOnStartup")))
                    {
                        LaunchOnStartup.IsChecked = bool.Parse(registry.Read("LaunchOnStartup"));
                    }
                }
                catch
                {
                }

                // Backup settings
                try
                {
                    // Unlike the three settings above there is no emptiness check; a missing value
                    // makes bool.Parse throw, and the catch supplies the default.
                    EnableBackup.IsChecked = bool.Parse(registry.Read("EnableBackup"));
                }
                catch
                {
                    EnableBackup.IsChecked = false;
                }

                try
                {
                    // True selects the default source radio button, false the other-folder one; an
                    // unreadable value falls back to the default source.
                    bool defBackup = bool.Parse(registry.Read("DefaultBackup"));
                    if (defBackup)
                    {
                        DefaultBackup.IsChecked = true;
                    }
                    else
                    {
                        OtherBackup.IsChecked = true;
                    }
                }
                catch
                {
                    DefaultBackup.IsChecked = true;
                }

                try
                {
                    // True selects daily, false twice daily; LoadUsersInput turns these into
                    // 24-hour and 12-hour backup intervals.
                    bool daily = bool.Parse(registry.Read("BackupScheduleDaily"));
                    if (daily)
                    {
                        BackupScheduleDaily.IsChecked = true;
                    }
                    else
                    {
                        RadioButtonTwiceDaily.IsChecked = true;
                    }
                }
                catch
                {
                    BackupScheduleDaily.IsChecked = true;
                }

                try
                {
                    DestinationOneFile.IsChecked = bool.Parse(registry.Read("DestinationOneFile"));
                }
                catch
                {
                    DestinationOneFile.IsChecked = false;
                }

                try
                {
                    DestinationTwoFile.IsChecked = bool.Parse(registry.Read("DestinationTwoFile"));
                }
                catch
                {
                    DestinationTwoFile.IsChecked = false;
                }

                DefaultBackupSource.Text = registry.Read("DefaultBackupPath");
                OtherBackupTextBox.Text = registry.Read("OtherBackupPath");

                BackupDestinationOne.Text = registry.Read("BackupDestinationOne");
                BackupDestinationTwo.Text = registry.Read("BackupDestinationTwo");

                string keyFile = "KeyFile.txt";
                if (File.Exists("keyfile.txt"))
                {
                    StaticUtil.SendLog("keyfile.txt - present.");
                    string content = File.ReadAllText(keyFile);
                    if (content == "KEYFILE-SECRET-PLACEHOLDER")
                    {
                        GlobalCache.MinimumInterval = 2;
                        StaticUtil.SendLog("Setting minimum interval to 2 ..");
                    }
                }

                StaticUtil.SendLog(string.Format("Ready to start, version: {0}-{1}", "5.0.1.0", "0000"));
                
                // The file's presence in the current working directory is only logged.
                if (File.Exists("debug.txt"))
                {
                    StaticUtil.SendLog("debug.txt - present.");
                }              
            }
            catch (Exception excep)
            {
                // Only logged; settings applied before the failure stay in the controls.
                StaticUtil.SendLog(string.Format("Settins not found:{0}", excep.Message));
            }
        }

        /// <summary>
        /// Lower-cases the text, splits it on semicolons, normalises the parts and writes them back
        /// to the text box before any validation, so the box is rewritten even when a check fails.
        /// The first address failing StaticUtil.IsValidEmail is shown in an error box and stops the
        /// check with false.
        /// </summary>
        public bool ValidateEmailField()
        {
            string[] emails = Emails.Text.ToLower().Split(new char[] {';'});
            emails = StaticUtil.NormalizeArray(emails);
            Emails.Text = string.Join(";", emails);

            foreach (var email in emails)
            {
                if (!StaticUtil.IsValidEmail(email))
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show(string.Format("Invalid Email: {0}", email), GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }                
            }

            return true;
        }
		/// <summary>
		/// Runs the checks in order: at least one input folder, every input folder exists, output
		/// path set, no overlap, valid emails and valid backup options. The first failure returns
		/// after showing a message; only then does the click start or stop watching.
		/// </summary>
		private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstFolders.Items.Count == 0)
                {
                    MessageBox.Show("Please add at least one Input / Cluttered folder to the list.", GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                foreach (string folder in lstFolders.Items)
                {
                    if (false == Directory.Exists(folder))
                    {
                        MessageBox.Show(string.Format("Folder: {0} doesn't exist. Please remove non existing folder from the source.", folder), GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }

                if (outputFolder.Text == string.Empty)
                {
                    MessageBox.Show("Please select a Output / Clean folder.", GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // A missing output folder is created before the overlap checks run.
                if (!Directory.Exists(outputFolder.Text))
                {
                    Directory.CreateDirectory(outputFolder.Text);
                }

                if (!ValidateFolders(outputFolder.Text, lstFolders.Items))
                {
                    return;
                }

                if (!ValidateEmailField())
                {
                    return;
                }

                if (!ValidateBackupSettings())
                {
                    // Switches to the second tab so the backup error can be corrected; BeginInvoke
                    // queues it to run after the click handling finishes.
                    this.Dispatcher.BeginInvoke(new Action(() => MainTabControl.SelectedIndex = 1));
                    return;
                }

                if (running)
                {
                    // Stopping stops the engine and timer, saves settings, flips the state,
                    // relabels the button and re-enables the controls, in that order.
                    MessageBoxResult result = MessageBox.Show("Are you sure you want to stop?", GlobalCache.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No) return;
                    StopEverything();
                    WriteSettings();
                    running = false;
                    UpdateStartButton(running);
                    EnableAllOtherControl(!running);
                }
                else
                {
                    // A null sender means the command-line start from Window_Loaded, which skips
                    // this confirmation. The dialog's default button is No.
                    if (sender != null)
                    {
                        string displayMessage = string.Empty;
                        if (!string.IsNullOrEmpty(Emails.Text))
                        {
                            displayMessage = Messages.WindowMessageStartWithEmail;
                        }
                        else
                        {
                            displayMessage = Messages.WindowMessageStartNoEmail;
                        }

                        MessageBoxResult result = System.Windows.MessageBox.Show(displayMessage, GlobalCache.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        if (result == MessageBoxResult.No)
                            return;

                    }
                    // Settings are saved before anything else, so a crash during start still keeps
                    // what the user entered.
                    WriteSettings();
                    TimeSpanFactor = 1;
                    running = true;
                    UpdateStartButton(running);
                    EnableAllOtherControl(!running);
                    TitleUpdateTimer.Start();
                    // LoadUsersInput also assigns the snapshot to mainEngine.Data, and the same
                    // object is passed to Start below.
                    InMemoryData data = LoadUsersInput();
                    try
                    {
                        // Both shortcut names are always removed first: unchecking the option
                        // removes the startup entry, and the copy in CreateStartupFolderShortcut
                        // would fail if a shortcut already existed. A failure here is logged and
                        // does not stop the engine from starting.
                        DeleteStartupFolderShortcuts("garsaLin.exe");
                        if (data.userSettings.LaunchOnStartup)
                        {
                            CreateStartupFolderShortcut();
                        }
                    }
                    catch (Exception excep)
                    {
                        StaticUtil.LogException("Can't set launch on startup", excep);
                    }
                    mainEngine.Start(data);
                }
            }
            catch (Exception excep)
            {
                // Any unexpected error during start or stop is logged and its message shown; both
                // answers to the dialog end the handler.
                StaticUtil.LogException("Startup issue..", excep);
                MessageBoxResult result = System.Windows.MessageBox.Show(excep.Message, GlobalCache.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                    return;
            }
		}

        /// <summary>
        /// Returns true straight away when backup is disabled. Otherwise the chosen source folder,
        /// default or other, must exist, and each checked destination must be non-empty; only
        /// emptiness is checked for destinations, and unchecked destinations are ignored.
        /// </summary>
        bool ValidateBackupSettings()
        {
            string error;

            /// ================================
            /// Validate Backup Plan
            /// ================================
            
            if (EnableBackup.IsChecked == true)
            {
                string sourceFolder = string.Empty;
                if (DefaultBackup.IsChecked == true)
                {
                    sourceFolder = DefaultBackupSource.Text;
                }
                else
                {
                    sourceFolder = OtherBackupTextBox.Text;
                }

                if (!Directory.Exists(sourceFolder))
                {
                    error = string.Format("Error in Backup settings: Non existing source sourceFolder {0}", sourceFolder);
                    ShowError(error);
                    return false;
                }

                string destinationBackupFolder = string.Empty;
                if (DestinationOneFile.IsChecked == true)
                {                    
                    if (string.IsNullOrEmpty(BackupDestinationOne.Text))
                    {
                        error = string.Format("Error in Backup settings:  You have selected backup one, but destination is empty");
                        ShowError(error);
                        return false;
                    }
                    destinationBackupFolder = BackupDestinationOne.Text;
                }

                if (DestinationTwoFile.IsChecked == true)
                {
                    if (string.IsNullOrEmpty(BackupDestinationTwo.Text))
                    {
                        error = string.Format("Error in Backup settings:  You have selected backup teo, but destination is empty");
                        ShowError(error);
                        return false;
                    }
                    destinationBackupFolder = BackupDestinationTwo.Text;
                }
            }                      
            return true;
        }

        /// <summary>
        /// Copies the current control values into a new InMemoryData for the engine. Input folders
        /// are added once each in list order, indeterminate check boxes count as false, and backup
        /// paths are filled only when backup is enabled, while the backup frequency is always set.
        /// It also creates the data folders named in the global cache.
        /// </summary>
        private InMemoryData LoadUsersInput()
		{
            InMemoryData data = new InMemoryData();            
            data.userSettings.emailsToSend = Emails.Text;            
            data.userSettings.folderFinal = outputFolder.Text;

			for (int i = 0; i < lstFolders.Items.Count; ++i)
			{
				// Skips repeated entries, which ReadSettings can load when the stored list
				// contains the same folder twice.
				if (!data.userSettings.folderList.Contains(lstFolders.Items[i].ToString()))
				{
					data.userSettings.folderList.Add(lstFolders.Items[i].ToString());
				}
			}
            
            if (AutoUpdate.IsChecked != null)
            {
                if (AutoUpdate.IsChecked == true)
                {
                    data.userSettings.AutoUpdate = true;
                }
                else
                {
                    data.userSettings.AutoUpdate = false;
                }
            }
            else
            {
                data.userSettings.AutoUpdate = false;
            }

            if (LaunchOnStartup.IsChecked != null)
            {
                if (LaunchOnStartup.IsChecked == true)
                {
                    data.userSettings.LaunchOnStartup = true;
                }
                else
                {
                    data.userSettings.LaunchOnStartup = false;
                }
            }
            else
            {
                data.userSettings.LaunchOnStartup = false;
            }
            
            if (ShouldAutoTag.IsChecked != null)
            {
                if (ShouldAutoTag.IsChecked == true)
                {
                    data.userSettings.ShouldAutoTAG = true;
                }
                else
                {
                    data.userSettings.ShouldAutoTAG = false;
                }
            }
            else
            {
                data.userSettings.ShouldAutoTAG = false;
            }
            
            if (EnableBackup.IsChecked == true)
            {
                data.userSettings.EnableBackup = true;

                if (DefaultBackup.IsChecked == true)
                {
                    data.userSettings.SourcePath = DefaultBackupSource.Text;
                }
                else
                {
                    data.userSettings.SourcePath = OtherBackupTextBox.Text;
                }

                if (DestinationOneFile.IsChecked == true)
                {
                    data.userSettings.DestinationPathOne = BackupDestinationOne.Text;
                }

                if (DestinationTwoFile.IsChecked == true)
                {
                    data.userSettings.DestinationPathTwo = BackupDestinationTwo.Text;
                }
            }
            
            if (BackupScheduleDaily.IsChecked == true)
            {
                // Daily means an interval of 24 hours' worth of seconds, twice daily 12 hours'
                // worth.
                data.userSettings.BackupFrequencyInSeconds = GlobalCache.ONE_HOUR_SECONDS * 24;
            } 
            else 
            {
                data.userSettings.BackupFrequencyInSeconds = GlobalCache.ONE_HOUR_SECONDS * 12;
            }

            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists, so this is safe to repeat on every start.
            Directory.CreateDirectory(data.globalCache.rootDataFolder);
            Directory.CreateDirectory(data.globalCache.rootHistoryFolder);
            Directory.CreateDirectory(data.globalCache.rootSettingFolder);
            Directory.CreateDirectory(data.globalCache.rootIndexingFolder);

            // A test.txt file in the current working directory switches the engine snapshot into
            // test mode.
            if (File.Exists("test.txt"))
            {
                StaticUtil.SendLog("WARNING!! - test.txt - present.");
                data.globalCache.TestMode = true;                    
            }
            mainEngine.Data = data;
            return data;
		}

        /// <summary>
        /// Trims trailing backslashes from both paths, appends exactly one, lower-cases them and
        /// checks for a prefix, so equal paths count as parent and child. For example, "C:\Photos"
        /// is a parent of "C:\Photos\Trip" and of "c:\photos\", but not of "C:\Photos2", because
        /// "c:\photos2\" does not start with "c:\photos\".
        /// </summary>
        static public bool IsFirstParentOfSecond(string parent, string child)
		{
			if ((child.TrimEnd('\\').ToLower() + "\\").StartsWith(parent.TrimEnd('\\').ToLower() + "\\"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds a folder chosen in a browse dialog. The overlap and duplicate checks all sit inside
		/// the branch that runs only when an output folder is set; a cancelled dialog adds nothing.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string message = string.Empty;
                if (!string.IsNullOrEmpty(outputFolder.Text))
                {
                    if (IsFirstParentOfSecond(outputFolder.Text, dialog.SelectedPath))
                    {
                        message = string.Format("Selected input sourceFolder '{0}', can not be same or inside the output sourceFolder '{1}'", dialog.SelectedPath, outputFolder.Text);
                        ShowError(message);
                        return;
                    }

                    if (IsFirstParentOfSecond(dialog.SelectedPath, outputFolder.Text))
                    {
                        message = string.Format("Selected input sourceFolder '{0}', can not be same or parent of the output sourceFolder '{1}'", dialog.SelectedPath, outputFolder.Text);
                        ShowError(message);
                        return;
                    }

                    // ItemCollection.Contains uses string equality here, which is exact and
                    // case-sensitive.
                    if (lstFolders.Items.Contains(dialog.SelectedPath))
                    {
                        message = string.Format("Selected input sourceFolder '{0}', is already added", dialog.SelectedPath);
                        ShowError(message);
                        return;                        
                    }
                }
				lstFolders.Items.Add(dialog.SelectedPath);				
			}
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is selected when SelectedIndex is -1; with several items selected, only the
			// first selected one is removed.
			if (lstFolders.SelectedIndex == -1)
			{
				return;
			}

			lstFolders.Items.RemoveAt(lstFolders.SelectedIndex);
			return;
		}

        

        public static void ShowError(string message)
        {
            // Shows an error box with the Hand icon; ShowMessage below shows an exclamation icon
            // instead.
            MessageBoxResult result = MessageBox.Show(message, GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowMessage(string message)
        {
            MessageBoxResult result = MessageBox.Show(message, GlobalCache.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Rejects an output path that contains, or is contained in, any listed input folder,
        /// showing the first conflict found. Because IsFirstParentOfSecond treats equal paths as
        /// related, an output path equal to an input folder hits the first message.
        /// </summary>
        public bool ValidateFolders(string output, ItemCollection itemcol)
        {
            string message = string.Empty;
            string[] items = new string[itemcol.Count];
            lstFolders.Items.CopyTo(items, 0);
            foreach (var item in items)
            {
                if (IsFirstParentOfSecond(output, item))
                {
                    message = string.Format("Selected output sourceFolder '{0}', can not be same or parent of any input sourceFolder '{1}'", output, item);
                    ShowError(message);
                    return false;
                }

                if (IsFirstParentOfSecond(item, output))
                {
                    message = string.Format("Selected output sourceFolder '{0}', can not be same or child of any input sourceFolder '{1}'", output, item);
                    ShowError(message);
                    return false;
                }
            }

            return true;
        }

		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
                // The chosen output folder is only accepted if it does not overlap an input
                // folder; setting the text then reruns the UI rules through TextChanged.
                if(ValidateFolders(dialog.SelectedPath, lstFolders.Items))
                {
                    outputFolder.Text = dialog.SelectedPath;
                }
			}
		}

        
        private void StopEverything()
        {
            // The title stays on whichever blink string was showing when the timer stopped.
            TitleUpdateTimer.Stop();                                    
            mainEngine.Stop();
        }
        
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Hiding raises IsVisibleChanged, which shows the tray icon before the balloon is
            // requested.
            this.Hide();
            if (m_notifyIcon != null)
                m_notifyIcon.ShowBalloonTip(7000);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(sInfo);
            // Marking the event handled stops WPF from also trying to navigate to the link itself.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate_QuickHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(sInfo);
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate_1(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the shared log file with the program associated with its type, or tells the
            // user it does not exist yet.
            if (File.Exists(StaticUtil.COMMON_LOG_FILE))
            {
                ProcessStartInfo sInfo = new ProcessStartInfo(StaticUtil.COMMON_LOG_FILE);
                Process.Start(sInfo);
            }
            else
            {
                ShowMessage("Log file haven't been created yet.");
            }
            e.Handled = true;
        }
        
        void EnableDisableComplextButton(Button button, bool enable)
        {            
            button.IsEnabled = false;
            ((StackPanel)button.Content).IsEnabled = false;
            ((StackPanel)button.Content).Children[0].IsEnabled = false;
            ((StackPanel)button.Content).Children[1].IsEnabled = false;
        }

        private void lstFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removing folders is only allowed while something is selected and the engine is not
            // switched on.
            if (lstFolders.SelectedItems.Count > 0 && mainEngine.IsSwitchOn == false)
            {
                btnRemove.IsEnabled = true;
            }
            else
            {
                btnRemove.IsEnabled = false;
            }
        }

        private void DefaultBackup_Checked(object sender, RoutedEventArgs e)
        {
            // Turns off the other-folder path box and its browse button while the default backup
            // source is selected.
            OtherBackupTextBox.IsEnabled = false;
            BackupSourceOtherButton.IsEnabled = false;
        }

        private void OtherBackup_Checked(object sender, RoutedEventArgs e)
        {
            OtherBackupTextBox.IsEnabled = true;
            BackupSourceOtherButton.IsEnabled = true;
        }

        private void BackupSourceOtherButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A cancelled dialog leaves the current path unchanged.
                OtherBackupTextBox.Text = dialog.SelectedPath;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Fills the first backup destination; a cancelled dialog leaves it unchanged.
                BackupDestinationOne.Text = dialog.SelectedPath;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Fills the second backup destination; a cancelled dialog leaves it unchanged.
                BackupDestinationTwo.Text = dialog.SelectedPath;
            }
        }     

        private void DestinationOneFile_Click(object sender, RoutedEventArgs e)
        {
            // Applies the same rule as ConditionallyInitializeUIState at once, without waiting for
            // the next full recompute.
            if (DestinationOneFile.IsChecked == true)
            {
                BackupDestinationOne.IsEnabled = true;
                ButtonBackupOnePick.IsEnabled = true;
            }
            else
            {
                BackupDestinationOne.IsEnabled = false;
                ButtonBackupOnePick.IsEnabled = false;
            }
        }

        private void DestinationTwoFile_Click(object sender, RoutedEventArgs e)
        {
            // Applies the same rule as ConditionallyInitializeUIState at once, without waiting for
            // the next full recompute.
            if (DestinationTwoFile.IsChecked == true)
            {
                BackupDestinationTwo.IsEnabled = true;
                ButtonBackupTwoPick.IsEnabled = true;
            }
            else
            {
                BackupDestinationTwo.IsEnabled = false;
                ButtonBackupTwoPick.IsEnabled = false;
            }
        }

        private void EnableBackup_Click(object sender, RoutedEventArgs e)
        {            
            // Enables the whole backup panel only while backup is checked; indeterminate counts as
            // unchecked.
            if (EnableBackup.IsChecked == true)
            {
                BackupPanel.IsEnabled = true;
            }
            else
            {
                BackupPanel.IsEnabled = false;
            }            
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
	}
}
