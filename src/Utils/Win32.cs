using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Calbelia.Pen.Utils
{
	public class Win32
	{
		[DllImport("user32.dll")]
		static public extern bool PostMessage(IntPtr Wnd, uint Msg, IntPtr WParam, IntPtr LParam);
	}

	/// <summary>
	/// The My Pen Document program of the suite
	/// </summary>
	public class MyPenDocument
	{
		static public void Launch()
		{
			Process.Start(LRegManager.GetApplicationPath() + "MyPenDocument.exe");
		}
	}
}
