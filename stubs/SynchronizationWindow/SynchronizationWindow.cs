// Stand-in for the suite's download window: a plain window saying that a download is under way, until it is closed.
using System.Windows.Forms;

public class SynchronizationWindow
{
	static void Main()
	{
		Form Window = new Form();
		Label Message = new Label();
		Message.Text = "Your pen is being synchronized...";
		Message.Dock = DockStyle.Fill;
		Window.Text = "Pen Synchronizer";
		Window.Controls.Add(Message);
		Application.Run(Window);
	}
}
