/*
 * Wraps a native HTML view window in a Windows Forms control for Windows CE. Init creates an
 * intermediate window through CreateBrowserWindow, which reports notifications to a private
 * MessageWindow. It then creates a DISPLAYCLASS child inside that window, whose style is built
 * from the boolean properties. Every later operation sends or posts DTM_ messages to that child
 * and returns early while its handle is still zero, so Init must succeed before navigation, HTML
 * text or setting changes reach the control. WM_NOTIFY messages are decoded into NM_HTMLVIEW and
 * passed to OnBrowserNotification, which keeps only those whose sender ID matches this instance
 * and raises the matching event.
 */
namespace CyroTo.Controls
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Reflection;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.WindowsCE.Forms;
	
	#region Delegate/Structs
	/// <summary>
	/// Signature of every notification event; e holds the notification decoded from native memory.
	/// </summary>
	public delegate void BrowserEventHandler(object sender, NM_HTMLVIEW e);

	/// <summary>
	/// Notification header as read from the first 12 bytes of the native message; the reads treat
	/// each field, the handle included, as 32 bits.
	/// </summary>
	public struct NMHDR {
		public IntPtr hwndFrom;
		public int idFrom;
		public BrowserNotifications code;
	}
    // NM_HTMLVIEW
	public class NM_HTMLVIEW {
        public NMHDR hdr;
        public string szTarget;
        public string szData;
        /// <summary>
        /// Raw 32-bit value from offset 20, kept as read without interpretation.
        /// </summary>
        public int dwCookieOrFlags;
        public string szExInfo;
        /// <summary>
        /// Copies the notification out of native memory at address, which must stay valid for the
        /// duration of the call. A negative idFrom stops after the header, so the four payload
        /// fields stay null or zero.
        /// </summary>
        internal NM_HTMLVIEW(IntPtr address) {
            this.hdr.hwndFrom = (IntPtr)Marshal.ReadInt32(address, 0);
            this.hdr.idFrom = Marshal.ReadInt32(address, 4);
            this.hdr.code = (BrowserNotifications)Marshal.ReadInt32(address, 8);
            if (this.hdr.idFrom < 0) return;
            // The fields follow the 12-byte header at 12, 16, 20 and 24.
            IntPtr strPtr = (IntPtr)Marshal.ReadInt32(address, 12);
            this.szTarget = this.UnmarshalString(strPtr);
            strPtr = (IntPtr)Marshal.ReadInt32(address, 16);
            this.szData = this.UnmarshalString(strPtr);
            this.dwCookieOrFlags = Marshal.ReadInt32(address, 20);
            strPtr = (IntPtr)Marshal.ReadInt32(address, 24);
            this.szExInfo = this.UnmarshalString(strPtr);
        }

        /// <summary>
        /// Reads a zero-terminated single-byte string: the first loop counts the bytes before the
        /// terminator, the second copies them, and ASCII decoding maps each byte to one character.
        /// For bytes 'h','i',0 the length is 2 and the result is "hi"; a null pointer yields null
        /// and an immediate terminator yields an empty string.
        /// </summary>
        private unsafe string UnmarshalString(IntPtr p) {
            if (p == IntPtr.Zero) return null;
            int length = 0;
            byte* pByte = (byte*)p;
            while (*pByte++ != 0) {
                length++;
            }
            byte[] bytes = new byte[length];
            pByte = (byte*)p;
            int index = 0;
            while (*pByte != 0)
            {
                bytes[index++] = *pByte++;
            }
            return Encoding.ASCII.GetString(bytes, 0, length);
        }
	}
	
	#region Notifications Enum Types
	/// <summary>
	/// Codes compared against hdr.code in OnBrowserNotification; NM_BASE and NM_CONTEXTMENU have no
	/// case there and are dropped.
	/// </summary>
	public enum BrowserNotifications {
		NM_HOTSPOT = 0x465,
		NM_INLINE_IMAGE = 0x466,
		NM_INLINE_SOUND = 0x467,
		NM_TITLE = 0x468,
		NM_META = 0x469,
		NM_BASE = 0x46A,
		NM_CONTEXTMENU = 0x46B,
		NM_INLINE_XML = 0x46C,
		NM_BEFORENAVIGATE = 0x46D,
		NM_DOCUMENTCOMPLETE = 0x46E,
		NM_NAVIGATECOMPLETE = 0x46F,
		NM_TITLECHANGE = 0x470,
		NM_INLINE_STYLE = 0x471
	}
	
	#endregion
	#endregion

	#region Browser Class
	/// <summary>
	/// Control whose visible content is a native window placed over it; the hiding Visible,
	/// Location and Size members mirror changes onto that window.
	/// </summary>
	public class Browser : Control
    {
        #region Constants and Definitions
		/// <summary>
		/// Shared counter incremented by each constructor; its old value becomes instNo, so the
		/// first Browser gets child ID 10 and the second 11.
		/// </summary>
		private static int nInstance = 0;
		const uint WS_CHILD = 0x40000000;
		const uint WS_VISIBLE = 0x10000000;
		const uint WS_CLIPSIBLINGS = 0x04000000;
		const uint WS_BORDER = 0x00800000;
		const uint WS_POPUP = 0x80000000;
		const int SM_CYCAPTION = 4; // Caption Height
		const int SM_CXBORDER = 5; // Windows Border Width
		const int SM_CYBORDER = 6;	// Windows Border Height
		const int GWL_WNDPROC = -4; // Window Procedure Address
		const int GWL_STYLE = -16; // Window Styles
		const int GWL_USERDATA = -21; // Per Window User Data
		const int HWND_TOP = 0; // Not always TOPMOST
		const int HWND_TOPMOST = -1;
		const int HWND_NOTOPMOST = -2;
		const int HWND_BOTTOM = 1;

		const int SWP_NOSIZE = 0x0001; // Retains the current size
		const int SWP_NOMOVE = 0x0002; // Retains the current position 
		const int SWP_NOZORDER = 0x0004; // Retains the current z-order
		const int SWP_NOACTIVATE = 0x0010; // Doesn't active
		const int SWP_FRAMECHANGED = 0x0020; // Apply new frame styles
		const int SWP_SHOWWINDOW = 0x0040; // Show the window
		const int SWP_HIDEWINDOW = 0x0080; // Hide the window
		
		const int WM_CLOSE					= 0x0010;
		const int WM_USER					= (0x0400);
		/// <summary>
		/// Messages understood by the HTML child window; each one here is sent or posted to
		/// hHtmlWnd.
		/// </summary>
		const int DTM_ADDTEXTW				= (WM_USER + 102);
		const int DTM_ENDOFSOURCE			= (WM_USER + 104);
		const int DTM_ENABLESHRINK			= (WM_USER + 107);
		const int DTM_ENABLECONTEXTMENU		= (WM_USER + 110);
		const int DTM_CLEAR					= (WM_USER + 113);
		const int DTM_ENABLECLEARTYPE		= (WM_USER + 114);
		const int	DTM_ENABLESCRIPTING		= (WM_USER + 115);
		const int	DTM_ZOOMLEVEL			= (WM_USER + 116);
		const int	DTM_LAYOUTWIDTH			= (WM_USER + 117);
		const int	DTM_LAYOUTHEIGHT		= (WM_USER + 118);
		const int	DTM_NAVIGATE			= (WM_USER + 120);
		const int	DTM_INTEGRALPAGING		= (WM_USER + 121);
		const int	DTM_STOP				= (WM_USER + 125);
		const int DTM_ADDSTYLE				= (WM_USER + 126);
		
		/// <summary>
		/// Extra style bits OR-ed with the WS_ flags when Init builds the child window's style.
		/// </summary>
		const uint HS_NOFITTOWINDOW = 0x000001u;
		const uint HS_CONTEXTMENU   = 0x000002u;
		const uint HS_CLEARTYPE = 0x000004u;
		const uint HS_NOSCRIPTING = 0x000008u;
		const uint HS_INTEGRALPAGING = 0x000010u;
		const uint HS_NOSCROLL = 0x000020u;
		const uint HS_NOIMAGES = 0x000040u;
		const uint HS_NOSOUNDS = 0x000080u;
		const uint HS_NOACTIVEX = 0x000100u;
		const uint HS_NOSELECTION = 0x000200u;
		const uint HS_NOFOCUSRECT = 0x000400u;
		
		/// <summary>
		/// Base child-window ID; instNo is added so each instance's notifications can be told
		/// apart.
		/// </summary>
		const int	IDC_HTMLVIEW			= 10;

		#endregion
		
        /// <summary>
        /// Hidden window whose handle CreateBrowserWindow receives as the notification target.
        /// </summary>
        BrowserMessageWindow wnd;
        /// <summary>
        /// Window returned by CreateBrowserWindow; it is the parent of hHtmlWnd and is placed,
        /// shown and hidden in screen coordinates.
        /// </summary>
        private IntPtr hMidWnd;
        /// <summary>
        /// The DISPLAYCLASS child; zero until Init succeeds and again after Dispose, and each
        /// method that messages it checks this first.
        /// </summary>
        private IntPtr hHtmlWnd;
        private int instNo;

		#region DLL Declarations
		[DllImport("Coredll.dll")]
		private static extern uint GetModuleHandle(string module);
		[DllImport("Coredll.dll")]
		static extern IntPtr FindWindow(string className, string wndName);
		[DllImport("Coredll.dll")]
		private static extern uint PostMessage(IntPtr hwnd, int msg,
			uint wParam, uint lParam);
		[DllImport("Coredll.dll", EntryPoint="PostMessage")]
		private static extern uint PostStrMessage(IntPtr hwnd, int msg,
			uint wParam, string lParam);
		[DllImport("Coredll.dll")]
		private static extern uint SendMessage(IntPtr hwnd, int msg,
			uint wParam, uint lParam);
		[DllImport("Coredll.dll", EntryPoint="SendMessage")]
		private static extern uint SendStrMessage(IntPtr hwnd, int msg,
			uint wParam, string lParam);
		[DllImport("coredll.dll")]
		private static extern int SetForegroundWindow( IntPtr hWnd );
		[DllImport("coredll.dll")]
		private static extern int UpdateWindow( IntPtr hWnd );
		[DllImport("coredll.dll")]
		private static extern int ShowWindow( IntPtr hWnd, int nCmdShow );
		[DllImport("Coredll.dll")]
		static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName,
			string lpWindowName, uint dwStyle, int x, int y, int nWidth,
			int nHeight, IntPtr hWndParent, int hMenu,
			uint hInstance, string lpParam);
		[DllImport("coredll.dll")]
		private static extern IntPtr SetCapture(IntPtr hWnd);
		[DllImport("coredll.dll")]
		private static extern IntPtr GetCapture();
		[DllImport("coredll.dll")]
		private static extern int GetSystemMetrics(int nIndex);
		[DllImport("coredll.dll")]
		private static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
		[DllImport("coredll.dll")]
		private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("coredll.dll")]
		private static extern IntPtr SetParent(IntPtr hWnd, IntPtr newParent);
		[DllImport("coredll.dll")]
		private static extern int SetWindowPos(IntPtr hWnd, int hWndInsertAfter,
			int X, int Y, int cx, int cy, uint uFlags);
		/// <summary>
		/// Creates the intermediate window under hWnd that sends its notifications to hNotify.
		/// </summary>
		[DllImport("PDABrowser.dll")]
		private static extern IntPtr CreateBrowserWindow(IntPtr hWnd, IntPtr hNotify);
		/// <summary>
		/// Registers the HTML control for the given module; Init treats a return of 0 as failure.
		/// </summary>
		[DllImport("htmlview.dll")]
		private static extern int InitHTMLControl(uint hInst);
		#endregion
		
		/// <summary>
		/// Obtains a control's native handle by briefly giving it mouse capture and reading back
		/// the capturing window, then restores whichever window held capture before.
		/// </summary>
		private static IntPtr GetHWnd(Control ctrl) {
			IntPtr temp = GetCapture();
			ctrl.Capture = true;
			IntPtr rVal = GetCapture();
			ctrl.Capture = false;
			SetCapture(temp);
			return rVal;
		}
        #region Non-Supported Properties/Methods
        /// <summary>
        /// These getters hide the base members and always return null or Color.Empty; none has a
        /// setter on this type.
        /// </summary>
        public new System.Windows.Forms.ContextMenu ContextMenu { get { return null; } }
        public new Color BackColor { get {return Color.Empty;} }
        public new Color ForeColor { get {return Color.Empty;} }
        public new Font Font { get { return null; } }
        #endregion


		#region Browser Properties
        bool contextMenu = false;
		/// <summary>
		/// Stored for the style built at Init; once the window exists, the change is also posted to
		/// it as 1 or 0.
		/// </summary>
		public bool BrowserContextMenu {
			get { return contextMenu; }
			set { contextMenu = value; 
				if(hHtmlWnd != IntPtr.Zero)
					PostMessage(hHtmlWnd, DTM_ENABLECONTEXTMENU, 0, contextMenu ? 1u : 0u);
			}
		}
		bool cleartype = false;
		public bool ClearType {
			get { return cleartype; }
			set { cleartype = value; 
				if(hHtmlWnd != IntPtr.Zero)
					PostMessage(hHtmlWnd, DTM_ENABLECLEARTYPE, 0, cleartype ? 1u : 0u); 
			}
		}
		bool noscripting = false;
		/// <summary>
		/// Like the other No properties below, only read when Init builds the window style, so a
		/// change after Init does not reach the live window.
		/// </summary>
		public bool NoScripting {
			get { return noscripting; }
			set { noscripting = value; }
		}
		bool noscroll = false;
		public bool NoScroll {
			get { return noscroll; }
			set { noscroll = value; }
		}
		bool noimages = false;
		public bool NoImages {
			get { return noimages; }
			set { noimages = value; }
		}
		bool nosounds = false;
		public bool NoSounds {
			get { return nosounds; }
			set { nosounds = value; }
		}
		bool noactivex = false;
		public bool NoActiveX {
			get { return noactivex; }
			set { noactivex = value; }
		}
		bool noselection = false;
		public bool NoSelection {
			get { return noselection; }
			set { noselection = value; }
		}
		
		#endregion
		
		/// <summary>
		/// Passed unchanged as the wParam of DTM_NAVIGATE.
		/// </summary>
		public enum NavigationFlags : uint
		{
			NAVIGATEFLAG_REFRESH            = 0x00000020, // The engine should navigate to the specified URL reloading the page, even if it's in the cache
			NAVIGATEFLAG_RELATIVE           = 0x00000040, // The text navigated should be interpreted as a relative path
			NAVIGATEFLAG_ENTERED            = 0x00000080, // The user manually entered the URL
			NAVIGATEFLAG_IGNORETARGET       = 0x00000200, // The engine should not attempt to use the target frame specified in s
			NAVIGATEFLAG_GETFROMCACHE       = 0x00000400, // Only get the data from the cache; if it isn't there, request from the server
			NAVIGATEFLAG_NOCACHE            = 0x00001000, // Don't cache this data.
			NAVIGATEFLAG_RESYNCHRONIZE      = 0x00002000, // Perform an If-Modified-Since request from the server if the data is in the cache
			NAVIGATEFLAG_RELOAD             = 0x00004000  // Only get the data from the server.
		}
		
		#region Browser Setting Properties
        ZoomLevel zoom = ZoomLevel.Default;
		/// <summary>
		/// Zoom step posted as DTM_ZOOMLEVEL once the window exists; Default posts nothing.
		/// </summary>
		public ZoomLevel TextSize {
			get { return zoom; }
			set { 
				zoom = value;
				ZoomUpdate();
			}
		}
		bool border = false;
		/// <summary>
		/// Decides the initial border in Init and toggles WS_BORDER on the live child afterwards.
		/// </summary>
		public bool Border {
			get { return border; }
			set {
				border = value;
				BorderUpdated();
			}
		}

        #region Hidden Properties
        /// <summary>
        /// Routes through Show and Hide so the native window's visibility follows the control.
        /// </summary>
        public new bool Visible { 
            get {
                return base.Visible;
            }
            set {
                if (value) Show();
                else Hide();
            }
        }
        /// <summary>
        /// Setting it also moves the native windows through SizeLocationUpdated.
        /// </summary>
        public new Point Location {
            get {
                return base.Location;
            }
            set {
                base.Location = value;
                SizeLocationUpdated();
            }
        }
        public new Size Size {
            get {
                return base.Size;
            }
            set {
                base.Size = value;
                SizeLocationUpdated();
            }
        }
        #endregion

        /// <summary>
        /// Setting the text re-navigates to it through Refresh, with the refresh flag, when the
        /// window already exists.
        /// </summary>
        public override string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
                this.Refresh();
            }
        }
		
		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// Only prepares state; no native window exists until Init is called.
		/// </summary>
		public Browser() {
			wnd = new BrowserMessageWindow(this);
			this.hMidWnd = IntPtr.Zero;
			this.hHtmlWnd = IntPtr.Zero;
			this.instNo = Browser.nInstance++;
		}
		/// <summary>
		/// Releases the native handles and the message window so no later call sends messages to
		/// them.
		/// </summary>
		protected override void Dispose(bool bDispose){
			// WM_CLOSE is sent synchronously to the outer window; hHtmlWnd is only zeroed, since
			// it was created inside hMidWnd.
			if(hMidWnd != IntPtr.Zero)
			{
				SendMessage(hMidWnd, WM_CLOSE, 0, 0);
				this.hMidWnd = IntPtr.Zero;
				this.hHtmlWnd = IntPtr.Zero;
			}
			// The message window is a managed object, so it is disposed only on the explicit path.
			if(bDispose) wnd.Dispose();
			base.Dispose( bDispose );
		}
		#endregion

		#region Method Implementations
		/// <summary>
		/// Returns true at once if already initialised, so a second call does nothing. Returns
		/// false if the control can't be registered or the child window can't be created;
		/// properties set before this call decide the child's style.
		/// </summary>
		public bool Init() {
			if(hHtmlWnd != IntPtr.Zero) return true;
			// The module name is passed with an explicit terminator.
			string curModule = Assembly.GetExecutingAssembly().GetName().CodeBase + "\0";
			uint hInst = Browser.GetModuleHandle(curModule);
			if(Browser.InitHTMLControl(hInst) == 0) 
				return false;
			// Get Form Window Handle
			IntPtr hFormWnd = Browser.GetHWnd(this);

			// Create the browser window and pass the notify callback; one left by a failed Init
			// is used again
			if(hMidWnd == IntPtr.Zero)
				hMidWnd = Browser.CreateBrowserWindow(hFormWnd, wnd.Hwnd);

			Point loc = new Point(this.Location.X, this.Location.Y);
			loc = this.PointToScreen(loc);

			uint style = WS_VISIBLE | WS_CHILD;
            // The child is always created with WS_VISIBLE, so a hidden control hides the outer
            // window instead.
            if (!this.Visible)
			    Browser.SetWindowPos(hMidWnd, HWND_TOP, 0, 0, 0, 0,
				    SWP_NOSIZE + SWP_NOMOVE + SWP_NOZORDER + SWP_HIDEWINDOW);
			if(border) style = style | WS_BORDER;
			if(contextMenu) style = style | HS_CONTEXTMENU;
			if(cleartype) style = style | HS_CLEARTYPE; 
			if(noscripting) style = style | HS_NOSCRIPTING;
			if(noimages) style = style | HS_NOIMAGES;
			if(nosounds) style = style | HS_NOSOUNDS;
			if(noactivex) style = style | HS_NOACTIVEX;
			if(noselection) style = style | HS_NOSELECTION;
			if(noscroll) style = style | HS_NOSCROLL;
			// Create the child IE4 control window
			hHtmlWnd = CreateWindowEx(0, "DISPLAYCLASS\0", "\0", style, 0, 0,
				Size.Width, Size.Height, hMidWnd, (IDC_HTMLVIEW + instNo), hInst, null);
			// If we successfully created the window, then show it, apply the
			// settings and return true, otherwise, return false
			if(hHtmlWnd != IntPtr.Zero) {
				Browser.ShowWindow(hHtmlWnd, 1);
				Browser.UpdateWindow(hHtmlWnd);
				Browser.SetForegroundWindow(hHtmlWnd);
				// Enables shrink-to-fit; ZoomUpdate then applies any non-default zoom, and a Text
				// set before Init is navigated to now.
				Browser.PostMessage(hHtmlWnd, DTM_ENABLESHRINK, 0, 1);
				ZoomUpdate();
                if (Text != "") Navigate(Text, (NavigationFlags)0);
				return true;
			} else
				return false;
		}
		/// <summary>
		/// Posts the ZoomLevel number itself, 0 for Smallest up to 4 for Largest; Default (-1)
		/// leaves the control's own size untouched.
		/// </summary>
		private void ZoomUpdate() {
			if(hHtmlWnd == IntPtr.Zero) return;
			if(zoom != ZoomLevel.Default)
				Browser.PostMessage(hHtmlWnd, DTM_ZOOMLEVEL, 0, (uint)zoom);
		}
		/// <summary>
		/// A style read of 0 is taken as failure and nothing changes. SWP_FRAMECHANGED makes the
		/// new frame style take effect without moving or resizing the window.
		/// </summary>
		private void BorderUpdated() {
			if(hHtmlWnd == IntPtr.Zero) return;
			uint style = Browser.GetWindowLong(hHtmlWnd, GWL_STYLE);
			if(style != 0) {
				if(this.border)
					style = style | WS_BORDER;
				else
					style = style & ((uint)~WS_BORDER);
				Browser.SetWindowLong(hHtmlWnd, GWL_STYLE, style);
				Browser.SetWindowPos(hHtmlWnd, HWND_TOP, 0, 0, 0, 0,
					SWP_NOSIZE + SWP_NOMOVE + SWP_NOZORDER + SWP_FRAMECHANGED);
			}
		}
		/// <summary>
		/// Places the outer window at the control's screen position, found through Parent, and
		/// fills it with the child at 0,0. For example, Location (10,20) in a parent whose client
		/// origin is at screen (0,26) puts the outer window at (10,46). With Visible false the
		/// flags are 0, which moves and resizes without showing.
		/// </summary>
		private void SizeLocationUpdated() {
			if(hHtmlWnd == IntPtr.Zero) return;
			Point loc = new Point(this.Location.X, this.Location.Y);
			loc = this.Parent.PointToScreen(loc);
			if(Visible) {
				Browser.SetWindowPos(hMidWnd, HWND_TOP, loc.X, loc.Y,
					Size.Width, Size.Height, SWP_SHOWWINDOW);
				Browser.SetWindowPos(hHtmlWnd, HWND_TOP, 0, 0,
					Size.Width, Size.Height, SWP_SHOWWINDOW);
			} else {
				Browser.SetWindowPos(hMidWnd, HWND_TOP, loc.X, loc.Y,
					Size.Width, Size.Height, 0);
				Browser.SetWindowPos(hHtmlWnd, HWND_TOP, 0, 0,
					Size.Width, Size.Height, 0);
			}
		}
		/// <summary>
		/// base.Visible is updated even before Init, so that Init later keeps the window hidden.
		/// </summary>
		public void Hide() {
			base.Visible = false;
			if(hHtmlWnd == IntPtr.Zero) return;
			Browser.SetWindowPos(hMidWnd, HWND_TOP, 0, 0, 0, 0,
				SWP_NOSIZE + SWP_NOMOVE + SWP_NOZORDER + SWP_HIDEWINDOW);
		}
		public void Show() {
			base.Visible = true;
			if(hHtmlWnd == IntPtr.Zero) return;
			Browser.SetWindowPos(hMidWnd, HWND_TOP, 0, 0, 0, 0,
				SWP_NOSIZE + SWP_NOMOVE + SWP_NOZORDER + SWP_SHOWWINDOW);
		}
		/// <summary>
		/// Reloads the current Text; Navigate ignores an empty Text.
		/// </summary>
		public override void Refresh() {
			if(hHtmlWnd == IntPtr.Zero) return;
			this.Navigate(this.Text, NavigationFlags.NAVIGATEFLAG_REFRESH);
			Browser.SetForegroundWindow(hHtmlWnd);
		}
		/// <summary>
		/// Setting Text runs Refresh, which navigates with the refresh flag, before this method
		/// navigates again with no flags.
		/// </summary>
		private void Navigate(string url) {
			if(hHtmlWnd == IntPtr.Zero) return;
			this.Text = url;
			string temp = url + "\0";
			this.Navigate(temp, (NavigationFlags)0);
			Browser.SetForegroundWindow(hHtmlWnd);
		}
		/// <summary>
		/// Does nothing without a window, for an empty url or for a lone terminator. The url gets a
		/// trailing '\0' unless it already ends in one, so "a.htm" is posted as "a.htm\0". A
		/// visible control first raises its window with SWP_SHOWWINDOW.
		/// </summary>
		public void Navigate(string url, NavigationFlags flag) {
			if(hHtmlWnd == IntPtr.Zero || url.Length == 0 || url == "\0") return;
			if(this.Visible)
				Browser.SetWindowPos(hMidWnd, HWND_TOP, 0, 0, 0, 0,
					SWP_NOSIZE + SWP_NOMOVE + SWP_NOZORDER + SWP_SHOWWINDOW);
			string temp = url;
			if(url[url.Length-1] != '\0')
				temp = temp + "\0";
			Browser.PostStrMessage(hHtmlWnd, DTM_NAVIGATE, (uint)flag, temp);
		}
		/// <summary>
		/// Both messages are sent synchronously: DTM_ADDTEXTW adds html and DTM_ENDOFSOURCE at once
		/// ends the source, so each call supplies one complete source.
		/// </summary>
		public void ShowHtml(string html) {
			if(hHtmlWnd == IntPtr.Zero) return;
			Browser.SendStrMessage(hHtmlWnd, DTM_ADDTEXTW, 0, html);
			Browser.SendMessage(hHtmlWnd, DTM_ENDOFSOURCE, 0, 0);
		}
		/// <summary>
		/// Sent synchronously, so the stop is handled before focus returns to the child.
		/// </summary>
		public void Stop() {
			if(this.hHtmlWnd == IntPtr.Zero) return;
			Browser.SendMessage(this.hHtmlWnd, DTM_STOP, 0, 0);
			Browser.SetForegroundWindow(this.hHtmlWnd);
		}
		/// <summary>
		/// Posted, so the clear is queued rather than handled before return.
		/// </summary>
		public void Clear() {
			if(this.hHtmlWnd == IntPtr.Zero) return;
			PostMessage(this.hHtmlWnd, DTM_CLEAR, 0, 0);
			Browser.SetForegroundWindow(this.hHtmlWnd);
		}
		#endregion
		
		#region Events
		/// <summary>
		/// Each event is raised by OnBrowserNotification for its matching code, and only for this
		/// instance's child ID.
		/// </summary>
		public event BrowserEventHandler Hotspot;
		public event BrowserEventHandler InlineImage;
		public event BrowserEventHandler InlineSound;
		public event BrowserEventHandler Title;
		public event BrowserEventHandler Meta;
		public event BrowserEventHandler InlineXml;
		public event BrowserEventHandler BeforeNavigate;
		public event BrowserEventHandler DocumentComplete;
		public event BrowserEventHandler NavigateComplete;
		public event BrowserEventHandler TitleChanged;
		public event BrowserEventHandler InlineStyle;

		#endregion
		
		#region BrowserMessageWindow
		/// <summary>
		/// Receives the native window's notifications and passes WM_NOTIFY on to the owning
		/// Browser.
		/// </summary>
		private class BrowserMessageWindow : MessageWindow
		{
			private Browser m_parent;
			public BrowserMessageWindow( Browser parent)
			{
				m_parent = parent;
			}
			protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m) 
			{
				NM_HTMLVIEW nm;
				switch (m.Msg) 
				{
					// lParam points at the notification, which is copied into managed fields
					// before the handler runs.
					case 0x004E : // WM_NOTIFY
						nm = new NM_HTMLVIEW(m.LParam);
						m_parent.OnBrowserNotification(nm);
						break;
				}
				// Every message, handled or not, still reaches the base procedure.
				base.WndProc(ref m);  
			}
		}
		#endregion

		/// <summary>
		/// A notification whose sender ID differs from IDC_HTMLVIEW plus instNo is ignored, such as
		/// one from another Browser's child; for instNo 1 only ID 11 passes. Codes without a case
		/// are dropped.
		/// </summary>
		protected virtual void OnBrowserNotification(NM_HTMLVIEW e) {
			if(e.hdr.idFrom != (instNo+IDC_HTMLVIEW)) return;
			switch(e.hdr.code) {
				case BrowserNotifications.NM_BEFORENAVIGATE:
					if(BeforeNavigate!=null) BeforeNavigate(this, e);
					break;
				case BrowserNotifications.NM_DOCUMENTCOMPLETE:
					if(DocumentComplete!=null) DocumentComplete(this, e);
					break;
				case BrowserNotifications.NM_HOTSPOT:
					if(Hotspot!=null) Hotspot(this, e);
					break;
				case BrowserNotifications.NM_INLINE_IMAGE:
					if(InlineImage!=null) InlineImage(this, e);
					break;
				case BrowserNotifications.NM_INLINE_SOUND:
					if(InlineSound!=null) InlineSound(this, e);
					break;
				case BrowserNotifications.NM_INLINE_STYLE:
					if(InlineStyle!=null) InlineStyle(this, e);
					break;
				case BrowserNotifications.NM_INLINE_XML:
					if(InlineXml!=null) InlineXml(this, e);
					break;
				case BrowserNotifications.NM_META:
					if(Meta!=null) Meta(this, e);
					break;
				case BrowserNotifications.NM_NAVIGATECOMPLETE:
					if(NavigateComplete!=null) NavigateComplete(this, e);
					break;
				case BrowserNotifications.NM_TITLE:
					if(Title!=null) Title(this, e);
					break;
				case BrowserNotifications.NM_TITLECHANGE:
					if(TitleChanged!=null) TitleChanged(this, e);
					break;
			}
		}
	}
	#endregion
}
