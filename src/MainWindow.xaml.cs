using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using Lantavel.EpicSnapr.Backend;
using Lantavel.EpicSnapr.Properties;
using KeysConverter = System.Windows.Forms.KeysConverter;
using MenuItem = System.Windows.Forms.MenuItem;
using ContextMenu = System.Windows.Forms.ContextMenu;
using Application = System.Windows.Application;
using Microsoft.Win32;

namespace Lantavel.EpicSnapr
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Notify icon.
        /// </summary>
        public static NotifyIcon Notify;

        /// <summary>
        /// Hooks user activity (for key press).
        /// </summary>
        private UserActivityHook _activityHook;

        /// <summary>
        /// Handles the screenshot.
        /// </summary>
        private SnaprWindow _snaprWindow;

        /// <summary>
        /// Hotkey to trigger the screenshot.
        /// </summary>
        private GlobalHotkey _hotkey;

        /// <summary>
        /// Assert that we can end this program.
        /// </summary>
        private bool _allowExit;

        /// <summary>
        /// Constructs the main UI window.
        /// </summary>
        public MainWindow()
        {
            // The count includes this process, so more than one means another instance is running.
            var processes = Process.GetProcessesByName("EpicSnapr");
            if (processes.Length > 1)
            {
                Close();
                return;
            }

            InitializeComponent();

            Notify = new NotifyIcon();
            Notify.Text = Title;

            Stream icoStream = Application.GetResourceStream(new Uri("pack://application:,,,/EpicSnapr;component/Images/Icon.ico")).Stream;
            using (icoStream)
            {
                Notify.Icon = icoStream != null ? new Icon(icoStream) : null;
            }

            Notify.DoubleClick += (sender, e) => Show();
            Notify.ContextMenu = new ContextMenu(new[]
                {
                    new MenuItem("History"),
                    new MenuItem("Options", (sender, e) => Show()),
                    new MenuItem("-"),
                    new MenuItem("Exit", (sender, e) =>
                        {
                            // Set before Close so Window_Closing lets this close go through
                            // instead of cancelling it and hiding.
                            _allowExit = true;
                            Close();
                        })
                });

            _snaprWindow = new SnaprWindow();
        }

        /// <summary>
        /// Syncs the menu item with the settings history saved.
        /// </summary>
        public void SyncHistoryMenu()
        {
            // Index 0 is the "History" item, so this depends on the menu order built in the
            // constructor.
            var historyMenu = Notify.ContextMenu.MenuItems[0];

            EventHandler historyMenuClick = (s, e) =>
                {
                    // Each history item's text is the URL itself, so the clicked item's text is
                    // the link to open.
                    var url = ((MenuItem)s).Text;
                    OpenUrl(url);
                };

            if (Settings.Default.History == null)
            {
                // A missing collection is replaced with an empty one so later uploads have
                // somewhere to be stored.
                Settings.Default.History = new System.Collections.Specialized.StringCollection();
                historyMenu.Enabled = false;
                return;
            }

            if (Settings.Default.History.Count == 0)
            {
                historyMenu.Enabled = false;
                return;
            }

            // Deferred query; it is run by ToArray below, after the old items are cleared.
            var uploads = (from string url in Settings.Default.History
                           select new MenuItem(url, historyMenuClick));

            historyMenu.Enabled = true;
            historyMenu.MenuItems.Clear();
            historyMenu.MenuItems.AddRange(uploads.ToArray());
        }
        
        /// <summary>
        /// Invokes on a target object, use for cross-threading events.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="action"></param>
        private void Invoke(System.Windows.Threading.DispatcherObject target, Action action)
        {
            // Runs inline on the dispatcher's own thread; otherwise blocks until the dispatcher
            // has run the action.
            if (target.Dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }

            target.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        private void LoadSettings()
        {
            // Reload throws away unsaved in-memory changes, so Cancel restores the last saved
            // values.
            Settings.Default.Reload();
            chkStartup.IsChecked = Settings.Default.StartOnStartup;
            chkSound.IsChecked = Settings.Default.PlaySoundOnUpload;
            cbImageType.SelectedItem = Settings.Default.ImageType;
            txtHotkeyM.Text = Settings.Default.HotkeyM;
            txtHotkey.Text = Settings.Default.HotkeyC;
            txtUsername.Text = Settings.Default.Username;
            txtPassword.Password = Settings.Default.Password;

            SyncHistoryMenu();
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        private void SaveSettings()
        {
            // IsChecked is nullable; an indeterminate (null) state counts as false.
            Settings.Default.StartOnStartup = chkStartup.IsChecked.HasValue && chkStartup.IsChecked.Value;
            Settings.Default.PlaySoundOnUpload = chkSound.IsChecked.HasValue && chkSound.IsChecked.Value;
            // Null when nothing is selected.
            Settings.Default.ImageType = cbImageType.SelectedItem as string;
            Settings.Default.HotkeyC = txtHotkey.Text;
            Settings.Default.Username = txtUsername.Text;
            Settings.Default.Password = txtPassword.Password;

            // Per-user Run key, opened writable so the startup entry can be set or removed.
            var startupKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            if (Settings.Default.StartOnStartup)
            {
                // The value is the full path of the running executable; an existing value with the
                // same name is overwritten.
                startupKey.SetValue(Properties.Resources.STR_REG_STARTUP, exePath);
            }
            else
            {
                // Passing false means a missing value throws no exception.
                startupKey.DeleteValue(Properties.Resources.STR_REG_STARTUP, false);
            }
            startupKey.Close();

            Settings.Default.Save();
        }

        /// <summary>
        /// Opens the specific URL.
        /// </summary>
        /// <param name="url"></param>
        private void OpenUrl(string url)
        {
            try
            {
                // The shell opens the URL in the default browser. Any failure is swallowed so a
                // bad history entry cannot crash the tray app.
                Process.Start(url);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Occurs when the main window is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The app starts in the tray, and the options window stays hidden until opened.
            Notify.Visible = true;
            Hide();

            LoadSettings();

            var keyConvert = new KeysConverter();
            // Parses the stored key name, e.g. "F12" becomes Keys.F12.
            _hotkey = new GlobalHotkey((Keys) keyConvert.ConvertFromString(Settings.Default.HotkeyC), true, false, false, false);
            _activityHook = new UserActivityHook(false, true);

            // Owner is set here rather than in the constructor because WPF refuses an owner window
            // that has not yet been shown.
            _snaprWindow.Owner = this;

            _hotkey.HotkeyPressed += _hotkey_HotkeyPressed;
            _activityHook.KeyDown += (_s, _e) =>
                {
                    // Update textbox if currently focused
                    if (txtHotkey.IsFocused)
                    {
                        // Writes the Keys name, e.g. "F12", which is the form KeysConverter parses
                        // back into a hotkey.
                        txtHotkey.Text = _e.KeyCode.ToString();
                    }
                };
        }

        /// <summary>
        /// Occurs when the window is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();

            // Hide instead if we aren't allowing to exit.
            if (!_allowExit)
            {
                // Any close other than the tray Exit item only hides the window, so the tray icon
                // and hotkey stay alive. Settings are saved on every attempt, exit included.
                e.Cancel = true;
                Hide();
                return;
            }

            Notify.Visible = false;
            _snaprWindow.Close();
        }

        /// <summary>
        /// Ignores the Hotkey text box input, only outputting the Virtual Key code.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtHotkey_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters are dropped; the hotkey text is filled only by the key hook.
            e.Handled = true;
        }

        /// <summary>
        /// Occurs on "OK" of the options window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            Hide();

            // Update hotkey; the old one is released first, so the same key can be registered again
            _hotkey.Dispose();
            var keyConvert = new KeysConverter();
            _hotkey = new GlobalHotkey((Keys) keyConvert.ConvertFromString(Settings.Default.HotkeyC), true, false, false, false);
            _hotkey.HotkeyPressed += _hotkey_HotkeyPressed;
        }

        /// <summary>
        /// Occurs on "Cancel" of the options window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            LoadSettings();
            Hide();
        }

        /// <summary>
        /// Occurs when the visible state of the window changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves focus to OK whenever the window is shown or hidden, so it never stays on the
            // hotkey box, where every key press caught by the hook would overwrite the text.
            btnOk.Focus();
        }

        /// <summary>
        /// Occurs when the global hotkey has been pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _hotkey_HotkeyPressed(object sender, EventArgs e)
        {
            _snaprWindow.Show();
        }

        /// <summary>
        /// Occurs when the user selects the "Register" link.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkRegister_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(Properties.Resources.STR_REGISTER);
        }
    }
}
