using System;

using Calbelia.Pen.Document;
using AnotoStorage;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Summary description for LPageWrapper.
	/// </summary>
	public class LPageWrapper : LBaseWrapper
	{
		protected AnotoStorage.IStackPage m_Page;
		protected bool m_noPad;

		/// <summary>
		/// The children are the page's areas, each wrapped as an LAreaWrapper with the same NoPad
		/// flag.
		/// </summary>
		public LPageWrapper(AnotoStorage.IStackPage Page, bool NoPad)
		{
			m_Page = Page;

			AnotoStorage.IPageAreas pageAreas = m_Page.pageAreas;

			m_Enumerator = pageAreas.GetEnumerator();

			m_noPad = NoPad;

		}

		protected override object CreateChildWrapper()
		{
			return new LAreaWrapper ((AnotoStorage.IPageArea) m_Enumerator.Current, m_noPad);
		}

		// PushDaraInDocument : pushes the page into a PenDocument
		protected override long PushDataInPenDocument(ref object PenDocObj)
		{
			// Each page adds a new layer. Paper address and copy number are overwritten from the
			// page, and the page's custom attributes are added as they are.
			LDocument Doc = (LDocument) PenDocObj;
			// Create a layer
			Doc.Layers.Add();

			// Change paper address (necessary 'cause of the first use + OS update cases)
			Doc.Paper.Address = m_Page.pageAddress;
			Doc.Paper.CopyNumber = m_Page.copyNumber;
			
			// set custom attributes 
			foreach (string att in m_Page.attributeList)
			{
				Doc.Paper.AddCustomAttribute(att, m_Page.getAttribute(att));
			}

			return 0L;
		}
	}
}
