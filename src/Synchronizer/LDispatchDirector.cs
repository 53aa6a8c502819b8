/*
 * Handles storage handler callbacks during a download, and most events are forwarded to the
 * LUIManager singleton. When the application finishes, the user validates the downloaded documents
 * and usage counters are recorded in the registry. ProAction.exe is then started on the chosen
 * files, any running ioReader process is signalled, and PenDocument may be launched.
 * Download.KillDownloadWitness runs on several failure paths and when nothing was downloaded.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using StorageHandlerLib;
using Calbelia.Pen.Utils;
using Calbelia.Pen.Document;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Implements an interface to handle callback functions.
	/// </summary>
	public class LDispatchDirector : IDispatchDirector
	{
		protected LUIManager			m_UIManager;
		protected LDocumentsManager		m_DocManager;

		/// <summary>
		/// Constructor
		/// </summary>
		public LDispatchDirector()
		{
			m_UIManager					= LUIManager.GetInstance();
			try
			{
				// If the documents directory is missing, the error is shown and the download
				// window closed, and m_DocManager then stays null.
				m_DocManager				= LDocumentsManager.GetInstance();
			}
			catch (DirectoryNotFoundException)
			{
				m_UIManager.errorDownloadFailed(1);
				m_UIManager.CloseDownloadWindow();
				//kill witness
				Download.KillDownloadWitness();
			}
		}

		#region IDispatchDirector Members

		bool IDispatchDirector.AllowPadDownload()
		{
			return m_UIManager.DownloadMissingPAD();
		}

		void IDispatchDirector.PadDownloadStarted()
		{
			m_UIManager.PadDownloadStarted();
		}

		void IDispatchDirector.PadDownloadDone(StorageHandlerLib.ErrorCodes Error, int httpStatus)
		{
			if (Error != StorageHandlerLib.ErrorCodes.noError )
				m_UIManager.errorPADDownloadFailed((int)Error, httpStatus);
		}

		void IDispatchDirector.LimitedApplication(String PreferredService, String CurrentService)
		{
			m_UIManager.LimitedApplication(PreferredService, CurrentService);
		}

		void IDispatchDirector.MissingApplication(String PreferredService)
		{
			m_UIManager.MissingApplication(PreferredService);
		}

		void IDispatchDirector.NotifyApplicationStarted()
		{
			m_DocManager.Reset();
			m_UIManager.NotifyApplicationStarted();
		}

		void IDispatchDirector.NotifyApplicationProgress(StorageHandlerLib.ErrorCodes Error, String ProgId, String Service)
		{
			if (Error != StorageHandlerLib.ErrorCodes.noError )
				m_UIManager.NotificationError((int)Error, ProgId, Service);
		}

		/// <summary>
		/// This method is called when launching PenReader is done.
		/// If there are elements to display, we launch ProAction
		/// Otherwise we just close the wait screen
		/// </summary>
		void IDispatchDirector.NotifyApplicationDone()
		{
			int status=0;
			m_UIManager.CloseDownloadWindow();
			string[] listOfFiles;
			if(m_DocManager.LastDownloadList.Count != 0)
			{
				// The validation window gets the downloaded list and returns the file paths to
				// pass on; each returned file is opened as an LDocument only to count those whose
				// Done tag is set.
				listOfFiles = m_UIManager.ShowValidationWindow(m_DocManager.LastDownloadList);
				int numAttachedFiles = 0;


				foreach(string file in listOfFiles)
				{
					LDocument doc = new LDocument(file);
					if(doc.EditableEmbeddedTags.Done)
					{
						numAttachedFiles++;
					}
				}

				// The document counter gets the full downloaded count, not the number of files the
				// validation window returned.
				UpdateLDMVariables(m_DocManager.LastDownloadList.Count,numAttachedFiles);

				// now Proaction
				try
				{
                    // The command line is the process mode and the OpenPenDocumentAsFlow action
                    // number, both formatted with the internal culture, followed by each file path
                    // in double quotes so paths with spaces stay one argument.
                    string commandLine = RuleConst.ProcessActionMode.ToString(LResManager.InternalFormat) + " " + ((int)RuleConst.ActionEnum.OpenPenDocumentAsFlow).ToString(LResManager.InternalFormat);
					foreach(string file in listOfFiles)
					{
						commandLine += " \"" + file + "\"";
					}
                    ProcessStartInfo startInfo = new ProcessStartInfo(LRegManager.GetApplicationPath() + "ProAction.exe", commandLine);
					startInfo.CreateNoWindow = true;
					startInfo.UseShellExecute=false;
                    startInfo.WorkingDirectory = LRegManager.GetApplicationPath();
					startInfo.WindowStyle = ProcessWindowStyle.Hidden ;
					// A failure to build or start ProAction only kills the witness; the ioReader
					// and PenDocument steps below still run.
					Process proAction = Process.Start(startInfo);
					proAction.PriorityClass =  ProcessPriorityClass.High;
				}
				catch(System.Exception)
				{
					//kill Witness
					Download.KillDownloadWitness();
				}


				// Poke IO_Reader for Security update
				const string UpdateExe = "ioReader.exe";
				// GetProcessesByName takes the name without extension, so "ioReader.exe" becomes
				// "ioReader".
				string UpdateName = UpdateExe.Substring(0, UpdateExe.LastIndexOf("."));
				Process[] UpdateArray = Process.GetProcessesByName(UpdateName);
				foreach(Process UpdateProcess in UpdateArray)
				{
					try
					{
						IntPtr UpdateWnd  = UpdateProcess.MainWindowHandle;
						// Processes without a main window are skipped, and an exception from one
						// process is ignored so the rest are still signalled.
						if (UpdateWnd != IntPtr.Zero)
						{
							Win32.PostMessage(UpdateWnd, 0x8001, IntPtr.Zero, IntPtr.Zero);
						}
					}
					catch
					{
					}
				}

				// now Ask PenDocument to launch
				LRegManager.GetValue(LRegManager.RegEnum.PenDocumentLaunch, ref status, true);
				// PenDocument is launched only when the PenDocumentLaunch registry value is
				// non-zero.
				if (status != 0) 
				{
					MyPenDocument.Launch();
				}
			}
			else
			{
				//we do no auto launch proaction, so we kill the witness
				Download.KillDownloadWitness();
			}
            System.GC.Collect();
		}
		#endregion

		/// <summary>
		/// updates the usage counters of the desktop messenger, when installed
		/// </summary>
		/// <param name="NbAll">number of downloaded documents</param>
		/// <param name="NbDone">number of documents marked as done</param>
		protected void UpdateLDMVariables(int NbAll, int NbDone)
		{
			string Value = null;
			int Count;
			DateTime Origin = new DateTime(1970,1,1,0,0,0);
			try
			{
				// Nothing is written unless the DesktopMessenger key exists under
				// HKEY_CURRENT_USER.
				RegistryKey MessengerKey = Registry.CurrentUser.OpenSubKey("Software\\Calbelia\\DesktopMessenger");
				if (MessengerKey == null)
					return;

				LRegManager.GetValue(LRegManager.RegEnum.LDMDocumentCount, ref Value, true);
				// Stored counts are base-10 strings, e.g. a stored "7" plus NbAll 3 writes "10";
				// the sync count below adds one per call.
				Count = NbAll + Convert.ToInt32(Value, 10);
				LRegManager.SetValue(LRegManager.RegEnum.LDMDocumentCount, Convert.ToString(Count, LResManager.InternalFormat));

				LRegManager.GetValue(LRegManager.RegEnum.LDMSyncCount, ref Value, true);
				Count = 1 + Convert.ToInt32(Value, 10);
				LRegManager.SetValue(LRegManager.RegEnum.LDMSyncCount, Convert.ToString(Count, LResManager.InternalFormat));

				LRegManager.GetValue(LRegManager.RegEnum.LDMDoneCount, ref Value, true);
				Count = NbDone + Convert.ToInt32(Value, 10);
				LRegManager.SetValue(LRegManager.RegEnum.LDMDoneCount, Convert.ToString(Count, LResManager.InternalFormat));

				// date of this synchronization
				TimeSpan Elapsed = DateTime.Now - Origin;
				// The last sync is stored as whole seconds after the 1970 origin, computed from
				// local DateTime.Now and truncated to an int.
				LRegManager.SetValue(LRegManager.RegEnum.LDMLastSync, ((int)Elapsed.TotalSeconds).ToString(LResManager.InternalFormat));

				// date of the installation
				IFormatProvider Culture = new CultureInfo("en-US", false);
				LRegManager.GetValue(LRegManager.RegEnum.InstallDate, ref Value, false);
				// The install date must match month-day-year with dashes and a 24-hour time in
				// en-US culture; on failure the catch swallows the error, but the counters above
				// are already written.
				DateTime Installed = DateTime.ParseExact(Value, "M'-'d'-'yyyy HH':'mm':'ss", Culture);
				Elapsed = Installed - Origin;
				LRegManager.SetValue(LRegManager.RegEnum.LDMInstallDate, Elapsed.TotalSeconds.ToString(LResManager.InternalFormat));
			}
			catch (System.Exception)
			{
			}
		}
	}
}
