using System;
using System.Collections;
using AnotoStorage;

using Calbelia.Pen.Document;
using Calbelia.Pen.Utils;

namespace Calbelia.Pen.Synchronizer
{
	public class LSynchronizer : LBaseWrapper
	{
		protected AnotoStorage.IStrokeStorage m_Storage;
		protected AnotoStorage.IPen m_Pen;
		protected AnotoStorage.IStacks m_Stacks;
		protected ArrayList m_pageList;
		protected bool m_noPad;
		protected string m_service;

		/// <summary>
		/// m_noPad is true only for the "anoto::unknown" service. When an original exists without a
		/// pad file, the page is replaced by the one fetched with address "address#copyNumber" and
		/// SyncId 0, taken from the first stack. IOLocalGUID is re-read from the registry for each
		/// page.
		/// </summary>
		public LSynchronizer(string PenId, string Service, object Adresses, int SyncId)
		{

			m_noPad = false;
			m_service = Service;

			m_pageList = new ArrayList();

			// Seek originals documents
			LDocumentsManager DocMgr = LDocumentsManager.GetInstance();

			if (m_service == "anoto::unknown")
			{
				m_noPad = true;
			}

			m_Storage = new StrokeStorageClass();
			m_Pen = m_Storage.getPen(PenId);
			m_Stacks = m_Pen.getStacks(Adresses, SyncId);

			// to change something to store the list of the new docs available
			IEnumerator e = m_Stacks.GetEnumerator();
			string IOLocalGUID = null;

			while (e.MoveNext())
			{
				IStack stack = (IStack) e.Current;
				foreach (IStackPage stackpage in stack)
				{
					IStackPage page = stackpage;
					if (!m_noPad)
					{
						// get the region noPad + sourceOriginal
						LRegManager.GetValue(LRegManager.RegEnum.IOLOCALGUID, ref IOLocalGUID, false);
			
						LDocument Original = DocMgr.GetOriginalDocument(PenId, stackpage.pageAddress, stackpage.copyNumber, IOLocalGUID);
						if (Original != null)
						{
							if (!(Original.PadFileProvided))
							{
								string address = stackpage.pageAddress + "#" + stackpage.copyNumber.ToString();
								// RetieveLastStackPage
								IStacks stacks = m_Pen.getStacks(address, 0);
								IStack stack2 = (IStack) stacks.Item(1);

								page = stack2.getPage(stackpage.copyNumber);
							}
						}
					}
					// add the page to my page list
					m_pageList.Add(page);
				} 
			}

			// Set the enumerator
			m_Enumerator = m_pageList.GetEnumerator();
		}

		/// <summary>
		/// Returns -1 with PenDoc null once all pages have been used, and 0 after building a
		/// document.
		/// </summary>
		public long GetPenDocument(out LDocument PenDoc)
		{
			PenDoc = null;

			// Advance to the next page
			if (!m_Enumerator.MoveNext())
			{
				return -1;
			}

			PenDoc = new LDocument();
			// create a copy to work with the constraint (passing an object as by val)
			object CurrentPenDoc = PenDoc;


			// Build all the LDocument recursively
			PushDataInPenDocument(ref CurrentPenDoc);
			LBaseWrapper CurrentLogicalPage = (LBaseWrapper) CreateChildWrapper();
			CurrentLogicalPage.FillPenDocument(ref CurrentPenDoc);

			// The activity is set from the service only after the whole content has been built.
			PenDoc.EditableEmbeddedTags.SetActivityFromService(m_service);
			
			return 0L;
		}

		public void DeletePages (object Addresses)
		{
			m_Pen.deletePages (Addresses);
		}

		protected override object CreateChildWrapper()
		{
			return new LPageWrapper ((AnotoStorage.IStackPage) m_Enumerator.Current, m_noPad);
		}


		// PushDaraInDocument : pushes the page into a PenDocument
		protected override long PushDataInPenDocument(ref object PenDocObj)
		{
			// Write in the pen document
			string IOLocalGUID = null;
			LRegManager.GetValue(LRegManager.RegEnum.IOLOCALGUID, ref IOLocalGUID, false);

			LDocument Doc = (LDocument) PenDocObj;
			Doc.Paper.PenId = m_Pen.penId;
			Doc.Paper.IoLocalGuid = IOLocalGUID;
			Doc.History.LastSynchronized = System.DateTime.Now;
			// A document is marked as having a pad file exactly when the service is not
			// "anoto::unknown".
			Doc.PadFileProvided = !m_noPad;

			return 0L;
		}
	}
}
