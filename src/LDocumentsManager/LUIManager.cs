/*
 * Gives the synchronizer one shared LUIManager, created on the first GetInstance call, that
 * forwards prompts, errors and training results to an LSynchronizationUI. It also starts or kills
 * the separate SynchronizationWindow.exe process by name. LDocumentsManager reads UntitledDocName
 * and PageString from it when naming saved files. Several notification methods return at once
 * without doing anything.
 */
using System;
using System.Diagnostics;
using System.Collections;
using Calbelia.Pen.SynchronizationUI;
using Calbelia.Pen.Utils;
using LplsLib;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Summary description for UIManager.
	/// </summary>
	public class LUIManager
	{
		protected LSynchronizationUI m_SyncUI;
		static protected LUIManager m_Instance = null;
		
		protected LUIManager()
		{
			m_SyncUI = new LSynchronizationUI();
		}

		/// <summary>
		/// Static method to get an instance of LUIManager. If it doesn't exist, we create it
		/// </summary>
		/// <returns>A pointer to an initialized LUIManager</returns>
		static public LUIManager GetInstance()
		{
			if (m_Instance == null)
			{
				m_Instance = new LUIManager();
			}

			return m_Instance;
		}

		/// <summary>
		/// PenID is not forwarded; the UI call takes no arguments.
		/// </summary>
		public bool AskIfSynchronizeNewPen(string PenID)
		{
			return m_SyncUI.AskIfSynchronizeNewPen();
		}

		public  bool AskIfStartSync()
		{
			return m_SyncUI.AskIfStartSync();
		}

		public void LaunchDownloadWindow()
		{
			// Launch only if not started
			string processToLook = "SynchronizationWindow.exe";
			// "SynchronizationWindow.exe" becomes "SynchronizationWindow", because
			// GetProcessesByName matches names without the extension.
			string processNameWOExt = processToLook.Substring(0, processToLook.LastIndexOf("."));
			
			// If any process with that name is running, no second window is started.
			Process[] lProcesses = Process.GetProcessesByName(processNameWOExt);
			if (lProcesses.Length > 0)
			{
				return;
			}

			string startPath  = LRegManager.GetApplicationPath();
			// The file name is appended directly, so the application path has to end with a
			// directory separator for this to form a valid path.
			startPath += "SynchronizationWindow.exe";
			Process.Start(startPath);

		}

		public void CloseDownloadWindow()
		{
			string processToLook = "SynchronizationWindow.exe";
			string processNameWOExt = processToLook.Substring(0,
				processToLook.LastIndexOf("."));

			Process[] lProcesses = Process.GetProcessesByName(processNameWOExt);
			// Kills every process with that name, including ones this class did not start.
			foreach (Process lProcess in lProcesses)
			{
				lProcess.Kill();
			}
		}

		public bool DownloadMissingPAD()
		{
			// On failure, the unknown-paper notice is shown before false is returned.
			if (m_SyncUI.DownloadMissingPADAndTemplate())
			{
				return true;
			}
			else
			{
				m_SyncUI.UnknownPaper();
				return false;
			}
		}

		public  void PadDownloadStarted()
		{
			return;
		}

		public void LimitedApplication (string PreferredService, string CurrentService)
		{
			m_SyncUI.LimitedApplication(PreferredService, CurrentService);
		}

		public void MissingApplication(string PreferredService)
		{
			m_SyncUI.MissingApplication(PreferredService);
		}

		public void NotifyApplicationStarted()
		{
			return;
		}

		public void NotificationError(int status, string ProgId, string Service)
		{
			// The integer status is cast to LplsLib.ErrorCodes without checking its value.
			m_SyncUI.NotificationError((LplsLib.ErrorCodes) status, ProgId, Service);
		}

		public void errorPADDownloadFailed(int status, int httpError)
		{
			m_SyncUI.errorDownloadFailed((LplsLib.ErrorCodes) status, httpError);
			// Unlike errorTemplateDownloadFailed, a failed pad download is also reported as
			// unknown paper.
			m_SyncUI.UnknownPaper();
		}

		public void PenDocked()
		{
			return;
		}

		public void PenUndocked(string PenId)
		{
			return;
		}

		public void LocalCopyStarted()
		{
			// Goes through LaunchDownloadWindow, so the window opens only if it is not already
			// running.
			LaunchDownloadWindow();
		}

		public void LocalCopyError(int status)
		{
			m_SyncUI.LocalCopyError((LplsLib.ErrorCodes) status);
		}

		public bool DownloadTemplate()
		{
			return m_SyncUI.DownloadMissingPADAndTemplate();
		}

		public void TemplateDownloadStarted()
		{
			return;
		}

		public void DockingError(int ErrorCode)
		{
			// Docking errors use the same display as local copy errors.
			m_SyncUI.LocalCopyError((LplsLib.ErrorCodes) ErrorCode);
		}

		public void errorTemplateDownloadFailed(int status, int httpError)
		{
			m_SyncUI.errorDownloadFailed((LplsLib.ErrorCodes) status, httpError);
		}
		
		public void errorDownloadFailed(int err)
		{
			m_SyncUI.errorDownloadFailed(err);
		}

		public void TrainingNotFinalized()
		{
			m_SyncUI.TrainingNotFinalized();
		}

		public void TrainingFailed()
		{
			m_SyncUI.TrainingFailed();
		}

		public void TrainingSucceed()
		{
			m_SyncUI.TrainingSucceed();
		}

		public string[] ShowValidationWindow (ArrayList LastDownloadList)
		{
			return m_SyncUI.ShowValidationWindow(LastDownloadList);
		}

		public string UntitledDocName
		{
			get {return m_SyncUI.UntitledDocName;}
		}

		public string PageString
		{
			get {return m_SyncUI.PageString;}
		}
	}
}
