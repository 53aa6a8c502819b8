// Stand-in for the pen vendor's storage handler (StorageHandlerLib): it hands the pages copied from a pen to the
// local application, by service. There is no PAD server here: the download of a missing paper description fails.
using System;
using System.Collections;
using System.Xml;

namespace StorageHandlerLib
{
	/// <summary>
	/// The errors of the storage handler, numbered as the docking service's
	/// </summary>
	public enum ErrorCodes
	{
		noError = LplsLib.ErrorCodes.noError,
		padServerUnreachable = LplsLib.ErrorCodes.padServerUnreachable,
		notifyFailed = LplsLib.ErrorCodes.notifyFailed
	}

	public interface IDispatchDirector
	{
		bool AllowPadDownload();
		void PadDownloadStarted();
		void PadDownloadDone(ErrorCodes Error, int httpStatus);
		void LimitedApplication(String PreferredService, String CurrentService);
		void MissingApplication(String PreferredService);
		void NotifyApplicationStarted();
		void NotifyApplicationProgress(ErrorCodes Error, String ProgId, String Service);
		void NotifyApplicationDone();
	}

	public interface ILocalApplication
	{
		void Notify(string PenId, string service, object addresses, int SyncId);
	}

	public class StorageHandlerClass
	{
		public const string ProgId = "Calbelia.Synchronizer";

		static protected IDispatchDirector m_Director;
		static protected ILocalApplication m_Application;

		static public void Connect(IDispatchDirector Director, ILocalApplication Application)
		{
			m_Director = Director;
			m_Application = Application;
		}

		/// <summary>
		/// Hands the pages of a synchronization (page elements with address, copy and service) to the local application
		/// </summary>
		static public void Dispatch(string PenId, int SyncId, XmlNodeList Pages)
		{
			ArrayList Services = new ArrayList();
			Hashtable Addresses = new Hashtable();

			m_Director.NotifyApplicationStarted();
			foreach (XmlElement Page in Pages)
			{
				string Service = Page.GetAttribute("service");
				if (Service == "")
				{
					if (m_Director.AllowPadDownload())
					{
						m_Director.PadDownloadStarted();
						m_Director.PadDownloadDone(ErrorCodes.padServerUnreachable, 0);
					}
					Service = "anoto::unknown";
				}
				if (!Addresses.Contains(Service))
				{
					Services.Add(Service);
					Addresses[Service] = new ArrayList();
				}
				((ArrayList) Addresses[Service]).Add(Page.GetAttribute("address") + "#" + Page.GetAttribute("copy"));
			}
			foreach (string Service in Services)
			{
				ErrorCodes Error = ErrorCodes.noError;
				if (m_Application == null)
				{
					m_Director.MissingApplication(Service);
					continue;
				}
				try
				{
					m_Application.Notify(PenId, Service, ((ArrayList) Addresses[Service]).ToArray(typeof(string)), SyncId);
				}
				catch (Exception)
				{
					Error = ErrorCodes.notifyFailed;
				}
				m_Director.NotifyApplicationProgress(Error, ProgId, Service);
			}
			m_Director.NotifyApplicationDone();
		}
	}
}
