// Stand-in for the Windows CE host: the Compact Framework's MessageWindow and Message
// (Microsoft.WindowsCE.Forms), with the members that CyroTo.Controls.Browser uses. Its Hwnd is a
// window of the native coredll stand-in whose messages come back to WndProc.
namespace Microsoft.WindowsCE.Forms
{
	using System;
	using System.Runtime.InteropServices;

	public struct Message
	{
		public IntPtr HWnd { get; set; }
		public int Msg { get; set; }
		public IntPtr WParam { get; set; }
		public IntPtr LParam { get; set; }
		public IntPtr Result { get; set; }
	}

	public class MessageWindow : IDisposable
	{
		delegate IntPtr WndProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential)]
		struct WNDCLASS
		{
			public uint style;
			public WndProcDelegate lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
		}

		[DllImport("coredll.dll")]
		static extern ushort RegisterClass(ref WNDCLASS wc);
		[DllImport("coredll.dll")]
		static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName,
			uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int hMenu,
			uint hInstance, string lpParam);
		[DllImport("coredll.dll")]
		static extern bool DestroyWindow(IntPtr hWnd);

		// One window class for every MessageWindow; each window's messages go to its own object.
		static readonly WndProcDelegate classProc = new WndProcDelegate(ClassWndProc);
		static readonly System.Collections.Hashtable windows = new System.Collections.Hashtable();
		const string ClassName = "MessageWindow";

		readonly IntPtr hwnd;

		public MessageWindow()
		{
			WNDCLASS wc = new WNDCLASS();
			wc.lpfnWndProc = classProc;
			wc.lpszClassName = ClassName;
			RegisterClass(ref wc);
			hwnd = CreateWindowEx(0, ClassName, "", 0, 0, 0, 0, 0, IntPtr.Zero, 0, 0, null);
			lock (windows)
				windows[hwnd] = this;
		}

		/// <summary>Destroys the window; its messages go nowhere after this.</summary>
		public void Dispose()
		{
			lock (windows)
				windows.Remove(hwnd);
			DestroyWindow(hwnd);
		}

		public IntPtr Hwnd
		{
			get { return hwnd; }
		}

		protected virtual void WndProc(ref Message m)
		{
		}

		static IntPtr ClassWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			MessageWindow target;
			lock (windows)
				target = (MessageWindow)windows[hWnd];
			Message m = new Message();
			m.HWnd = hWnd;
			m.Msg = msg;
			m.WParam = wParam;
			m.LParam = lParam;
			if (target != null)
				target.WndProc(ref m);
			return m.Result;
		}
	}
}
