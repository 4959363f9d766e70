using System;
using System.Runtime.InteropServices;

// WinAPI imports

namespace ABControls
{
   public  class DTPicker
    {
        /// <summary>
        /// DTPicker_hWnd is not used in this class.
        /// </summary>
        private int DTPicker_hWnd;
        // for Date Time Picker Declarations 
        private const string DATETIMEPICK_CLASS = "SysDateTimePick32";
        private const int ICC_DATE_CLASSES = 0x100; //INIT DTP BIT MASK
        private const int MCSC_BACKGROUND = 0; //to set calendar control color
        private const int MCSC_TEXT = 1;
        private const int MCSC_TITLEBK = 2;
        private const int MCSC_TITLETEXT = 3;
        private const int MCSC_MONTHBK = 4;
        private const int MCSC_TRAILINGTEXT = 5;
        private const int DTS_UPDOWN = 0x0001; //use UPDOWN instead of MONTHCAL
        private const int DTS_SHOWNONE = 0x0002; //allow a NONE selection
        private const int DTS_SHORTDATEFORMAT = 0x0000; //use the short date format
        private const int DTS_LONGDATEFORMAT = 0x0004; //use the long date format
        /// <summary>
        /// This value also contains the DTS_UPDOWN bit, 0x0001.
        /// </summary>
        private const int DTS_TIMEFORMAT = 0x0009; //use the time format
        private const int DTS_APPCANPARSE = 0x0010; //allow user entered strings 
        private const int DTS_RIGHTALIGN = 0x0020; //right-align popup instead of left
        // Date Time Picker Message Declarations 
        private const int DTM_GETSYSTEMTIME = (0x1000 + 1); //sets a SYSTEMTIME struct to selected date,or is set to all zeros if "none" is selected
        private const int DTM_SETSYSTEMTIME = (0x1000 + 2); //sets system time
        private const int DTM_GETRANGE = (0x1000 + 3);
        private const int DTM_SETRANGE = (0x1000 + 4);//sets minimum & maximum allowable system times.
        private const int DTM_SETFORMATA = (0x1000 + 5); //sets display format of date/time control's calendar if it has one
        private const int DTM_SETFORMATW = (0x1000 + 50); //(wide string) sets display format of date/time control's calendar if it has one
        private const int DTM_SETMCCOLOR = (0x1000 + 6); //control's calendar's colors
        private const int DTM_GETMCCOLOR = (0x1000 + 7); //control's calendar's colors
        private const int DTM_GETMONTHCAL = (0x1000 + 8); //window handle of control's CHILD Month Calendar control
        private const int DTM_SETMCFONT = (0x1000 + 9); //sets font used by control's Month Calendar control
        private const int DTM_GETMCFONT = (0x1000 + 10); //font used by control's Month Calendar control
        // Month Calendar Messages 
        private const int MCM_GETCURSEL = (0x1000 + 1);
        private const int MCM_SETCURSEL = (0x1000 + 2);
        private const int MCM_GETMAXSELCOUNT = (0x1000 + 3);
        private const int MCM_SETMAXSELCOUNT = (0x1000 + 4);
        private const int MCM_GETSELRANGE = (0x1000 + 5);
        private const int MCM_SETSELRANGE = (0x1000 + 6);
        private const int MCM_GETMONTHRANGE = (0x1000 + 7);
        private const int MCM_SETDAYSTATE = (0x1000 + 8);
        private const int MCM_GETMINREQRECT = (0x1000 + 9);
        private const int MCM_SETCOLOR = (0x1000 + 10);
        private const int MCM_GETCOLOR = (0x1000 + 11);
        private const int MCM_SETTODAY = (0x1000 + 12);
        private const int MCM_GETTODAY = (0x1000 + 13);
        private const int MCM_HITTEST = (0x1000 + 14);

        /// <summary>
        /// WS_POPUP needs unchecked because 0x80000000 exceeds int.MaxValue and becomes negative as
        /// an int.
        /// </summary>
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_BORDER = 0x00800000;
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOREDRAW = 0x0008;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SWP_FRAMECHANGED = 0x0020; /* The frame changed: send WM_NCCALCSIZE */
        private const int SWP_SHOWWINDOW = 0x0040;
        private const int SWP_HIDEWINDOW = 0x0080;
        private const int SWP_NOCOPYBITS = 0x0100;
        private const int SWP_NOOWNERZORDER = 0x0200;  /* Don't do owner Z ordering */

        private const int GW_HWNDFIRST = 0;
        private const int GW_HWNDLAST = 1;
        private const int GW_HWNDNEXT = 2;
        private const int GW_HWNDPREV = 3;
        private const int GW_OWNER = 4;
        private const int GW_CHILD = 5;

        /// <summary>
        /// DTPr_hWnd is the handle that every member uses.
        /// </summary>
        private IntPtr DTPr_hWnd;


        [DllImport("Coredll", EntryPoint = "DestroyWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int DestroyWindow(IntPtr hwnd);

        [DllImport("Coredll", EntryPoint = "SetFocus", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SetFocus(IntPtr hwnd);

        [DllImport("Coredll", EntryPoint = "EnableWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int EnableWindow(IntPtr hwnd, int bEnable);

        [DllImport("Coredll", EntryPoint = "GetWindowTextW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int GetWindowText(IntPtr hwnd, char[] lpString, int cch);

        [DllImport("Coredll", EntryPoint = "GetWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);

        [DllImport("Coredll", EntryPoint = "FindWindowW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr FindWindow(char[] lpClassName, char[] lpWindowName);

        [DllImport("Coredll", EntryPoint = "SetWindowPos", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int wFlags);

        [DllImport("Coredll", EntryPoint = "SendMessageW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SendMessageSTR(IntPtr hwnd, int wMsg, int wParam, char[] lParam);

        [DllImport("Coredll", EntryPoint = "SendMessageW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SendMessageLNG(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("Coredll", EntryPoint = "SendMessageW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SendMessageSystemTime(IntPtr hwnd, int wMsg, int wParam, SystemTime lParam);

        [DllImport("Coredll", EntryPoint = "CreateWindowExW", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr CreateWindowEx(int dwExStyle, char[] lpClassName, char[] lpWindowName, int dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, int hMenu, int hInstance, char[] lpParam);

        [DllImport("Commctrl", EntryPoint = "InitCommonControlsEx", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern bool InitCommonControlsEx(ref InitCommonControlsExType init);

#pragma warning disable 169
        /// <summary>
        /// Field order and short width follow the native SYSTEMTIME layout of eight 16-bit values.
        /// Reordering or widening a field shifts every value the control writes back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SystemTime
        {
            public short Year;
            public short Month;
            public short DayOfWeek;
            public short Day;
            public short Hour;
            public short Minute;
            public short Second;
            public short MilliSecond;

            public string ToDBString()
            {
                // D4/D2/D3 pad each field with zeros, so month 3 prints as "03".
                return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}",
                    Year, Month, Day, Hour, Minute, Second, MilliSecond);
            }

            public string ToDateString()
            {
                // Output is month/day/year, such as "3/7/2024": each field is turned into a string
                // first, so no zero padding happens.
                return string.Format("{0:D4}/{1:D2}/{2:D4}", Month.ToString(), Day.ToString(), Year.ToString());
            }
        }
#pragma warning restore 169
        public struct InitCommonControlsExType
        {
            public int dwSize;
            public int dwICC;
        }

        public bool SetDTP_Format(string strFormat)
        {
            try {
                // The format string goes as a null-terminated char array to the wide message. The
                // send result is ignored, so true only means no managed exception was thrown, and a
                // null strFormat returns false.
                SendMessageSTR(DTPr_hWnd, DTM_SETFORMATW, 0, strFormat.PadRight(strFormat.Length + 1, '\0').ToCharArray());
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private string getAPI_Error()
        {
            try {
                // Only meaningful straight after an import declared with SetLastError, before any
                // other native call.
                return "Last WinAPI error No. was: " + Marshal.GetLastWin32Error();
            }
            catch (Exception) {
            }

            return null;
        }

        public void SetDTPFocus()
        {

            SetFocus(DTPr_hWnd);
        }

        /// <summary>
        /// A nonzero bEnable enables the control and zero disables it.
        /// </summary>
        public void DTPEnable(int bEnable)
        {
            EnableWindow(DTPr_hWnd, bEnable);
        }

        /// <summary>
        /// Only the date part is kept, and the time is always midnight. On failure the value is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DTPTime
        {
            get
            {
                return getDTP_Time();
            }
        }

        /// <summary>
        /// Only the date part is sent; the time fields stay zero.
        /// </summary>
        public void DTPicker_SetDate(DateTime newDate)
        {
            SystemTime ourTime = new SystemTime();
            ourTime.Year = (short)newDate.Year;
            ourTime.Month = (short)newDate.Month;
            ourTime.DayOfWeek = (short)newDate.DayOfWeek;
            ourTime.Day = (short)newDate.Day;
            try {
                // wParam 0 is GDT_VALID: the control takes the date given.
                SendMessageSystemTime(DTPr_hWnd, DTM_SETSYSTEMTIME, 0, ourTime);
            }
            catch (Exception) {
            }
        }

        private DateTime getDTP_Time()
        {
            // SystemTime is a class, so the marshaller passes it by reference and the control
            // writes the selected date straight into these fields.
            SystemTime ourTime = new SystemTime();
            try {
                SendMessageSystemTime(DTPr_hWnd, DTM_GETSYSTEMTIME, 0, ourTime);
                // A failed DTM_GETSYSTEMTIME leaves the fields zero, and month and day of zero
                // make the DateTime constructor throw, so the catch leads to DateTime.MinValue. The
                // null branch is never taken, because ourTime was allocated just above and the
                // call cannot replace the reference.
                return ourTime is null ? DateTime.Now : new DateTime(ourTime.Year, ourTime.Month, ourTime.Day);
            }
            catch (Exception) {
            }

            return DateTime.MinValue;
        }

        public IntPtr Load_DTPicker(IntPtr host_hWnd, int cWidth, int cHeight)
        {
            InitCommonControlsExType iccex = default;
            // The native call checks dwSize against the struct size, two ints here.
            iccex.dwSize = Marshal.SizeOf(iccex);
            iccex.dwICC = ICC_DATE_CLASSES;

            // init the needed DTP classes
            InitCommonControlsEx(ref iccex);
            try {
                // The picker is created as a visible bordered child at 0,0 of the host, sized
                // cWidth by cHeight. Because DTS_SHORTDATEFORMAT is zero, the style adds no bits
                // and the control uses its default short date.
                IntPtr retVal = CreateWindowEx(0, (DATETIMEPICK_CLASS + "\0").ToCharArray(), "\0".ToCharArray(), WS_CHILD | WS_VISIBLE | DTS_SHORTDATEFORMAT | WS_BORDER, 0, 0, cWidth, cHeight, host_hWnd, 0, 0, null);

                // A zero handle means creation failed. DTPr_hWnd keeps its earlier value and the
                // caller receives IntPtr.Zero.
                if (IntPtr.Zero.Equals(retVal)) {
                    return IntPtr.Zero;
                }

                // Every other member sends to this handle, so they only act on a control after a
                // successful load. Calling Load_DTPicker again moves them to the new control and
                // leaves the previous window in place.
                DTPr_hWnd = retVal;
                return retVal;
            }
            catch (Exception) {
                return IntPtr.Zero;
            }
        }
    }
}
