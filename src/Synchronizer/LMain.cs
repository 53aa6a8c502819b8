using System;
using System.Windows.Forms;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Starts the Synchronizer: hands its callback objects to the pen service and the storage handler, then waits for pens.
	/// </summary>
	public class LMain
	{
		[STAThread]
		static void Main()
		{
			LplsLib.PenManagerClass.Connect(new LDockingDirector());
			StorageHandlerLib.StorageHandlerClass.Connect(new LDispatchDirector(), new LSyncManager());
			Application.Run();
		}
	}
}
