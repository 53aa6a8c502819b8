// Stand-in for the pen vendor's docking service (LplsLib). A pen is docked when its data file, "<pen id>.xml",
// appears in the cradle folder that the ANOTO_CRADLE environment variable names (by default the application data
// folder's AnotoCradle), and undocked when the file is removed. The README shows the data file.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;

namespace LplsLib
{
	/// <summary>
	/// The errors of the docking service; the storage handler's errors have the same numbers
	/// </summary>
	public enum ErrorCodes
	{
		noError,
		noLicenseAccepted,
		noPenDirectory,
		noUSBDriverVersion,
		noSecurityUpdate,
		penDataUnreadable,
		padServerUnreachable,
		notifyFailed
	}

	public interface IDockingDirector
	{
		void PenDocked(Pen pen);
		void PenUndocked(Pen pen);
		void LocalCopyStarted();
		void LocalCopyDone(ErrorCodes status);
		bool AllowTemplateDownload();
		void TemplateUpdateStarted(bool LocalUpdate);
		void TemplateUpdateDone(ErrorCodes status, int httpError);
		void Error(ErrorCodes ErrorCode);
	}

	public class Pen
	{
		protected string m_DataFile;

		public Pen(string DataFile)
		{
			m_DataFile = DataFile;
		}

		public string Id
		{
			get { return Path.GetFileNameWithoutExtension(m_DataFile); }
		}

		/// <summary>
		/// Copies the pages of the pen into the stroke storage, then hands them to the storage handler
		/// </summary>
		public virtual void StartSync()
		{
			IDockingDirector Director = PenManagerClass.Director;
			XmlNodeList Pages;
			int SyncId;

			Director.LocalCopyStarted();
			try
			{
				XmlDocument Data = new XmlDocument();
				Data.Load(m_DataFile);
				Pages = Data.DocumentElement.SelectNodes("page");
				SyncId = new AnotoStorage.StrokeStorageClass().AddPages(Id, Pages);
			}
			catch (Exception)
			{
				Director.LocalCopyDone(ErrorCodes.penDataUnreadable);
				return;
			}
			Director.LocalCopyDone(ErrorCodes.noError);
			StorageHandlerLib.StorageHandlerClass.Dispatch(Id, SyncId, Pages);
		}
	}

	public class PenManagerClass
	{
		static protected IDockingDirector m_Director;
		static protected Timer m_Watcher;
		static protected Hashtable m_Docked = new Hashtable();

		public int Role;

		static public IDockingDirector Director
		{
			get { return m_Director; }
		}

		static public string CradleFolder
		{
			get { return AnotoStorage.StrokeStorageClass.SettingFolder("ANOTO_CRADLE", "AnotoCradle"); }
		}

		/// <summary>
		/// Hands the director the pens docked in the cradle folder from now on
		/// </summary>
		static public void Connect(IDockingDirector Director)
		{
			m_Director = Director;
			Directory.CreateDirectory(CradleFolder);
			m_Watcher = new Timer(new TimerCallback(Watch), null, 0, 500);
		}

		static protected void Watch(object State)
		{
			lock (m_Docked)
			{
				ArrayList Files = new ArrayList(Directory.GetFiles(CradleFolder, "*.xml"));
				foreach (string File in new ArrayList(m_Docked.Keys))
				{
					if (!Files.Contains(File))
					{
						m_Director.PenUndocked((Pen) m_Docked[File]);
						m_Docked.Remove(File);
					}
				}
				foreach (string File in Files)
				{
					if (!m_Docked.Contains(File))
					{
						m_Docked[File] = new Pen(File);
						m_Director.PenDocked((Pen) m_Docked[File]);
					}
				}
			}
		}
	}
}
