/*
 * Receives storage notifications, turns each pen page into a document through an LSynchronizer and
 * hands it to the shared LDocumentsManager for merging and saving. For any service other than
 * "anoto::newbook", the last download date is stored once per sync and pen. After the loop, pages
 * are deleted from the pen unless the service is "anoto::unknown".
 */
using System;

using Calbelia.Pen.Document;
using Calbelia.Pen.Utils;

namespace Calbelia.Pen.Synchronizer
{
	public class LSyncManager : StorageHandlerLib.ILocalApplication
	{
		/// <summary>
		/// Static so they survive across instances; a new SyncId or PenId marks the first page of a
		/// new sync.
		/// </summary>
		static protected int m_currentSyncId = -1;
		static protected string m_currentPenId = "";

		protected LSynchronizer m_PenSync;

		public LSyncManager()
		{
		}

		#region ILocalApplication Members

		void StorageHandlerLib.ILocalApplication.Notify(string PenId, string service, object addresses, int SyncId)
		{
			// Any exception ends handling silently, which also skips the page deletion below.
			try
			{

				Calbelia.Pen.Document.LDocument PenDoc;
				LDocumentsManager Doc = LDocumentsManager.GetInstance();

				// Create a synchronizer
				m_PenSync = new LSynchronizer(PenId, service, addresses, SyncId);
				
				// Get pages and populate documents
				while (m_PenSync.GetPenDocument(out PenDoc) == 0)
				{
					// always save the last download date
					if (service != "anoto::newbook")
					{
						if ((m_currentSyncId != SyncId) || (m_currentPenId != PenId))
						{
							// That's the first time for this sync !
							m_currentSyncId = SyncId;
							m_currentPenId = PenId;

							LPenListManager PenList = new LPenListManager();
							PenList.SetLastDownloadDate(PenId);
						}

						Doc.SaveDocument(PenDoc);
 				    }
				}

				// Stop and Delete current sync
				if (service != "anoto::unknown")
				{
					m_PenSync.DeletePages(addresses);
				}
			}
			catch (Exception)
			{
			}

			System.GC.Collect();
		}
		#endregion
	}
}
