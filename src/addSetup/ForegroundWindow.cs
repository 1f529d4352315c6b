/*
 * Provides one shared IWin32Window whose Handle calls GetForegroundWindow on every read. An owner
 * taken from it is whatever window is in front at that moment.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace addSetup
{
	public class ForegroundWindow : IWin32Window
	{
		[DllImport ("user32.dll")]
		private static extern IntPtr GetForegroundWindow();
	   
		static ForegroundWindow _window = new ForegroundWindow();

		private ForegroundWindow ()
		{
		}

		public static IWin32Window Instance
		{
			get
			{ 
				return _window;
			}
		}

		IntPtr IWin32Window.Handle
		{
			get 
			{
				return GetForegroundWindow();
			}
		}
	}
}
