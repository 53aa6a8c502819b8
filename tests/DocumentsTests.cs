/*
 * Tests how the Synchronizer turns synchronized pages into documents. Each Sync builds a one-page
 * pen data file in memory, copies it into the stroke storage and hands its address to
 * LSyncManager, then resets the documents index. The helpers read back the .pen files in My Pen
 * Documents, the pages left in the stroke storage and the x values of a layer's first stroke. The
 * constructor's TestHome.Clean empties My Pen Documents before each test.
 */
using System.IO;
using System.Xml;
using Xunit;
using AnotoStorage;
using StorageHandlerLib;
using Calbelia.Pen.Document;

namespace Calbelia.Pen.Synchronizer.Tests
{
	/// <summary>
	/// Synchronization: pages copied into the stroke storage, handed to LSyncManager as the storage handler does
	/// </summary>
	public class DocumentsTests
	{
		public DocumentsTests()
		{
			TestHome.Clean();
		}

		/// <summary>
		/// Synchronizes one page with one stroke in its drawing area, from x = Left to Left + 10
		/// </summary>
		protected void Sync(string Service, string Address, string PageNum, int Left)
		{
			XmlDocument Data = new XmlDocument();
			// The page_num attribute is written only when PageNum is given; with Left = 20 the
			// stroke's x is "20 30".
			Data.LoadXml("<pen><page address='" + Address + "' copy='0'>" +
				(PageNum == null ? "" : "<attribute name='page_num' value='" + PageNum + "'/>") +
				"<area name='body' type='drawing' top='0' left='0' width='200' height='250'>" +
				"<stroke duration='100' second='1765432100' millisecond='0' x='" + Left + " " + (Left + 10) + "' y='20 30' force='80 90'/>" +
				"</area></page></pen>");
			int SyncId = new StrokeStorageClass().AddPages("AJX-TEST", Data.DocumentElement.SelectNodes("page"));
			((ILocalApplication) new LSyncManager()).Notify("AJX-TEST", Service, new string[] { Address + "#0" }, SyncId);
			// The index is reset so that the next Sync and the assertions see the documents now on
			// disk.
			LDocumentsManager.GetInstance().Reset();
		}

		protected string[] Documents(string Pattern)
		{
			return Directory.GetFiles(TestHome.MyPenDocuments, Pattern);
		}

		protected string[] StoredPages(string Address)
		{
			// Each stored copy of an address is a file named address#..., so this pattern matches
			// all of them.
			return Directory.GetFiles(Path.Combine(StrokeStorageClass.Folder, "AJX-TEST"), Address + "#*");
		}

		protected string X(LDocument Doc, int Layer)
		{
			return ((XmlElement) Doc.Layers[Layer].Areas.Area("body").Strokes[0]).GetAttribute("x");
		}

		[Fact]
		public void PageSynchronizedTwiceIsUpdatedInPlaceWithALayerASync()
		{
			Sync("calbelia::notes", "1.1.1.1", "12", 20);
			// Same address and page number but x moved to 60: the assertions expect one document
			// holding two layers.
			Sync("calbelia::notes", "1.1.1.1", "12", 60);

			string[] Saved = Documents("*.pen");
			Assert.Single(Saved);
			Assert.StartsWith("Page 12 ", Path.GetFileName(Saved[0]));
			LDocument Doc = new LDocument(Saved[0]);
			Assert.Equal(2, Doc.Layers.Count);
			Assert.Equal("20 30", X(Doc, 0));
			Assert.Equal("60 70", X(Doc, 1));
			Assert.Empty(StoredPages("1.1.1.1"));
		}

		[Fact]
		public void PagesWithoutNumberAreNamedByDateOrActivityWithoutOverwriting()
		{
			Sync("anoto::unknown", "1.1.2.1", null, 20);
			Sync("anoto::unknown", "1.1.2.2", null, 20);
			Sync("calbelia::postit", "1.1.2.3", null, 20);
			Sync("anoto::newbook", "1.1.2.4", null, 20);

			Assert.Equal(2, Documents("Untitled *.pen").Length);
			Assert.Single(Documents("Untitled *(2).pen"));
			Assert.Single(Documents("Post-it(R) Note.pen"));
			// The anoto::newbook page makes no document of its own, because the total is the two
			// Untitled files plus the Post-it note.
			Assert.Equal(3, Documents("*.pen").Length);
		}

		[Fact]
		public void NoPadSyncsOfADrawingAreaAreMergedIntoTheirUnion()
		{
			Sync("anoto::unknown", "1.1.3.1", null, 20);
			Sync("anoto::unknown", "1.1.3.1", null, 60);

			string[] Saved = Documents("*.pen");
			Assert.Single(Saved);
			LDocument Doc = new LDocument(Saved[0]);
			Assert.False(Doc.PadFileProvided);
			Assert.Equal(20, Doc.Paper.Areas.Area("body").Left);
			Assert.Equal(50, Doc.Paper.Areas.Area("body").Width);
			Assert.Equal("0 10", X(Doc, 0));
			Assert.Equal("40 50", X(Doc, 1));
			// the pages of an unknown paper stay in the storage
			Assert.Equal(2, StoredPages("1.1.3.1").Length);
		}

		[Fact]
		public void FilesThatAreNotPenDocumentsAreNotTakenAsOriginals()
		{
			string Old = TestHome.MyPenDocuments + "Old.pen";
			File.WriteAllText(TestHome.MyPenDocuments + "Broken.pen", "<penDocument version='1.0'><paper");
			// Broken.pen is cut-off XML and Old.pen is version 0.9 at the same address; neither
			// may be taken as the original, so the sync creates a new Page 4 document.
			File.WriteAllText(Old, "<penDocument version='0.9'><paper penId='AJX-TEST' address='1.1.4.1' copyNumber='0' ioLocalGuid=''/></penDocument>");
			LDocumentsManager.GetInstance().Reset();

			Assert.Null(LDocumentsManager.GetInstance().GetOriginalDocument("AJX-TEST", "1.1.4.1", 0, ""));
			Sync("calbelia::notes", "1.1.4.1", "4", 20);
			Assert.Single(Documents("Page 4 *.pen"));
			Assert.DoesNotContain("layer", File.ReadAllText(Old));
		}
	}
}
