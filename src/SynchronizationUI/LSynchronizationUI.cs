/*
 * Shows the Synchronizer's questions and messages to the user in modal message boxes, all under
 * one shared title. The Ask-based methods return true only when the user answers Yes, while the
 * Show-based ones just inform. ShowValidationWindow builds a form at run time that lists
 * downloaded document paths, all checked at first, and returns the ones still checked once the
 * window closes.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Calbelia.Pen.SynchronizationUI
{
	/// <summary>
	/// The questions and messages the Synchronizer shows to the user
	/// </summary>
	public class LSynchronizationUI
	{
		/// <summary>
		/// Title of every message box and of the validation window.
		/// </summary>
		protected const string Caption = "Pen Synchronizer";

		public string UntitledDocName
		{
			get { return "Untitled"; }
		}

		/// <summary>
		/// Ends with a space so that a number appended to it reads as, for example, "Page 3".
		/// </summary>
		public string PageString
		{
			get { return "Page "; }
		}

		public bool AskIfSynchronizeNewPen()
		{
			return Ask("A new pen is docked. Do you want to synchronize it with this computer?");
		}

		public bool AskIfStartSync()
		{
			return Ask("A pen is docked. Do you want to synchronize it now?");
		}

		public bool DownloadMissingPADAndTemplate()
		{
			return Ask("The description of this paper is missing. Do you want to download it?");
		}

		public void UnknownPaper()
		{
			Show("This paper is unknown: its pages are saved as plain drawings.");
		}

		public void LimitedApplication(string PreferredService, string CurrentService)
		{
			Show("The pages of " + PreferredService + " are handled by " + CurrentService + ", with fewer features.");
		}

		public void MissingApplication(string PreferredService)
		{
			Show("No application is installed to handle the pages of " + PreferredService + ".");
		}

		public void NotificationError(LplsLib.ErrorCodes Error, string ProgId, string Service)
		{
			Show(ProgId + " could not handle the pages of " + Service + " (" + Error + ").");
		}

		public void errorDownloadFailed(LplsLib.ErrorCodes Error, int HttpError)
		{
			Show("The download failed (" + Error + ", HTTP " + HttpError + ").");
		}

		public void errorDownloadFailed(int Error)
		{
			Show("The download failed (" + Error + "): check that the folder My Pen Documents exists.");
		}

		public void LocalCopyError(LplsLib.ErrorCodes Error)
		{
			Show("The pen could not be read (" + Error + ").");
		}

		public void TrainingNotFinalized()
		{
			Show("The training is not finished: tick the Done box of the training page.");
		}

		public void TrainingFailed()
		{
			Show("The training failed: no handwriting was recognized.");
		}

		public void TrainingSucceed()
		{
			Show("The training succeeded.");
		}

		/// <summary>
		/// Lists the downloaded documents, each with a check box
		/// </summary>
		/// <returns>The paths of the checked documents</returns>
		public string[] ShowValidationWindow(ArrayList LastDownloadList)
		{
			Form Window = new Form();
			CheckedListBox List = new CheckedListBox();
			Button Ok = new Button();

			Window.Text = Caption;
			Window.Width = 500;
			List.Dock = DockStyle.Fill;
			List.CheckOnClick = true;
			foreach (string Path in LastDownloadList)
			{
				// Each path starts checked, so closing without unchecking anything returns every
				// path.
				List.Items.Add(Path, true);
			}
			Ok.Text = "OK";
			Ok.Dock = DockStyle.Bottom;
			// Clicking OK closes the modal window, and AcceptButton makes Enter do the same.
			Ok.DialogResult = DialogResult.OK;
			Window.Controls.Add(List);
			Window.Controls.Add(Ok);
			Window.AcceptButton = Ok;
			// Blocks until the window closes. DialogResult is not checked, so closing the window
			// by its close box also returns the checked paths.
			Window.ShowDialog();

			// An empty download list gives an empty array. The cast holds because only strings
			// were added.
			string[] Result = new string[List.CheckedItems.Count];
			List.CheckedItems.CopyTo(Result, 0);
			return Result;
		}

		protected bool Ask(string Question)
		{
			// Any answer other than Yes gives false.
			return MessageBox.Show(Question, Caption, MessageBoxButtons.YesNo) == DialogResult.Yes;
		}

		protected void Show(string Message)
		{
			MessageBox.Show(Message, Caption);
		}
	}
}
