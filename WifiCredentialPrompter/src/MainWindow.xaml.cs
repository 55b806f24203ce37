/*
 * Runs a WPF prompt that collects a Wi-Fi passcode for one network and hands a WLAN profile to the
 * SmartConnect API object. The constructor turns the allowed and preferred security bitmasks into
 * the security drop-down. It then picks one of three layouts (an enterprise notice, a WEP notice,
 * or the normal join form), applies the theme and high-contrast colors, and starts a background
 * refresh thread for the join form only. Join builds profile XML from the SSID, chosen scheme and
 * passcode, then calls ConnectAP. The refresh thread polls the interface once a second, sends
 * results to the UI through the dispatcher, and ends the app on success or auto-kill; cancel ends
 * it as well. Flags such as m_ConnectInProgress and the error-display pair are shared between the
 * UI thread and that thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Security.Authentication;
using ART;
using KAPSApi;
using Microsoft.Win32;

namespace WifiCredentialPrompter
{
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Created once at type initialization and shared by every window in the process; Strobe is
		/// passed in as the callback, and each interface is reached as
		/// SmartConnect.APS[m_interfaceIndex].
		/// </summary>
		internal static IKAPSApi SmartConnect = KAPSApiFactory.CreateKAPSApi( Art.Make(null), Art.Make(null), Strobe);

		/// <summary>
		/// Index into SmartConnect.APS; the constructor changes only values above
		/// MAX_SUPPORTED_INTERFACE_INDEX.
		/// </summary>
		private int m_interfaceIndex = -1;
        /// <summary>
        /// Empty means a hidden network: the form then asks for the SSID, and FrontFocus and
        /// Connect_Click_internal use textEdit_new_ssid instead.
        /// </summary>
        private string m_ssid = "";
        private string m_bssid = "";
        /// <summary>
        /// Allowed schemes as bits; the default 0xC is WPA2 plus WPA3 Personal (the bits are
        /// distinct, so + acts as OR). For the four personal bits, bit n selects
        /// securitySchemes[n].
        /// </summary>
        private UInt64 m_securityMask = SECURITY_MASK__WPA2_PERSONAL + SECURITY_MASK__WPA3_PERSONAL;
        /// <summary>
        /// Preferred scheme as a single bit, replaced in the constructor by the highest set bit of
        /// choiceMask.
        /// </summary>
        private UInt64 m_defaultMask = SECURITY_MASK__WPA2_PERSONAL;
        /// <summary>
        /// Set when the prompt only shows an unsupported-security notice; button1_Click then closes
        /// instead of connecting, as it also does for m_IsWEP.
        /// </summary>
        private bool m_IsEnterpriseSecurity = false;
        private bool m_IsWEP = false;

        /// <summary>
        /// Bits 0-3 are the personal schemes in the same order as securitySchemes; bits 4-7 are the
        /// enterprise ones, and ALL_ENTERPRISE is their union 0x10|0x20|0x40|0x80 = 0xF0.
        /// </summary>
        internal static readonly UInt64 SECURITY_MASK__WEP_PERSONAL        = 0x00000001;
        internal static readonly UInt64 SECURITY_MASK__WPA_PERSONAL        = 0x00000002;
        internal static readonly UInt64 SECURITY_MASK__WPA2_PERSONAL       = 0x00000004;
        internal static readonly UInt64 SECURITY_MASK__WPA3_PERSONAL       = 0x00000008;
        internal static readonly UInt64 SECURITY_MASK__WEP_ENTERPRISE      = 0x00000010;
        internal static readonly UInt64 SECURITY_MASK__WPA_ENTERPRISE      = 0x00000020;
        internal static readonly UInt64 SECURITY_MASK__WPA2_ENTERPRISE     = 0x00000040;
        internal static readonly UInt64 SECURITY_MASK__WPA3_ENTERPRISE     = 0x00000080;
        internal static readonly UInt64 SECURITY_MASK__ALL_ENTERPRISE      = 0x000000f0;

        /// <summary>
        /// Highest interface index accepted; larger constructor arguments are clamped to it.
        /// </summary>
        internal static readonly int MAX_SUPPORTED_INTERFACE_INDEX = 1;

        public static ResourceDictionary lightTheme = new ResourceDictionary();
        public static ResourceDictionary darkTheme = new ResourceDictionary();

        /// <summary>
        /// Order matters: index 0 is the dark theme and index 1 the light one, because ChangeTheme
        /// indexes this list with UITheme values and UIModes values.
        /// </summary>
        public static List<ResourceDictionary> ThemeList = new List<ResourceDictionary> { darkTheme, lightTheme };


        /// <summary>
        /// Position n names the scheme for mask bit n, and the constructor loop, the WEP check and
        /// the XML switch in Connect_Click_internal all compare against these exact strings.
        /// </summary>
        private string[] securitySchemes = new string[] { "WEP", "WPA-Personal", "WPA2-Personal", "WPA3-Personal" };
        /// <summary>
        /// Refresh-thread passes left before the app shuts itself down; 0 leaves the countdown off.
        /// </summary>
        private int delayAutoKill = 0;
        private bool _isHighContrast;
        /// <summary>
        /// Lets Center run only once.
        /// </summary>
        private int center_counter = 0;
        /// <summary>
        /// Last state passed to DisableControlsForConnectionInProgress; false matches the controls'
        /// initial enabled state.
        /// </summary>
        private bool _currentDisableMode = false;
        /// <summary>
        /// Loop condition for RefreshThreadFunc; KillStateRefreshThread clears it.
        /// </summary>
        private bool m_RefreshThreadRun = true;
        private Thread m_StateRefreshThread = null;
        /// <summary>
        /// Counts consecutive "error" statuses; the failure message appears only from the second
        /// one in a row.
        /// </summary>
        private int consecErrorCounter = 0;
        /// <summary>
        /// Set when ConnectAP succeeds; the refresh thread waits 10 seconds from here before
        /// treating a connection to another BSSID as a wrong passcode.
        /// </summary>
        private DateTime m_ConnectInProgressStartTime = DateTime.Now;
        /// <summary>
        /// Paired with ErrorWasDisplayedAtleastOnce. Once an error has been shown and the user
        /// types in the key box, the message is hidden and this becomes true. The refresh thread
        /// then stops re-showing the error message until the next Join resets both flags.
        /// </summary>
        private bool _securityKey_was_cleared = false;
        private bool ErrorWasDisplayedAtleastOnce = false;
        /// <summary>
        /// Set by the UI thread in Connect_Click_internal and cleared by the refresh thread on
        /// success; the thread polls status only while it is true.
        /// </summary>
        private bool m_ConnectInProgress = false;
        public delegate void HighContrastHandler(object sender, bool bOn);
        /// <summary>
        /// Only the dark-mode attribute is declared; ChangeTheme passes it to
        /// DwmSetWindowAttribute.
        /// </summary>
        private enum DWMWINDOWATTRIBUTE
        {
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20
        }

        /// <summary>
        /// Imported by ordinal rather than by name; reached only through CheckWindowsUIMode when
        /// UITheme is 2.
        /// </summary>
        [DllImport("UXTheme.dll", SetLastError = true, EntryPoint = "#138")]
        public static extern bool ShouldSystemUseDarkMode();

        /// <summary>
        /// ChangeTheme passes a bool by reference with size Marshal.SizeOf(typeof(bool)), which is
        /// 4 bytes, the size of a Win32 BOOL.
        /// </summary>
        [DllImport("Dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd,
            DWMWINDOWATTRIBUTE attribute,
            [In] ref bool pvAttribute,
            int cbAttribute);

        /// <summary>
        /// Fallback centering target when the window has no owner.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        /// <summary>
        /// Sequential layout with Left, Top, Right, Bottom matches the Win32 RECT that
        /// GetWindowRect fills in screen pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        /// <summary>
        /// Builds the whole form before it is shown. It stores and clamps the arguments, derives
        /// the masks, and calls InitializeComponent, since controls exist only after that. It then
        /// hooks system events, loads themes, fills the drop-down and picks a layout. Only the join
        /// layout starts the refresh thread.
        /// </summary>
        public MainWindow(int interfaceIndex, string ssid, string bssid, ulong securityMask, ulong choiceMask)
        {
            m_interfaceIndex = interfaceIndex;
            // Example: an index of 3 becomes 1.
            if( m_interfaceIndex > MAX_SUPPORTED_INTERFACE_INDEX )
                m_interfaceIndex = MAX_SUPPORTED_INTERFACE_INDEX;
            m_ssid = ssid;
            m_bssid = bssid;

            // 0xFFFFFFFF means no mask was given, which keeps the WPA2|WPA3 default.
            if ( securityMask != 0xFFFFFFFF )
                m_securityMask = securityMask;

            // Any of bits 4-7 marks the network as enterprise. Example: 0x44 has bit 0x40 set, so
            // it gets the enterprise notice even though WPA2-Personal (0x4) is also allowed.
            m_IsEnterpriseSecurity = ((m_securityMask & SECURITY_MASK__ALL_ENTERPRISE) != 0 )? true : false;

            // Scans from bit 31 down and keeps the highest set bit. Example: choiceMask 0x6 (WPA
            // and WPA2) passes bits 31-3 and stops at 0x4, so WPA2-Personal is preselected. Bits
            // above 31 are never examined, and 0 or 0xFFFFFFFF leaves m_defaultMask at WPA2.
            if (choiceMask != 0xFFFFFFFF && choiceMask != 0)
            {
                UInt64 test = 0x80000000;
                for (int xx = 31; xx >= 0; xx--)
                {
                    if ((test & choiceMask) != 0)
                    {
                        m_defaultMask = test;
                        break;
                    }
                    else
                        test >>= 1;
                }
            }


            // Must come before every control access below, because the named controls are created
            // here.
            InitializeComponent();

            // These static events keep a reference to this window until OnClosed removes the
            // handlers.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            // Centering needs a window handle, so it runs on SourceInitialized rather than here.
            SourceInitialized += MainWindow_SourceInitialized;
            // Must run before getUIMode, which merges these dictionaries.
            setupThemes();
            getUIMode();


            // Cached before the colors are applied; ChangeTheme refreshes it.
            _isHighContrast = SystemParameters.HighContrast;

            if (_isHighContrast)
                this.High_Contrast_Enabled();


            labelControl_status.Visibility = Visibility.Hidden;
            this.Focus();

            String chosen_security = "";
            // Fallback when the loop finds no default bit. It starts as securitySchemes[3],
            // WPA3-Personal, and the loop overwrites it with the last allowed scheme.
            String default_security = securitySchemes[(securitySchemes.Length > 3 ? 3 : securitySchemes.Length)];
            // Caps the loop at 32 bits; with four schemes it runs four times, so only bits 0-3 of
            // the masks count here.
            int count = (securitySchemes.Length > 32 ? 32 : securitySchemes.Length);
            UInt64 mask = 1; 
            // Tests bit n against scheme n. Example: m_securityMask 0xC and m_defaultMask 0x4 add
            // WPA2-Personal and WPA3-Personal and set default_security to WPA3-Personal. They also
            // set chosen_security to WPA2-Personal. A default bit among the four is chosen even if
            // it was not added to Items.
            for (int xx = 0; xx < count; xx++)
            {
                if ((mask & m_securityMask) != 0)
                {
                    dropDownButton_security.Items.Add(securitySchemes[xx]);
                    default_security = securitySchemes[xx];
                }

                if ((mask & m_defaultMask) != 0)
                    chosen_security = securitySchemes[xx];

                mask <<= 1;
            }
            // Empty when m_defaultMask has no bit in 0-3, for example an enterprise bit; the last
            // allowed scheme is used instead.
            if (chosen_security == "")
                chosen_security = default_security;
            // From here on, each selection copies the picked item into Text, which
            // Connect_Click_internal reads to choose the profile.
            dropDownButton_security.SelectionChanged += OnDropDownItemClick_Security;

            // Text, not SelectedItem, carries the scheme; the WEP check below and the XML switch
            // both read it.
            this.dropDownButton_security.Text = chosen_security;


            // Enterprise layout: shows a notice and the SSID, and hides the key entry, Cancel and
            // Remember. Join becomes an Ok button that closes the app through button1_Click, and
            // no refresh thread is started.
            if( m_IsEnterpriseSecurity == true )
            {
                string sep = "\n\n";

                textBlock_networkname.Text = Properties.Resources.EnterpriseSecurityUnsupported + sep + m_ssid;

                textBlock_networkname.TextWrapping = TextWrapping.Wrap;
                // Right-aligns the label when the localized notice or the SSID contains
                // right-to-left characters.
                if (CheckForR2LChars(textBlock_networkname.Text))
                {
                    labelControl_networkname.HorizontalAlignment = HorizontalAlignment.Right;
                }

                textBlock_networkname.FontFamily = textBlock_networkname.FontFamily;
                textBlock_networkname.FontSize = 10;
                textBlock_networkname.FontWeight = FontWeights.Bold;

                labelControl_connecttossid.Visibility = Visibility.Hidden;
                labelControl_securitykey.Visibility = Visibility.Hidden;
                textEdit_securitykey.Visibility = Visibility.Hidden;
                joinButton.Content = Properties.Resources.Ok;
                cancelButton.Visibility = Visibility.Hidden;
                checkBox_remember.Visibility = Visibility.Hidden;

                // Set focus on Ok button
                joinButton.Focus();
            }
            else if ("WEP" == dropDownButton_security.Text)
            {
                // Reached only when the preselected scheme is WEP. The layout matches the
                // enterprise notice, and m_IsWEP makes the Ok button close rather than connect.
                m_IsWEP = true;
                string sep = "\n\n";

                textBlock_networkname.Text = Properties.Resources.WEPUnsupported + sep + m_ssid;

                if (CheckForR2LChars(textBlock_networkname.Text))
                {
                    labelControl_networkname.HorizontalAlignment = HorizontalAlignment.Right;
                }
                textBlock_networkname.FontFamily = textBlock_networkname.FontFamily;
                textBlock_networkname.FontSize = 10;
                textBlock_networkname.FontWeight = FontWeights.Bold;
                textBlock_networkname.TextWrapping = TextWrapping.Wrap;

                textBlock_networkname.FontFamily = textBlock_networkname.FontFamily;
                textBlock_networkname.FontSize = 10;

                labelControl_connecttossid.Visibility = Visibility.Hidden;
                labelControl_securitykey.Visibility = Visibility.Hidden;
                textEdit_securitykey.Visibility = Visibility.Hidden;
                joinButton.Content = Properties.Resources.Ok;

                // Applies high-contrast colors, or restores the saved normal colors when high
                // contrast is off.
                this.High_Contrast_Enabled();

                cancelButton.Visibility = Visibility.Hidden;
                checkBox_remember.Visibility = Visibility.Hidden;

                // Set focus on Ok button
                joinButton.Focus();
             }
            else {

                // Join layout, the only branch that starts the refresh thread.
                textBlock_networkname.Text = Properties.Resources.ConnectTo;

                if (m_ssid.Length == 0)     // hidden mode network
                {
                    // The SSID must be typed and the BSSID is shown in its place;
                    // Connect_Click_internal returns early while the box is empty.
                    labelControl_new_ssid.Content = Properties.Resources.SSID;
                    labelControl_new_ssid.Visibility = Visibility.Visible;
                    textEdit_new_ssid.Visibility = Visibility.Visible; ;
                    textBlock_connecttossid.Text = m_bssid;
                }
                else
                {
                    textBlock_connecttossid.Text = m_ssid;
                    labelControl_connecttossid.FontWeight = FontWeights.Bold;
                }

 
                textEdit_securitykey.PasswordChar = '*';

                // No allowed personal scheme: the window is disabled and the system network list
                // opens instead. delayAutoKill = 8 makes the refresh thread shut the app down on
                // its eighth pass, about seven seconds later given its one-second sleeps.
                if (dropDownButton_security.Items.Count <= 0)
                {
                    this.IsEnabled = false;
                    labelControl_status.Content = Properties.Resources.UseAvailableNetworks;
                    labelControl_status.FontWeight = FontWeights.Bold;
                    labelControl_status.Foreground = System.Windows.Media.Brushes.Red;
                    labelControl_status.Visibility = Visibility.Visible;
                    labelControl_status.BringIntoView();
                    delayAutoKill = 8;
                    // Hands the ms-availablenetworks: URI to explorer.exe, which opens it with its
                    // registered handler.
                    Process.Start("explorer.exe", "ms-availablenetworks:");
                }
    
                labelControl_securitykey.Content = Properties.Resources.Passcode;
                checkBox_remember.Content = Properties.Resources.Remember;
             
                cancelButton.Content = Properties.Resources.Cancel;
                joinButton.Content = Properties.Resources.Join;

                // Set focus on Join button
                joinButton.Focus();

                // Started last, after every control is set, because the thread reads and changes
                // them through the dispatcher.
                StartStateRefreshThread();
            }
        }

        /// <summary>
        /// Runs once the HWND exists, which CenterToPreviousWindow needs for SetWindowPos.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            CenterToPreviousWindow();
        }

        /// <summary>
        /// Centers this window over its owner, or else over the foreground window, in physical
        /// pixels. Example at 150% scaling: an owner rect with Left 100 and Right 1100 gives
        /// centerX 600, and a 500-unit window is 750 px wide, so X = 600 - 375 = 225. If
        /// GetWindowRect fails nothing moves; only a missing target falls back to CenterScreen.
        /// </summary>
        private void CenterToPreviousWindow()
        {
            IntPtr targetHWND = GetForegroundWindow();
            // An owner takes priority over the foreground window.
            IntPtr possibleOwnerHWND = new WindowInteropHelper(this).Owner;
            if (possibleOwnerHWND != IntPtr.Zero)
            {
                targetHWND = possibleOwnerHWND;
            }


            if (targetHWND != IntPtr.Zero)
            {
                if (GetWindowRect(targetHWND, out RECT rectangle))
                {
                    // Get the window handle for your own window.
                    IntPtr tophWnd = new WindowInteropHelper(this).EnsureHandle();

                    // Get height and width of the Window
                    int windowWidth = ((rectangle.Right - rectangle.Left));
                    int windowHeight = (rectangle.Bottom - rectangle.Top);

                    // Get DPI from control/window to determine in Device Pixels
                    PresentationSource presentationSource = PresentationSource.FromVisual(this);
                    // 1.0 leaves sizes unscaled when no composition target exists yet.
                    double dpiX = 1.0;
                    double dpiY = 1.0;
                    if (presentationSource != null && presentationSource.CompositionTarget != null)
                    {
                        // M11 and M22 of TransformToDevice are the horizontal and vertical
                        // device-pixel scale factors, for example 1.5 at 150%.
                        dpiX = presentationSource.CompositionTarget.TransformToDevice.M11;
                        dpiY = presentationSource.CompositionTarget.TransformToDevice.M22;
                    }
                    double targetWidth = this.Width;
                    double targetHeight = this.Height;

                    // Width is NaN when the window sizes to content; ActualWidth is used instead,
                    // or 500 (250 for height) when layout has not run yet.
                    if (double.IsNaN(targetWidth))
                    {
                        targetWidth = (this.ActualWidth > 0) ? this.ActualWidth : 500;
                    }
                    if (double.IsNaN(targetHeight))
                    {
                        targetHeight = (this.ActualHeight > 0) ? this.ActualHeight : 250;
                    }

                    int targetWidthPixels = (int)(targetWidth * dpiX);
                    int targetHeightPixels = (int)(targetHeight * dpiY);

                    // Integer halving rounds toward zero, so odd sizes can land one pixel off
                    // center.
                    int centerX = rectangle.Left + windowWidth / 2;
                    int centerY = rectangle.Top + windowHeight / 2;
                    int XLocation = centerX - (targetWidthPixels / 2);
                    int YLocation = centerY - (targetHeightPixels / 2);

                   // Set your window next to (or on top of) to the owner window.
                   NativeMethods.SetWindowPos(tophWnd, IntPtr.Zero, XLocation, YLocation, 0, 0, (uint)(NativeMethods.SetWindowPosFlags.SWP_NOSIZE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER));
                }
            }
            else
            {
                // Used only when there is neither an owner nor a foreground window.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return;
        }

        #region Internationalization support

        /// <summary>
        /// True for a code point in a fixed list of right-to-left ranges: Hebrew, Arabic, Syriac,
        /// Thaana, the right-to-left mark U+200F, and the Hebrew and Arabic presentation forms.
        /// Gaps inside those blocks, such as Arabic-Indic digits and combining marks, return false.
        /// </summary>
        internal static bool IsBiDiChar(int cp)
        {
            return
                // Hebrew
                cp == 0x05be || cp == 0x05c0 || cp == 0x05c3 ||
                0x05d0 <= cp && cp <= 0x05ea ||
                0x05f0 <= cp && cp <= 0x05f4 ||
                // Arabic
                cp == 0x061b || cp == 0x061f ||
                0x0621 <= cp && cp <= 0x063a ||
                0x0640 <= cp && cp <= 0x064a ||
                0x066d <= cp && cp <= 0x066f ||
                0x0671 <= cp && cp <= 0x06d5 ||
                cp == 0x06dd ||
                0x06e5 <= cp && cp <= 0x06e6 ||
                0x06fa <= cp && cp <= 0x06fe ||
                // Syriac
                0x0700 <= cp && cp <= 0x070d ||
                cp == 0x0710 ||
                0x0712 <= cp && cp <= 0x072c ||
                // Thaana
                0x0780 <= cp && cp <= 0x07a5 ||
                cp == 0x07b1 ||
                // right-to-left mark
                cp == 0x200f ||
                // Hebrew and Arabic presentation forms
                cp == 0xfb1d ||
                0xfb1f <= cp && cp <= 0xfb28 ||
                0xfb2a <= cp && cp <= 0xfb36 ||
                0xfb38 <= cp && cp <= 0xfb3c ||
                cp == 0xfb3e ||
                0xfb40 <= cp && cp <= 0xfb41 ||
                0xfb43 <= cp && cp <= 0xfb44 ||
                0xfb46 <= cp && cp <= 0xfbb1 ||
                0xfbd3 <= cp && cp <= 0xfd3d ||
                0xfd50 <= cp && cp <= 0xfd8f ||
                0xfd92 <= cp && cp <= 0xfdc7 ||
                0xfdf0 <= cp && cp <= 0xfdfc ||
                0xfe70 <= cp && cp <= 0xfe74 ||
                0xfe76 <= cp && cp <= 0xfefc;
        }

        // true iff string contains bidi (R)TL characters

        internal static bool CheckForR2LChars(string s)
        {
            // Steps past a whole surrogate pair so ConvertToUtf32 always gets a full code point; a
            // pair at index 0 moves i to 2. An unpaired surrogate makes ConvertToUtf32 throw
            // ArgumentException, so s must be well-formed UTF-16 and non-null. An empty string
            // returns false.
            for (int i = 0; i < s.Length; i += Char.IsSurrogatePair(s, i) ? 2 : 1)
            {
                if (IsBiDiChar(Char.ConvertToUtf32(s, i)))
                {
                    return true;
                }
            }
            return false;
        }

        // callback
        internal static String Strobe(String x)
        {
            // Passed to KAPSApiFactory as its callback. It stores Art.Make of the received string
            // in SmartConnect.UpdateArt and always returns null, so SmartConnect must already be
            // assigned when it is called.
            MainWindow.SmartConnect.UpdateArt = Art.Make(x);
            return null;
        }
        #endregion

        #region executables
        /// <summary>
        /// Brings the window forward and puts the caret where input is needed: the SSID box for
        /// hidden networks, otherwise the key box, each only if it is shown and enabled.
        /// </summary>
        private void FrontFocus()
        {
            if (Focusable)
                Focus();
            Activate();

            if (m_ssid.Length == 0)
            {
                if (textEdit_new_ssid.IsVisible && textEdit_new_ssid.IsEnabled)
                {
                    textEdit_new_ssid.Focus();
                }
            }
            else if (textEdit_securitykey.IsVisible && textEdit_securitykey.IsEnabled)
            {
                textEdit_securitykey.Focus();
            }
        }

        /// <summary>
        /// Only the first call has any effect; center_counter blocks later ones.
        /// </summary>
        public void Center()
        {
            if (center_counter > 0)
                return;
            center_counter += 1;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            FrontFocus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the cancel path, which also ends the application.
            if (e.Key == Key.Escape)
            {
                simpleButton_cancel_Click(null, null);
            }
        }

        /// <summary>
        /// Locks or unlocks the key box and both buttons together while a connect is pending; a
        /// call with the current state does nothing.
        /// </summary>
        private void DisableControlsForConnectionInProgress(bool disable)
        {
            if (_currentDisableMode == disable)
                return;

            if (disable == true)
            {
                this.textEdit_securitykey.IsEnabled = false;
                this.joinButton.IsEnabled = false;
                this.cancelButton.IsEnabled = false;
            }
            else
            {
                this.textEdit_securitykey.IsEnabled = true;
                this.joinButton.IsEnabled = true;
                this.cancelButton.IsEnabled = true;
            }
            _currentDisableMode = disable;
        }

        /// <summary>
        /// Copies the picked item into Text, the value Connect_Click_internal switches on.
        /// </summary>
        private void OnDropDownItemClick_Security(object sender, EventArgs e)
        {
            ComboBox combox = (sender as ComboBox);
            if (null != combox)
            {
                dropDownButton_security.Text = combox.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Stops RefreshThreadFunc: the cleared flag ends its loop at the next check, and Abort
        /// raises ThreadAbortException in the thread, even during its sleep.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        private void KillStateRefreshThread()
        {
            m_RefreshThreadRun = false;

            if (m_StateRefreshThread != null)
            {
                m_StateRefreshThread.Abort();
                m_StateRefreshThread = null;
            }
        }

        /// <summary>
        /// Creates at most one refresh thread; a second call only sets the run flag. As a
        /// background thread it does not keep the process alive after shutdown.
        /// </summary>
        private void StartStateRefreshThread()
        {

            try
            {
                m_RefreshThreadRun = true;

                if (m_StateRefreshThread == null)
                {
                    m_StateRefreshThread = new Thread(new ThreadStart(RefreshThreadFunc));
                    m_StateRefreshThread.IsBackground = true;
                    m_StateRefreshThread.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("StartStateRefreshThread(): EXCEPTION " + ex.Message);
            }
        }

        /// <summary>
        /// Callable from any thread: Dispatcher.Invoke runs Shutdown on the UI thread and blocks
        /// the caller until it has run. Does nothing when there is no Application.
        /// </summary>
        private void TerminateApplication()
        {
            if ((Application.Current != null))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {

                    Application.Current.Shutdown();
                });
            }
        }
        /// <summary>
        /// One pass per second. Each pass enforces a single running instance and counts down
        /// delayAutoKill. While a connect is pending it also polls the interface status, updates
        /// the UI through Dispatcher.Invoke and ends the app on success.
        /// </summary>
        private void RefreshThreadFunc()
        {
            while (m_RefreshThreadRun == true)
            {

                Process[] pname = null;
                // The count includes this process, so a value above 1 means another copy with this
                // name is running.
                pname = Process.GetProcessesByName("WifiCredentialPrompter");
                if (pname.Length > 1)
                {
                    Console.WriteLine("RefreshThreadFunc: Multiple WifiCredentialPrompter instances not allowed, count=" + pname.Length.ToString());
                    TerminateApplication(); // Should never happen!
                }

                // Example: starting from 8, the eighth pass reaches 0 and terminates; a value of 0
                // never counts down.
                if (delayAutoKill > 0)
                {
                    delayAutoKill--;

                    if (delayAutoKill <= 0)
                    {
                        Console.WriteLine("RefreshThreadFunc: _delayAutoKill decremented to zero!");
                        TerminateApplication();
                    }
                }

                if( m_ConnectInProgress == true)
                {


                    // Only "error" and "connected" are acted on; any other status resets the error
                    // counter.
                    String stat = SmartConnect.APS[m_interfaceIndex].CurrentConnectStatus;
                    Console.WriteLine(stat);

                    if ("error" == stat)
                    {
                        consecErrorCounter++;

                        // Needs two consecutive "error" polls, about a second apart, before a
                        // failure is shown, so a single error reading is ignored.
                        if (consecErrorCounter > 1)
                        {
                            try
                            {
                                if (this != null)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        DisableControlsForConnectionInProgress(false);

                                        // Shows the message unless one was already shown and the
                                        // user has since started retyping the key. The controls
                                        // are unlocked on every error pass either way.
                                        if (_securityKey_was_cleared == false || !ErrorWasDisplayedAtleastOnce)
                                        {
                                            this.pictureBox_error_ok.Visibility = Visibility.Visible;
                                            this.pictureBox_error_ok.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Warning1_triangle.png", UriKind.Relative));
                                            System.Console.WriteLine("Picture Source: " + this.pictureBox_error_ok.Source);
                                            this.labelControl_failure_status.Content = Properties.Resources.PasskeyIsIncorrect;
                                            this.labelControl_failure_status.Visibility = Visibility.Visible;
                                         
                                            ErrorWasDisplayedAtleastOnce = true;
                                        }
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("RefreshThreadFunc:[invoking candidate delegate][error] " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        consecErrorCounter = 0;
                    }

                    // The target is identified by m_bssid, m_ssid or both; with neither, the else
                    // branch reports "no ssid/bssid" each second.
                    if (m_bssid.Length > 0 ||
                        m_ssid.Length > 0)
                    {
                        String currentBssid = SmartConnect.APS[m_interfaceIndex].CurrentNetworkBssid;
                        String currentSsid = SmartConnect.APS[m_interfaceIndex].CurrentNetworkSsid;
                        String currentMLBssid = SmartConnect.APS[m_interfaceIndex].CurrentNetworkMLDBssid;

                        // Success when the current BSSID equals the requested one. It is also
                        // success when the SSID matches and either no BSSID was requested or the
                        // current BSSID equals the MLD BSSID. Example: requested BSSID A, current
                        // B, matching SSID and MLD BSSID B counts as success.
                        if ((m_bssid.Length > 0 && currentBssid == m_bssid) ||
                            (currentSsid == m_ssid && 
                             (m_bssid.Length == 0 || currentBssid == currentMLBssid)))
                        {
                            // Cleared first so later passes stop polling while the success message
                            // is shown.
                            m_ConnectInProgress = false;

                            try
                            {
                                if (this != null)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.labelControl_status.Content = Properties.Resources.ConnectComplete;
                                        this.labelControl_status.Visibility = Visibility.Visible;
                                        this.pictureBox_error_ok.Visibility = Visibility.Visible;
                                        this.pictureBox_error_ok.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/green_check.png", UriKind.Relative));
                                        this.labelControl_failure_status.Content = "";
                                        this.labelControl_failure_status.Visibility = Visibility.Hidden;
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("RefreshThreadFunc:[invoking candidate delegate] " + ex.Message);
                            }
                            Thread.Sleep(2000); // Delay for 2 seconds so connection can complete
                            Console.WriteLine("RefreshThreadFunc: Done connecting to network " + m_ssid + ", terminating...");
                            TerminateApplication();
                        }
                        else if ("connected" == stat &&
                                 currentBssid.Length > 0)
                        {
                            // Connected to a BSSID that failed the match above. After 10 seconds
                            // from Join, and only if no error has been shown yet, this is reported
                            // as an incorrect passcode and the form is unlocked. Setting
                            // ErrorWasDisplayedAtleastOnce limits this to once per Join.
                            if ((DateTime.Now - m_ConnectInProgressStartTime).TotalSeconds > 10 &&
                                 ErrorWasDisplayedAtleastOnce == false)
                            {
                                try
                                {
                                    if (this != null)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            // Looks like succefully connected to a different network - probably because of incorrect passcode, reset controls 
                                            DisableControlsForConnectionInProgress(false); // undisable
                                            this.pictureBox_error_ok.Visibility = Visibility.Visible;
                                            this.pictureBox_error_ok.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/Warning1_triangle.png", UriKind.Relative));
                                            System.Console.WriteLine("Picture Source: " + this.pictureBox_error_ok.Source);
                                            this.labelControl_failure_status.Content = Properties.Resources.PasskeyIsIncorrect;
                                            this.labelControl_failure_status.Visibility = Visibility.Visible;
                                          
                                            ErrorWasDisplayedAtleastOnce = true;
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("RefreshThreadFunc:[invoking candidate delegate][error] " + ex.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (this != null)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.labelControl_failure_status.Content = "no ssid/bssid";
                                    this.labelControl_failure_status.Visibility = Visibility.Visible;
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("RefreshThreadFunc:[invalid state - no ssid and no bssid][error] " + ex.Message);
                        }
                    }

                }
                else
                {
                    // No connect is pending, so any earlier error count is dropped.
                    consecErrorCounter = 0;
                }

                // Skips the sleep once a stop was requested, so the loop ends promptly.
                if (m_RefreshThreadRun == true)
                {
                    Thread.Sleep(1000);
                }
            } // while m_RefreshThreadRun
        }
        #endregion
 
        /// <summary>
        /// Removes the static system-event handlers, which would otherwise keep this window
        /// referenced, then stops the refresh thread.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

			try {
				SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
				SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
			} catch { }
            KillStateRefreshThread();
        }

        /// <summary>
        /// Follows Windows theme changes only when UITheme is 2, the mode getUIMode resolves
        /// through CheckWindowsUIMode. The update runs on the window's dispatcher because it
        /// changes resources and the window handle.
        /// </summary>
        public void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.General)
            {
                if (SmartConnect.UITheme == 2)
                {

                    this.Dispatcher.Invoke(() =>
                    {
                        ChangeTheme(CheckWindowsUIMode());

                        _isHighContrast = SystemParameters.HighContrast;
                        this.High_Contrast_Enabled();
                    });

                }

            }
            
        }



        /// <summary>
        /// The first key press after a shown error hides the message once. Enter raises Click on
        /// joinButton, so it takes the same path as clicking Join.
        /// </summary>
        private void textEdit_securitykey_KeyDown(object sender, KeyEventArgs e)
        {
            if (_securityKey_was_cleared == false && ErrorWasDisplayedAtleastOnce)
            {
                this.pictureBox_error_ok.Visibility = Visibility.Hidden;
                this.labelControl_failure_status.Content = "";
                this.labelControl_failure_status.Visibility = Visibility.Hidden;
                _securityKey_was_cleared = true;
            }

            if (e.Key == Key.Enter)
            {
                joinButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void simpleButton_connect_Click(object sender, EventArgs e)
        {
            Connect_Click_internal();
        }
        /// <summary>
        /// Escapes the five XML-reserved characters, replacing '&amp;' first so entities made by
        /// later steps are not escaped again. Example: "A&amp;B&lt;C" becomes
        /// "A&amp;amp;B&amp;lt;C"; doing '&amp;' last would turn "&amp;lt;" into "&amp;amp;lt;".
        /// </summary>
        internal string ReplaceXMLReserveCharsWithEscapes(string input)
        {
            return input
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        /// <summary>
        /// Builds a WLAN profile and asks the interface to connect. SetConnectionAuto chooses auto
        /// or manual connectionMode, and every call in this class uses the default, auto.
        /// </summary>
        private void Connect_Click_internal(Boolean SetConnectionAuto = true)
        {
            String create_ssid = m_ssid;

            // Hidden networks take the typed SSID; if it is still empty the method returns with no
            // message.
            if (create_ssid.Length == 0)
                create_ssid = textEdit_new_ssid.Text;

            if (create_ssid.Length == 0)
                return;         // no ssid, can't proceed

            // Resets the error-display pair so the refresh thread may show a fresh failure for
            // this attempt.
            _securityKey_was_cleared = false;
            ErrorWasDisplayedAtleastOnce = false;

            create_ssid.Replace("%", "%%");

            this.pictureBox_error_ok.Visibility = Visibility.Hidden;
            this.labelControl_failure_status.Visibility = Visibility.Hidden;
            this.labelControl_failure_status.Content = "";
            // ssid hex
            string hexssid = System.BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(create_ssid));

            hexssid = hexssid.Replace("-", "");

            string profileName = create_ssid;
            string ssidName = create_ssid; 

            // Marks the profile non-broadcast only when the SSID came from the text box.
            string nonBroadcast = (0 == m_ssid.Length ? "<nonBroadcast>true</nonBroadcast>" : "" );

            string manualMode = "<connectionMode>manual</connectionMode>";
            string autoMode = "<connectionMode>auto</connectionMode>";

            string ConnectionMode = SetConnectionAuto ? autoMode : manualMode;

            // The name and SSID text go inside XML elements, so they are escaped; the hex form and
            // the SSID passed to ConnectAP are not.
            profileName = ReplaceXMLReserveCharsWithEscapes(profileName);
            ssidName = ReplaceXMLReserveCharsWithEscapes(ssidName);

            // xml
            string xml = "";
            // An empty passcode gives an open profile with no encryption for every scheme.
            // Otherwise WEP uses a networkKey, WPA-Personal uses WPAPSK/TKIP and WPA3-Personal
            // uses WPA3SAE/AES. WPA2-Personal and any unknown text use WPA2PSK/AES. Keys are
            // escaped and written with protected false, so the key is plain text inside the XML.
            switch (dropDownButton_security.Text)
            {
                case ("WEP"):
                    if (textEdit_securitykey.Password.Length == 0)
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption></security></MSM></WLANProfile>";

                    }
                    else
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>open</authentication><encryption>WEP</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>networkKey</keyType><protected>false</protected><keyMaterial>" + ReplaceXMLReserveCharsWithEscapes(textEdit_securitykey.Password) + "</keyMaterial></sharedKey></security></MSM></WLANProfile>";
                    }
                    break;
                case ("WPA-Personal"):
                    if (textEdit_securitykey.Password.Length == 0)
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption></security></MSM></WLANProfile>";

                    }
                    else
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>WPAPSK</authentication><encryption>TKIP</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + ReplaceXMLReserveCharsWithEscapes(textEdit_securitykey.Password) + "</keyMaterial></sharedKey></security></MSM></WLANProfile>";

                    }
                    break;

                case ("WPA3-Personal"):
                    if (textEdit_securitykey.Password.Length == 0)
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption></security></MSM></WLANProfile>";

                    }
                    else
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>WPA3SAE</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + ReplaceXMLReserveCharsWithEscapes(textEdit_securitykey.Password) + "</keyMaterial></sharedKey></security></MSM></WLANProfile>";

                    }
                    break;

                case ("WPA2-Personal"):
                default:
                    if (textEdit_securitykey.Password.Length == 0)
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption></security></MSM></WLANProfile>";
                     
                    }
                    else
                    {
                        xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + profileName +
                        "</name><SSIDConfig><SSID><hex>" + hexssid + "</hex><name>" + ssidName + "</name></SSID>" + nonBroadcast + "</SSIDConfig><connectionType>ESS</connectionType>" + ConnectionMode + "<MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + ReplaceXMLReserveCharsWithEscapes(textEdit_securitykey.Password) + "</keyMaterial></sharedKey></security></MSM></WLANProfile>";
                       
                    }
                    break;
            }// switch

            // Update the art
            SmartConnect.UpdateArt = Art.Make(null);
            
            // On true the form locks and the refresh thread takes over. The start time is stored
            // before m_ConnectInProgress is set, so the 10-second check measures from this
            // attempt. On false the controls stay enabled for another try.
            if (SmartConnect.APS[m_interfaceIndex].ConnectAP(create_ssid, m_bssid, xml, checkBox_remember.IsChecked == true))
            {
                DisableControlsForConnectionInProgress(true);
                Console.WriteLine("simpleButton_connect_Click: successfully requested connect to: " + create_ssid + ", " + m_bssid);
                this.labelControl_status.Content = Properties.Resources.PleaseWaitForConnection;
                m_ConnectInProgressStartTime = DateTime.Now;
                m_ConnectInProgress = true;
            }
            else
            {
                Console.WriteLine("simpleButton_connect_Click: FAILED to request connect to: " + create_ssid + ", " + m_bssid);
                this.labelControl_status.Content = Properties.Resources.ServiceCommError;
            }
        }

        /// <summary>
        /// Sets WFCP_Cancel on the interface; any exception is logged, and the app ends either way.
        /// </summary>
        private void simpleButton_cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Update the art
                SmartConnect.UpdateArt = Art.Make(null);
                SmartConnect.APS[m_interfaceIndex].WFCP_Cancel = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("simpleButton_cancel_Click(): EXCEPTION " + ex.Message);
            }

            TerminateApplication();
        }

        /// <summary>
        /// Performs the same steps as simpleButton_cancel_Click.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // Update the art
                SmartConnect.UpdateArt = Art.Make(null);
                SmartConnect.APS[m_interfaceIndex].WFCP_Cancel = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("simpleButton_cancel_Click(): EXCEPTION " + ex.Message);
            }

            TerminateApplication();
        }

        /// <summary>
        /// The main button: in the enterprise and WEP notice layouts it reads Ok and closes through
        /// the cancel path. Otherwise it connects, logging exceptions so they do not leave the
        /// handler.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (m_IsEnterpriseSecurity == true || m_IsWEP == true)
            {
                simpleButton_cancel_Click(null, null);
            }
            else
            {
                try
                {
                    Connect_Click_internal();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("button1_Click(): EXCEPTION " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Closing from this button takes the cancel path, so WFCP_Cancel is set too.
        /// </summary>
        private void button_x_Click(object sender, EventArgs e)
        {
            simpleButton_cancel_Click(null, null);
        }

        /// <summary>
        /// Runs on every SystemParameters property change, not only HighContrast.
        /// </summary>
        private void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.High_Contrast_Enabled();
            if (e.PropertyName == "HighContrast")
            {
                this.High_Contrast_Enabled();
            }

        }

        private void System_Color_Changed(object sender, EventArgs e)
        {
            this.High_Contrast_Enabled();
            
        }
        /// <summary>
        /// In high contrast, points the app's resource keys at system colors. Some entries are
        /// replaced with Color values, while others have their SolidColorBrush changed in place,
        /// which updates every control using that brush. Those entries must exist as unfrozen
        /// SolidColorBrush objects, or the cast or the assignment throws. Outside high contrast,
        /// five color keys are restored from their saved copies.
        /// </summary>
        private void High_Contrast_Enabled()
        {


            if (System.Windows.SystemParameters.HighContrast)
            {


                Application.Current.Resources["MWTabBkgrd"] = System.Windows.SystemColors.WindowColor;


                Application.Current.Resources["MWMouseOverBackgroundColor"] = System.Windows.SystemColors.HighlightColor;

                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PasswordBoxBrush"]).Color = System.Windows.SystemColors.WindowColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PasswordBrush"]).Color = System.Windows.SystemColors.WindowTextColor;

                
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["JoinButtonBackground"]).Color = System.Windows.SystemColors.ControlColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["JoinButtonForeground"]).Color = System.Windows.SystemColors.ControlTextColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["JoinButtonHighlight"]).Color = System.Windows.SystemColors.HighlightColor;


                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["CancelButtonBackground"]).Color = System.Windows.SystemColors.ControlColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["CancelButtonForeground"]).Color = System.Windows.SystemColors.ControlTextColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["CancelButtonHighlight"]).Color = System.Windows.SystemColors.HighlightColor;
                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["CancelButtonHighlightText"]).Color = System.Windows.SystemColors.HighlightTextColor;

                ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["BlackTextBrush"]).Color = System.Windows.SystemColors.ControlTextColor;

            }
            else
            {
                Application.Current.Resources["IntelBlue"] = (System.Windows.Media.Color)Application.Current.Resources["IntelBlue_bckp"];
                Application.Current.Resources["BrightWhite"] = (System.Windows.Media.Color)Application.Current.Resources["BrightWhite_bckp"];
                Application.Current.Resources["BlackText"] = (System.Windows.Media.Color)Application.Current.Resources["BlackText_bckp"];
                Application.Current.Resources["MWTabBkgrd"] = (System.Windows.Media.Color)Application.Current.Resources["MWTabBkgrd_bkup"];

                Application.Current.Resources["MWMouseOverBackgroundColor"] = (System.Windows.Media.Color)Application.Current.Resources["MWMouseOverBackgroundColor_bckp"];



            }

        }
        /// <summary>
        /// Does nothing; the OnDropDownItemClick_Security subscription made in the constructor
        /// handles selection.
        /// </summary>
        private void dropDownButton_security_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Maps UITheme to a theme: 0 and 1 index ThemeList directly (0 dark, 1 light), 2 follows
        /// the Windows app mode, and any other value leaves the resources as they are.
        /// </summary>
        private void getUIMode()
        {
            UInt64 mode = SmartConnect.UITheme;
            switch (mode)
            {

                case 0:
                    ChangeTheme((int)mode);
                    break;

                case 1:
                    ChangeTheme((int)mode);
                    break;

                case 2:
                    {

                        ChangeTheme(CheckWindowsUIMode());
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// The returned UIModes value is used as a ThemeList index, so it must match the list's
        /// dark-first order.
        /// </summary>
        private int CheckWindowsUIMode()
        {
            if (ShouldSystemUseDarkMode())
            {
                return (int)UIModes.DARK_NUTMETAL;
            }
            return (int)UIModes.LIGHT_NUTMETAL;
        }

        /// <summary>
        /// Only sets the relative sources; the dictionaries are static, so every window shares
        /// these instances.
        /// </summary>
        public void setupThemes()   //inti themes 
        {

            lightTheme.Source = new Uri("Themes/LightTheme.xaml", UriKind.Relative);
            darkTheme.Source = new Uri("Themes/DarkTheme.xaml", UriKind.Relative);
        }
        /// <summary>
        /// Themeindex must be 0 or 1. Clearing removes every merged dictionary, leaving only the
        /// chosen theme merged. Values set directly on Application.Resources, as
        /// High_Contrast_Enabled does, sit outside that list and remain.
        /// </summary>
        public void ChangeTheme(int Themeindex)
        {
            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(MainWindow.ThemeList[Themeindex]);

            // EnsureHandle creates the HWND if needed, so this works from the constructor before
            // the window is shown.
            var windowHandle = new WindowInteropHelper(this).EnsureHandle();
            // The flag sent to DWM makes the title bar follow the dark or light theme.
            var darkMode = Themeindex == (int)UIModes.DARK_NUTMETAL ? true : false;
            DwmSetWindowAttribute(
            windowHandle,
            DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE,
            ref darkMode,
            Marshal.SizeOf(typeof(bool)));

            // Icons load from pack URIs; a load failure is logged and the previous icon stays.
            if (Themeindex == (int)UIModes.DARK_NUTMETAL)
            {
                try
                {
                    var iconUri = new Uri("pack://application:,,,/Resources/darkmode_wifi_lock.ico", UriKind.Absolute);
                    this.Icon = new System.Windows.Media.Imaging.BitmapImage(iconUri);


                }
                catch (Exception ex)
                {
                    Console.WriteLine($"An error occurred: {ex.Message}");
                }
            }
            else
            {
                try
                {
                    var iconUri = new Uri("pack://application:,,,/Resources/wifi_lock.ico", UriKind.Absolute);
                    this.Icon = new System.Windows.Media.Imaging.BitmapImage(iconUri);


                }
                catch (Exception ex)
                {
                    Console.WriteLine($"An error occurred: {ex.Message}");
                }
            }

            UIModeChangedInvoke();


        }
        /// <summary>
        /// Only refreshes the cached high-contrast flag.
        /// </summary>
        private void UIModeChangedInvoke()
        {
            _isHighContrast = SystemParameters.HighContrast;
        }

        /// <summary>
        /// Shuts down directly, unlike the cancel path, so WFCP_Cancel is not set.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

            Application.Current.Shutdown();
        }


	}
}
