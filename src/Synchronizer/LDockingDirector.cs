/*
 * Receives pen docking events and runs each synchronization on a background server thread.
 * PenDocked adds the pen to a shared list under a lock and pulses waiters. The server thread takes
 * pens from that list and holds a named mutex while ProcessPen runs. ProcessPen applies registry
 * settings and user confirmations before starting the download witness, the download window and
 * pen.StartSync. UI callbacks and errors go to the LUIManager singleton.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using LplsLib;
using Calbelia.Pen.Utils;
using Microsoft.Win32;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Implements an interface to handle callback functions.
	/// </summary>
	public class LDockingDirector : IDockingDirector
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public LDockingDirector()
		{
			// The constructor's calling thread is renamed, and the server thread is made a
			// background thread so it does not keep the process alive.
			Thread.CurrentThread.Name = "DockingDirector";
            m_UIManager = LUIManager.GetInstance();
			 m_serverThread = new Thread(new ThreadStart(this.Run));
			m_serverThread.Name = "ServerThread";
			m_serverThread.IsBackground = true;
			m_serverThread.Start();
            try
            {
                // A named mutex is visible to other processes, so Run serializes downloads with
                // any process that opens the same name; a creation failure is ignored.
                m_downloadingMutex = new Mutex(false, @"{C5270804-6CBC-4b1f-86FF-3EB00FD89D4E}");
            }
            catch{}
			
		}

		~LDockingDirector()
		{
			m_serverThread.Abort();
		}


		private void Run()
		{
			while (true)
			{
				LplsLib.Pen currentPen = WaitForNextPen();
                // The mutex is taken after the pen is dequeued and released after ProcessPen
                // returns, and release errors are ignored.
                m_downloadingMutex.WaitOne();
				ProcessPen(currentPen);
                try
                {
                    m_downloadingMutex.ReleaseMutex();
                }
                catch { }
			}
        }

		#region IDockingDirector Members

		void IDockingDirector.PenDocked(LplsLib.Pen pen)
		{
			int Launch = 0;
			LRegManager.GetValue(LRegManager.RegEnum.PenDocked, ref Launch, true);
			// Docked pens are queued only when the PenDocked registry value is non-zero.
			if (Launch!=0)
				PushPen(pen);
		}

		void IDockingDirector.PenUndocked(LplsLib.Pen pen)
		{
			lock (this)
			{
				foreach (LplsLib.Pen cur in m_dockedPenList)
				{
					if (pen.Id == cur.Id)
					{
						// The removal inside the foreach is followed by break, so the enumerator
						// is never advanced over the changed list.
						m_dockedPenList.Remove(cur);
						break;
					}
				}
			}
		}

		void IDockingDirector.LocalCopyStarted()
		{
			m_UIManager.LocalCopyStarted();
		}

		void IDockingDirector.LocalCopyDone(LplsLib.ErrorCodes status)
		{
			if (status != LplsLib.ErrorCodes.noError)
			{
				m_UIManager.LocalCopyError((int)status);
				m_UIManager.CloseDownloadWindow();
				//kill witness
				Download.KillDownloadWitness();
			}
            System.GC.Collect();
		}

		bool IDockingDirector.AllowTemplateDownload()
		{
			if (m_UIManager.DownloadTemplate())
				return true;
			else
				return false;
		}

		void IDockingDirector.TemplateUpdateStarted(bool LocalUpdate)
		{
			m_UIManager.TemplateDownloadStarted();
		}

		void IDockingDirector.TemplateUpdateDone(LplsLib.ErrorCodes status, int httpError)
		{
			if (status != LplsLib.ErrorCodes.noError )
				m_UIManager.errorTemplateDownloadFailed((int)status, httpError);
		}

		void IDockingDirector.Error(LplsLib.ErrorCodes ErrorCode)
		{
			m_UIManager.DockingError((int)ErrorCode);
			// The four listed codes leave the download window open; any other code also closes it
			// and kills the witness.
			switch(ErrorCode)
			{
				case LplsLib.ErrorCodes.noLicenseAccepted :
				case LplsLib.ErrorCodes.noPenDirectory :
				case LplsLib.ErrorCodes.noUSBDriverVersion :
				case LplsLib.ErrorCodes.noSecurityUpdate :
					// do nothing
					break;
				default:
					m_UIManager.CloseDownloadWindow();
					//kill witness
					Download.KillDownloadWitness();
					break;
			}
		}

		#endregion

		private void ProcessPen(LplsLib.Pen pen)
		{
			m_UIManager.PenDocked();

			String RootPenDirectory = LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.Personal) ;

			if (!System.IO.Directory.Exists(RootPenDirectory) )
			{
				m_UIManager.errorDownloadFailed(1);
				return;
			}

			PenManagerClass PenManager = new PenManagerClass();
			int Role = 0;
			LRegManager.GetValue(LRegManager.RegEnum.VersioningRole, ref Role, true);
			PenManager.Role=Role;

			int AC = LRegManager.AtConnection();
			// AtConnection 0 skips synchronization, 2 asks the user first, and any other value
			// goes straight on.
			switch (AC)
			{
				// no synchronization at connection
				case 0 :
					return;

				// ask before synchronizing
				case 2 :
					if (!m_UIManager.AskIfStartSync())
						return;
					break;
			}

			LPenListManager Manager = new LPenListManager();
			// Pens not yet in the list need the user's consent, and consenting also adds them to
			// the list.
			if (!Manager.IsPenInList(pen.Id) && !AskIfSynchronizeNewPen(pen.Id,Manager))
			{
				return;
			}

			Download.LaunchDownloadWitness();
			

			m_UIManager.LaunchDownloadWindow();

			try 
			{
				pen.StartSync();
			} 
			catch
			{
				m_UIManager.CloseDownloadWindow();
				//kill witness
				Download.KillDownloadWitness();
			}
		}

		private void PushPen(LplsLib.Pen pen)
		{
			lock (this)
			{
				Boolean found = false;
				// A pen already queued, matched by Id, is not added twice, but waiters are still
				// pulsed.
				foreach (LplsLib.Pen cur in m_dockedPenList)
				{
					if (pen.Id == cur.Id)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					m_dockedPenList.Add(pen);
					DisplayPenList();
				}

				Monitor.PulseAll(this);
			}
		}

		private LplsLib.Pen WaitForNextPen()
		{
			LplsLib.Pen result;

			lock (this)
			{
				while (m_dockedPenList.Count == 0)
				{
					// The wait polls every 50 ms and pumps pending Windows messages between waits.
					Application.DoEvents();
					Monitor.Wait(this, 50); 
				}

				// The most recently queued pen is taken first, and m_penId records its Id.
				result = (LplsLib.Pen) m_dockedPenList[m_dockedPenList.Count-1];
				m_dockedPenList.RemoveAt(m_dockedPenList.Count-1);
				m_penId = result.Id;
				DisplayPenList();
			}

			return result;
		}

		private void DisplayPenList()
		{
			foreach (LplsLib.Pen p in m_dockedPenList)
			{
			}
		}

        private Boolean AskIfSynchronizeNewPen(String PenId, LPenListManager PenListManager)
        {
            if (!m_UIManager.AskIfSynchronizeNewPen(PenId))
                return false;
            PenListManager.AddPenInList(PenId);
            return true;
        }

		// member variables
		ArrayList				m_dockedPenList = new ArrayList();
		String					m_penId;
		Thread					m_serverThread;
		LUIManager				m_UIManager;
        Mutex                   m_downloadingMutex;
	}
}
