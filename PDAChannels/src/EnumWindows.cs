using System;
using System.Runtime.InteropServices;
using System.Windows.Forms; 

namespace PDAChannels
{
	//Transparent code cannot call unmanaged code. So this mambojambo defines 
	//dll imports to get a window handle from a windows forms control.
	public class EnumWindows
	{
		[DllImport("coredll.dll", EntryPoint="SetCapture")]
		static extern IntPtr SetCapture(IntPtr hWnd);
		[DllImport("coredll.dll", EntryPoint="GetCapture")]
		static extern IntPtr GetCapture();
		public EnumWindows()
		{
		}

		/// <summary>
		/// Remember which window holds capture before borrowing it to read ctrl's handle, so it can
		/// be restored afterwards.
		/// </summary>
		public static IntPtr GetHWnd(Control ctrl)
		{    
			IntPtr hCapture = GetCapture();
			ctrl.Capture = true;
			IntPtr hWnd = GetCapture();
			ctrl.Capture = false;
			SetCapture(hCapture);
			return hWnd;    
		}

	}
}
