/*
 * Shows message boxes in several forms and remembers the native window of each open standard box.
 * HideAll can then close those boxes along with the modeless, exception and licence windows this
 * class owns. For standard boxes, a thread-local CBT hook is installed just before the box is
 * created. The hook catches the box's activation, stores its handle in the newest entry of
 * messageBoxDetails, removes itself and releases the lock the showing method took. When the box
 * returns, its entry is removed again.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;

namespace Selnevel.Common.Tools
{
    public class MessageBoxEx
    {
        #region native method
        private class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern int UnhookWindowsHookEx(IntPtr hhk);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            public static extern int GetCurrentThreadId();

            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int MessageBox(IntPtr hWnd, String text, String caption, uint type);
        }
        #endregion

        #region member and method

        /// <summary>
        /// Records one open standard box: its native handle, which stays zero until the hook sees
        /// it, and the button set that decides which command HideAll sends.
        /// </summary>
        private class MessageBoxDetail
        {
            public IntPtr WindowHandle { get; set; }

            public MessageBoxButton displayedMessageBoxButtonType { get; set; }

            public MessageBoxDetail()
            {
                WindowHandle = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Open boxes in opening order. A nested box shown while another waits is appended at the
        /// end and removed before the outer one, so each call's own index stays valid.
        /// </summary>
        private MessageBoxDetail[] messageBoxDetails = new MessageBoxDetail[0];
        private ModelessMessageBox modelessMessageBox;
        private ExceptionMessageBox exceptionMessageBox;
        private H264EULAWindow h264EULAWindow;

        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        private const int WM_COMMAND = 0x0111;

        /// <summary>
        /// Kept in a field so the delegate handed to SetWindowsHookEx is not collected by the
        /// garbage collector while native code still holds it.
        /// </summary>
        private HookProc CBTHookProcedure;
        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Handle of the hook currently installed, or zero when none. It is shared between the
        /// showing methods and CBTProc.
        /// </summary>
        private IntPtr hookPlocHandle = IntPtr.Zero;

        public string Caption { get; set; }
        private readonly object syncObject = new object();

        /// <summary>
        /// Win32 command IDs that HideAll sends as WM_COMMAND to press a box's Cancel or No button.
        /// </summary>
        private enum ButtonID
        {
            IDOK = 1,
            IDCANCEL = 2,
            IDNO = 7,
        }


        public MessageBoxEx()
        {
            this.Caption = string.Empty;
            CBTHookProcedure = new HookProc(this.CBTProc);
        }

        /// <summary>
        /// Show MessageBox
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <returns></returns>
        public MessageBoxResult Show(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // Without a main window there is no owner for the box, so nothing is shown and None is
            // returned.
            if (Application.Current == null || Application.Current.MainWindow == null)
            {
                return MessageBoxResult.None;
            }

            // The lock is entered here and normally released inside CBTProc when the box
            // activates, so the entry and hook handle cannot change until the hook has stored the
            // handle. Monitor is reentrant and the hook runs on this same thread, so the exit
            // there balances this enter.
            Monitor.Enter(syncObject);
        
            int id = this.messageBoxDetails.Length;
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length + 1);
            this.messageBoxDetails[id] = new MessageBoxDetail() { displayedMessageBoxButtonType = messageBoxButton };
            this.hookPlocHandle = NativeMethods.SetWindowsHookEx(WH_CBT, CBTHookProcedure,(IntPtr)0,NativeMethods.GetCurrentThreadId());
            // If the hook could not be installed, CBTProc never runs. The lock is released here
            // instead, and the box's handle stays zero, which leaves it out of HideAll.
            if (IntPtr.Zero == this.hookPlocHandle)
            {
                Monitor.Exit(syncObject);
            }

            MessageBoxResult mboResult =
                MessageBox.Show(Application.Current.MainWindow, messageBoxText, Caption, messageBoxButton, messageBoxIcon);

            Monitor.Enter(syncObject);
            // Removes this call's entry by shifting later ones down one place. For example, with
            // three entries and id 1, entry 2 moves to slot 1 and the array shrinks to two.
            Array.Copy(this.messageBoxDetails, id + 1, this.messageBoxDetails, id, this.messageBoxDetails.Length - (id + 1));
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length - 1);
            Monitor.Exit(syncObject);

            return mboResult;
        }

        /// <summary>
        /// Show Modeless MessageBox
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        public void ShowModeless(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            this.ShowModeless(messageBoxText, messageBoxButton, messageBoxIcon, false);
        }

        /// <summary>
        /// Show Modeless MessageBox
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <param name="isTextWrap">is text wrap</param>
        public void ShowModeless(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon, bool isTextWrap)
        {
            // Closes any earlier modeless box first, so at most one is tracked. A fresh window is
            // made each time because a closed WPF Window cannot be shown again.
            this.HideModeless();
            this.modelessMessageBox = new ModelessMessageBox();
            this.modelessMessageBox.Show(messageBoxText, Caption, messageBoxButton, messageBoxIcon, isTextWrap);
        }

        /// <summary>
        /// Hide Modeless MessageBox
        /// </summary>
        public void HideModeless()
        {
            if (this.modelessMessageBox != null)
            {
                this.modelessMessageBox.Close();
            }
        }

        /// <summary>
        /// Show TopMost MessageBox
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <returns></returns>
        public MessageBoxResult ShowTopMost(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // The extra flag is the Win32 MB_TOPMOST style, so the unowned box stays above other
            // windows.
            return this.ShowByWin32API(new IntPtr(0), messageBoxText, messageBoxButton, messageBoxIcon, 0x00040000);
        }

        /// <summary>
        /// Show MessageBox on Current Application
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <returns></returns>
        public MessageBoxResult ShowOnCurrentApplication(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // Falls back to an unowned topmost box when the application has no main window.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                WindowInteropHelper windowHelper = new WindowInteropHelper(Application.Current.MainWindow);
                return this.ShowByWin32API(windowHelper.Handle, messageBoxText, messageBoxButton, messageBoxIcon, 0);
            }
            else
            {
                return this.ShowTopMost(messageBoxText, messageBoxButton, messageBoxIcon);
            }
        }

        /// <summary>
        /// Show MessageBox by Win32API
        /// </summary>
        /// <param name="hWnd">parent window hWnd</param>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxButton">button type</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <param name="messageBoxType">messageBox Type</param>
        /// <returns></returns>
        public MessageBoxResult ShowByWin32API(IntPtr hWnd, string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon, UInt32 messageBoxType)
        {       
            // Uses the same lock and hook handshake as Show, so HideAll can also close boxes shown
            // through the native call.
            Monitor.Enter(syncObject);

            int id = this.messageBoxDetails.Length;
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length + 1);
            this.messageBoxDetails[id] = new MessageBoxDetail() { displayedMessageBoxButtonType = messageBoxButton };
            this.hookPlocHandle = NativeMethods.SetWindowsHookEx(WH_CBT, CBTHookProcedure, (IntPtr)0, NativeMethods.GetCurrentThreadId());
            if (IntPtr.Zero == this.hookPlocHandle)
            {
                Monitor.Exit(syncObject);
            }

            // Builds the native style by OR-ing the Win32 button and icon flags onto the caller's
            // bits. OK needs no bit because its flag is zero, and values without a case add
            // nothing. For example, YesNo with Question gives 0x4 | 0x20 = 0x24.
            switch (messageBoxButton)
            {
                case MessageBoxButton.OKCancel:
                messageBoxType = messageBoxType | 0x00000001;
                    break;
                case MessageBoxButton.YesNoCancel:
                    messageBoxType = messageBoxType | 0x00000003;
                    break;
                case MessageBoxButton.YesNo:
                    messageBoxType = messageBoxType | 0x00000004;
                    break;
            }

            switch (messageBoxIcon)
            {
                case MessageBoxImage.Hand://Error
                    messageBoxType = messageBoxType | 0x00000010;
                    break;
                case MessageBoxImage.Question:
                    messageBoxType = messageBoxType | 0x00000020;
                    break;
                case MessageBoxImage.Exclamation://Warning
                    messageBoxType = messageBoxType | 0x00000030;
                    break;
                case MessageBoxImage.Asterisk://Info
                    messageBoxType = messageBoxType | 0x00000040;
                    break;
            }

            int rc = NativeMethods.MessageBox(hWnd, messageBoxText, Caption, messageBoxType);

            Monitor.Enter(syncObject);
            Array.Copy(this.messageBoxDetails, id + 1, this.messageBoxDetails, id, this.messageBoxDetails.Length - (id + 1));
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length - 1);
            Monitor.Exit(syncObject);
            // Maps the Win32 return IDs back to WPF results: 1 is OK, 2 is Cancel, 6 is Yes and 7
            // is No. Any other code becomes None.
            switch (rc)
            {
                case 1:
                    return MessageBoxResult.OK;
                case 2:
                    return MessageBoxResult.Cancel;
                case 6:
                    return MessageBoxResult.Yes;
                case 7:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.None;
            }
        }

        /// <summary>
        /// Show Exception MessageBox
        /// </summary>
        /// <param name="messageBoxText">show text</param>
        /// <param name="messageBoxIcon">icon type</param>
        /// <param name="errorInfo">errorInfo</param>
        public void ShowExcept(string messageBoxText, MessageBoxImage messageBoxIcon, string errorInfo)
        {
            // Only one exception window is kept; showing another closes the previous one first.
            this.HideExcept();
            this.exceptionMessageBox = new ExceptionMessageBox();
            this.exceptionMessageBox.Show(messageBoxText, Caption, messageBoxIcon, errorInfo);
        }

        /// <summary>
        /// Hide Exception MessageBox
        /// </summary>
        public void HideExcept()
        {
            if (this.exceptionMessageBox != null)
            {
                this.exceptionMessageBox.Close();
            }
        }

        /// <summary>
        /// Show H.264 Lisence Agreement
        /// </summary>
        public MessageBoxResult ShowH264EULA()
        {
            // Replaces any licence window still open, then returns the result the new window
            // reports.
            this.HideH264EULA();
            this.h264EULAWindow = new H264EULAWindow();
            return this.h264EULAWindow.Show(this.Caption);
        }

        /// <summary>
        /// Hide H.264 Lisence Agreement
        /// </summary>
        public void HideH264EULA()
        {
            if (this.h264EULAWindow != null)
            {
                this.h264EULAWindow.Close();
            }
        }

        /// <summary>
        /// Hide all MessageBox
        /// </summary>
        public void HideAll()
        {
            this.HideModeless();
            this.HideExcept();
            this.HideH264EULA();
            // Walks from newest to oldest so the most recent box is dismissed first. Entries whose
            // handle was never recorded are skipped.
            for (int id = this.messageBoxDetails.Length - 1; id >= 0; id--)
            {
                if (this.messageBoxDetails[id].WindowHandle != IntPtr.Zero)
                {
                    ButtonID buttonID;
                    switch (this.messageBoxDetails[id].displayedMessageBoxButtonType)
                    {
                        // A YesNo box has no Cancel button, so it is closed by pressing No. Every
                        // other type receives Cancel.
                        case MessageBoxButton.YesNo:
                            buttonID = ButtonID.IDNO;
                            break;
                        default:
                            buttonID = ButtonID.IDCANCEL;
                            break;
                    }

                    NativeMethods.SendMessage(this.messageBoxDetails[id].WindowHandle, 
                        WM_COMMAND, new IntPtr((int)buttonID), IntPtr.Zero);
                }
            }
        }
        #endregion

        #region callback
        /// <summary>
        /// Thread CBT hook callback. On HCBT_ACTIVATE, wParam is the handle of the window being
        /// activated. The callback stores that handle in the newest entry, unhooks at once so later
        /// windows are not caught, and releases the lock taken by the showing method. Other hook
        /// codes are passed along the hook chain.
        /// </summary>
        private IntPtr CBTProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == HCBT_ACTIVATE)
            {
                if (this.messageBoxDetails[this.messageBoxDetails.Length - 1] != null)
                {
                    this.messageBoxDetails[this.messageBoxDetails.Length - 1].WindowHandle = wParam;
                }
                NativeMethods.UnhookWindowsHookEx(this.hookPlocHandle);
                this.hookPlocHandle = IntPtr.Zero;
                Monitor.Exit(syncObject);
            }
            else
            {
                NativeMethods.CallNextHookEx(this.hookPlocHandle, nCode, wParam, lParam);
            }

            return IntPtr.Zero;
        }
        #endregion
    }
}
