using System;
using System.IO;
using System.Xml;
using System.Collections;

using Calbelia.Pen.Document;
using Calbelia.Pen.Utils;
using Calbelia.Pen.CommonIcr;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// This class is designed to browse user's directory to index and manage Pen Document Files (.pen).
	/// 
	/// </summary>
	public class LDocumentsManager
	{
		/// <summary>
		/// Single shared instance, created lazily by GetInstance. The constructor is protected, so
		/// all callers must go through GetInstance.
		/// </summary>
		static protected LDocumentsManager m_Instance = null;

		protected XmlDocument m_List;
		protected XmlElement m_Root;
		protected string m_MyPenDocPath;
		protected ArrayList m_LastDownloadList = null;


		/// <summary>
		/// Starts the recognition engine before reading the documents folder. If the folder is
		/// missing, the constructor throws and m_Instance stays null, so the next GetInstance call
		/// tries again.
		/// </summary>
		protected LDocumentsManager()
		{
			// start CommonIcr engine
			LCommonIcr.StartEngine();

			m_MyPenDocPath = LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.MyPenDocuments);

			// check if the directory exist
			if ( !System.IO.Directory.Exists(m_MyPenDocPath) )
			{
				throw(new DirectoryNotFoundException());
			}
			
			// create a new XmlDocument
			m_List = new XmlDocument();
			// The index is an in-memory XML tree with one DocList root. Each indexed file becomes
			// a Document child holding Path, Address, PenId, BookNumber, IOLocalGUID and Version.
			m_List.LoadXml("<DocList></DocList>");
			m_Root = m_List.DocumentElement;
			RebuildList();

			m_LastDownloadList = new ArrayList();

		}

		/// <summary>
		/// Static method to get an instance of LDocumentsManger. If it doesn't exist, we create it
		/// </summary>
		/// <returns>A pointer to an initialized LDocumentsManager</returns>
		static public LDocumentsManager GetInstance()
		{
			if (m_Instance == null)
			{
				m_Instance = new LDocumentsManager();
			}

			return m_Instance;
		}

		/// <summary>
		/// Stops the engine that the constructor started.
		/// </summary>
		~LDocumentsManager()
		{
			// to be sure we stop the engine
			LCommonIcr.StopEngine();
			System.GC.Collect();
		}

		/// <summary>
		/// Reset releases all resources
		/// </summary>
		public void Reset ()
		{
			// Re-reads the folders from disk, so files saved since the last build become findable
			// again.
			RebuildList();
			m_LastDownloadList.Clear();
		}

		/// <summary>
		/// Builds the index of existing ".pen" documents
		/// </summary>
		public void RebuildList ()
		{
			// Remove all childs
			m_Root.RemoveAll();

			// Add the PenManager directory
			AddDocumentFromDir(m_MyPenDocPath);

			// Add the UserTraining directory
			if ( System.IO.Directory.Exists(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.UserTraining)) )
				AddDocumentFromDir(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.UserTraining));
			
			// Parse the child directories of the PenManager directory
			string[] DirList = Directory.GetDirectories(m_MyPenDocPath);
			// Only one level of subdirectories below the root is scanned. Deeper folders are not
			// indexed.
			foreach (string path in DirList)
			{
				AddDocumentFromDir(path);
			}
		}

		/// <summary>
		/// This method is used to seek an existing original document.
		/// This method to really use when we doesn't receive the paper's address and service's name from the pen.
		/// </summary>
		/// <param name="PenId">The Pen ID</param>
		/// <param name="Address">Address of the paper</param>
		/// <param name="CopyNumber">Book number of the paper</param>
		/// <param name="IOLocalGUID">Local ID of the document used by each application</param>
		/// <returns>A LDocument instance if an original document exist, null if not</returns>
		public LDocument GetOriginalDocument(string PenId, string Address, int CopyNumber, string IOLocalGUID)
		{
			string[] DocList;
			string DocPath = "";

			// Among matching index entries the most recently written file wins. Returns null when
			// nothing matches or the chosen file fails the integrity checks.
			DocList = FindDocument(PenId, Address, CopyNumber, IOLocalGUID);
			DocPath = GetMostRecentFile(DocList);

			if (DocPath == "")
			{
				// we couldn't find an original document
				return null;
			}

			LDocument Doc = new LDocument(DocPath);

			// check integrity
			if (!Doc.IsWellFormed || !Doc.IsManaged || !Doc.VersionIsSupported)
			{
				return null;
			}

			return Doc;
		}

		/// <summary>
		/// Save the data received from the pen
		/// </summary>
		/// <param name="PenDoc">Pen Document we build with data from the pen.</param>
		public void SaveDocument(LDocument PenDoc)
		{
			bool recResult;
			
			string[] DocList;
			string OriginDocPath = "";

			// check if the document wasn't sent from MyScript
			if ( PenDoc.Layers[0].Areas.Area("new logical page").Exists() && PenDoc.Layers[0].Areas.Count == 1 )
			{
				// we don't save this document
				return;
			}

			// Merge Documents
			DocList = FindDocument(PenDoc);
			// Order matters: find the original, merge into it, run recognition, then either handle
			// training or save to the root.
			OriginDocPath = GetMostRecentFile(DocList);

			// MergeDocuments may clear OriginDocPath through ref. SaveDocInRootDirectory then
			// builds a fresh name instead of reusing the old file's name.
			LDocument Doc = MergeDocuments(PenDoc, ref OriginDocPath);
			// analyze ink
			recResult = UpdateDocument(ref Doc);

			// treat doc if it's a training document
			if ( Doc.EditableEmbeddedTags.Activity == RuleConst.ActivityEnum.TRAINING )
			{
				TreatTrainingDoc(recResult, ref Doc);
			}
			else // if it's a normal document
			{
				// Save Document
				string lastDocPath = SaveDocInRootDirectory(Doc, OriginDocPath);
				// Only non-training documents are recorded here. The list keeps growing until
				// Reset clears it.
				m_LastDownloadList.Add(lastDocPath);
			}
			System.GC.Collect();
		}

		/// <summary>
		/// Returns the live list, not a copy, so callers see later additions and the effect of
		/// Reset.
		/// </summary>
		public ArrayList LastDownloadList
		{
			get { return m_LastDownloadList;}
		}

		/// <summary>
		/// Adds all ".pen" documents of a directory to the index
		/// </summary>
		/// <param name="Path">Directory to browse</param>
		protected void AddDocumentFromDir(string Path)
		{
			string Filter = "*.pen";
			string[] FileList = Directory.GetFileSystemEntries(Path, Filter);

			foreach (string file in FileList)
			{
				AddDocument(file);
			}
		}

		/// <summary>
		/// Adds a document to the index
		/// </summary>
		/// <param name="FileName">Path of the document</param>
		protected void AddDocument(string FileName)
		{
			string DocXml;
			XmlElement DocElement;
			string Address = "";
			string PenId = "";
			string BookNumber = "";
			string IOLocalGUID = "";
			string Version = null;

			// retrieve the identity of the document
			if (LDocument.GetIdentity(FileName, ref Address, ref PenId, ref BookNumber, ref IOLocalGUID, ref Version))
			{
				// Path is encoded with XmlConvert.EncodeName so it can be stored as element text;
				// FindDocument decodes it. The other fields are inserted as XML markup exactly as
				// read.
				DocXml = "<Path>" + XmlConvert.EncodeName(FileName) + "</Path>";
				DocXml = DocXml + "<Address>" + Address + "</Address>";
				DocXml = DocXml + "<PenId>" + PenId + "</PenId>";
				DocXml = DocXml + "<BookNumber>" + BookNumber + "</BookNumber>";
				DocXml = DocXml + "<IOLocalGUID>" + IOLocalGUID + "</IOLocalGUID>";
				DocXml += "<Version>" + Version + "</Version>";

				// add the document node to the list
				DocElement = m_List.CreateElement("Document");
				DocElement.InnerXml = DocXml;
				m_Root.AppendChild(DocElement);
			}
		}

		/// <summary>
		/// This method is used to find a document path when we don't already know it.
		/// </summary>
		/// <param name="PenId">Id of the pen</param>
		/// <param name="Address">Address of the paper</param>
		/// <param name="CopyNumber">Book number of the paper</param>
		/// <param name="IOLocalGUID">Local ID of the document used by each application</param>
		/// <returns>The path of the document DocName</returns>
		protected string[] FindDocument(string PenId, string Address, int CopyNumber, string IOLocalGUID)
		{
			// Searches first for an exact match on all four fields. If there is none, it falls
			// back to entries with an empty IOLocalGUID. CopyNumber is compared as text with
			// BookNumber, so 3 matches "3" but not "03".
			int i = 0;

			// get the root element
			XmlElement root = m_List.DocumentElement;
			
			// find the available documents for this address, PenId and copy number, who have a matching IOLocalGUID
			XmlNodeList nodes = root.SelectNodes("child::Document[Address = '" +
							Address + "' and PenId = '" +
							PenId + "'  and BookNumber = '" +
							CopyNumber + "' and IOLocalGUID = '" +
							IOLocalGUID + "']");

			// check if there is a document with a void IOLocalGUID
			if (nodes.Count == 0)
			{
				// find the available documents for this address , PenId and copy number, who have a void IOLocalGUID
				nodes = root.SelectNodes("child::Document[Address = '" +
							Address + "' and PenId = '" +
							PenId + "'  and BookNumber = '" +
							CopyNumber + "' and IOLocalGUID = '']");
			}


			// create the DocList
			string[] DocList = new string[nodes.Count];

			foreach(XmlNode node in nodes)
			{
				// add the paths to the list DocList
				XmlNode child = node.SelectSingleNode("Path");
		
				if (child != null)
				{
					DocList[i] = XmlConvert.DecodeName(child.InnerText);
				}
				else
				{
					// An entry without a Path still takes a slot, so the array length equals the
					// number of matching nodes.
					DocList[i] = "";
				}
				i++;
			}

			return DocList;
		}

		/// <summary>
		/// This method is used to find a document path when we don't already know it.
		/// </summary>
		/// <param name="Doc">Document whose paper identity is searched</param>
		/// <returns>The path of the document DocName</returns>
		protected string[] FindDocument(LDocument Doc)
		{
			string PenId = Doc.Paper.PenId;
			string Address = Doc.Paper.Address;
			int CopyNumber = Doc.Paper.CopyNumber;
			string IOLocalGUID = Doc.Paper.IoLocalGuid;

			return FindDocument(PenId, Address, CopyNumber, IOLocalGUID);

		}
		/// <summary>
		/// Returns "" for an empty list. Because the comparison is strict, the first of several
		/// equally recent files is kept.
		/// </summary>
		protected string GetMostRecentFile(string[] PathList)
		{
			string result = "";
			DateTime date = DateTime.MinValue;

			foreach (string path in PathList)
			{
				if ( File.GetLastWriteTime(path) > date )
				{
					date = File.GetLastWriteTime(path);
					result = path;
				}
			}
			return result;
		}

		/// <summary>
		/// Outcomes: no existing path, or a newly downloaded document carrying a pad file over an
		/// old one without it, returns NewDoc. An unreadable old file, or an old file with a pad
		/// file and a new one without, returns NewDoc and clears PenDocPath. Otherwise the new
		/// content is merged into the old document, which is returned.
		/// </summary>
		protected LDocument MergeDocuments(LDocument NewDoc, ref string PenDocPath)
		{

			LDocument ReferenceDoc = null;
			LDocument OldDoc = null;
			LDocument NoPadDoc = null;

			string[] copyAreaList;
			bool safeSync = false;

			// if the pendoc doesn't exist
			if (PenDocPath == "")
			{
				// serve the new doc as result
				return NewDoc;
			}
			// open existing docs
			OldDoc = new LDocument(PenDocPath);
			// check integrity
			if (!OldDoc.IsWellFormed || !OldDoc.IsManaged || !OldDoc.VersionIsSupported)
			{
				PenDocPath = "";
				return NewDoc;
			}
			
			// both documents are original image + drawing area
			if (!OldDoc.PadFileProvided)
			{
				if (NewDoc.PadFileProvided)
				{
					return NewDoc;
				}
				ReferenceDoc = OldDoc;
				NoPadDoc = NewDoc;

				// synchronise both background images and drawing coordinates
				SynchronizeDrawingAreas (ref ReferenceDoc, ref NoPadDoc);

			}
			// the original doc included a pad file
			else if (NewDoc.PadFileProvided)
			{
				// everything has been done by MyScript, and it's always done in original page area coordinates
				ReferenceDoc = OldDoc;
				NoPadDoc = NewDoc;
			}
			else
			{
				PenDocPath = "";
				return NewDoc;
			}

			// update the last value of all areas
			// this requires similar names of areas in the original and new document.
			// The only risk of mixing is to have two equal area names and choose to merge.
			decimal referenceLast = 0;
			decimal newLast = 0;

			// Each area's Last becomes the larger of the two documents' values, matched by area
			// name. For example, reference 12 and new 15 give 15, while reference 20 and new 15
			// stay 20.
			for (int areaIndex = 0; areaIndex < ReferenceDoc.Paper.Areas.Count; areaIndex++)
			{
				referenceLast = ReferenceDoc.Paper.Areas[areaIndex].Last;
				string areaName = ReferenceDoc.Paper.Areas[areaIndex].Name;

				if (NoPadDoc.Paper.Areas.Area(areaName).Exists())
				{
					newLast = NoPadDoc.Paper.Areas.Area(areaName).Last;

					if (newLast > referenceLast)
					{
						ReferenceDoc.Paper.Areas[areaIndex].Last = newLast;
					}
				}
			}

			// set original created date to min value
			if ( ( ReferenceDoc.History.Created > NoPadDoc.History.Created ) ||
				 (ReferenceDoc.History.Created == DateTime.MinValue) )
			{
				// unless the new one doesn't have a creating date (weird case : corrupted document ?)
				if (NoPadDoc.History.Created != DateTime.MinValue)
				{
					ReferenceDoc.History.Created = NoPadDoc.History.Created;
				}
			}
			
			// merge storage doc in building doc at layer level
			for (int i = 0; i < NoPadDoc.Layers.Count; i++)
			{
				// New layers are appended after the existing ones, so the older strokes come
				// first.
				ReferenceDoc.Layers.Add(NoPadDoc.Layers[i]);

			}

			// The activity is copied from the new document only when one of its copy areas has
			// strokes in layer 0. Otherwise the reference activity is kept.
			copyAreaList = NewDoc.Paper.GetAreas(DocumentConst.AreaTypeEnum.COPY);
			foreach (string copyArea in copyAreaList)
			{
				if (NewDoc.Layers[0].Areas.Area(copyArea).Strokes.Count > 0)
				{
					safeSync = true;
					break;
				}

			}

			if ( safeSync )
			{
				ReferenceDoc.EditableEmbeddedTags.Activity = NewDoc.EditableEmbeddedTags.Activity;
			}

			return ReferenceDoc;
		}

		/// <summary>
		/// Uses only the first drawing area of each document and does nothing if either has none.
		/// The no-pad branch resizes the reference area to the union of both areas. For example,
		/// reference Left 10 Width 50 and new Left 20 Width 60 give Left 10 and Width 20+60-10 =
		/// 70.
		/// </summary>
		protected void SynchronizeDrawingAreas (ref LDocument ReferenceDoc, ref LDocument NoPadDoc)
		{
			// All dimensions are in MM (Anoto Coordinates)

			// FirstStep : Retrieve coordinates of the two drawing areas
			// Retrieve reference drawing area
			string[] ReferenceDocDrawingAreaList = ReferenceDoc.Paper.GetAreas("drawing");
			if (ReferenceDocDrawingAreaList.Length == 0)
			{
				// nothing to do here...
				return;
			}
			LAreaInfo ReferenceDrawingArea = ReferenceDoc.Paper.Areas.Area(ReferenceDocDrawingAreaList[0]);

			// Retrieve newly downloaded drawing area
			string[] NewDocDrawingAreaList = NoPadDoc.Paper.GetAreas("drawing");
			if (NewDocDrawingAreaList.Length == 0)
			{
				// nothing to do here...
				return;
			}
			LAreaInfo NoPadDrawingArea = NoPadDoc.Paper.Areas.Area(NewDocDrawingAreaList[0]);

			// Second step : align areas names
			if (ReferenceDoc.PadFileProvided) // shorter because no computation has to be done
			{
				// rename area of NoPadDoc like this area in refDoc
				RenameArea (ref NoPadDoc, NewDocDrawingAreaList[0], ReferenceDocDrawingAreaList[0]);

				// translate data in NoPadDoc from nothing to ref coordinates
				Shift (ref NoPadDoc, ReferenceDocDrawingAreaList[0], ReferenceDrawingArea.Left, ReferenceDrawingArea.Top);
			}
			else
			{
				// Third step : Do the computation
				// compute drawing area union
				int FinalLeft;
				int FinalTop;
				int FinalWidth;
				int FinalHeight;

				// Compute final left
				if (NoPadDrawingArea.Left > ReferenceDrawingArea.Left)
				{
					FinalLeft = ReferenceDrawingArea.Left;
				}
				else
				{
					FinalLeft = NoPadDrawingArea.Left;
				}
		
				// Compute final top
				if (NoPadDrawingArea.Top > ReferenceDrawingArea.Top)
				{
					FinalTop = ReferenceDrawingArea.Top;
				}
				else
				{
					FinalTop = NoPadDrawingArea.Top;
				}
		
				// Compute final width
				if ((NoPadDrawingArea.Left + NoPadDrawingArea.Width) > (ReferenceDrawingArea.Left + ReferenceDrawingArea.Width))
				{
					FinalWidth = NoPadDrawingArea.Width + NoPadDrawingArea.Left - FinalLeft;
				}
				else
				{
					FinalWidth = ReferenceDrawingArea.Width + ReferenceDrawingArea.Left - FinalLeft;
				}
		
				// Compute final height
				if ((NoPadDrawingArea.Top + NoPadDrawingArea.Height) > (ReferenceDrawingArea.Top + ReferenceDrawingArea.Height))
				{
					FinalHeight = NoPadDrawingArea.Height + NoPadDrawingArea.Top - FinalTop;
				}
				else
				{
					FinalHeight = ReferenceDrawingArea.Height + ReferenceDrawingArea.Top - FinalTop;
				}

				// Fourth Step : Synchronize the new area we found in the two docs
				// rename area of NoPadDoc like this area in refDoc
				RenameArea (ref NoPadDoc, NewDocDrawingAreaList[0], ReferenceDocDrawingAreaList[0]);

				// translate data in NoPadDoc from nothing to new computed coordinates
				Shift (ref NoPadDoc, ReferenceDocDrawingAreaList[0], FinalLeft, FinalTop);

				// translate data in RefDoc from nothing to new computed coordinates
				Shift (ref ReferenceDoc, ReferenceDocDrawingAreaList[0], FinalLeft, FinalTop);

				// Fifth step : Set references areas coordinates to reality
				ReferenceDrawingArea.Left = FinalLeft;
				ReferenceDrawingArea.Top = FinalTop;
				ReferenceDrawingArea.Width = FinalWidth;
				ReferenceDrawingArea.Height = FinalHeight;
			}
		}

		protected void RenameArea(ref LDocument Doc, string oldName, string newName)
		{
			// Rename paper are
			Doc.Paper.Areas.Area(oldName).Name = newName;

			// Rename layer areas
			for (int layer = 0; layer < Doc.Layers.Count; layer++)
			{
				Doc.Layers[layer].Areas.Area(oldName).Name = newName;
			}

		}

		/// <summary>
		/// The delta is the current position minus the target. For example, Left 30 moving to 10
		/// gives deltaX 20. Every layer is translated, then the paper area is moved. Nothing
		/// happens if the area is already in place.
		/// </summary>
		protected void Shift(ref LDocument Doc, string AreaName, int FinalLeft, int FinalTop)
		{
			// nothing to do if the area is already at the right place
			if (FinalLeft == Doc.Paper.Areas.Area(AreaName).Left && FinalTop == Doc.Paper.Areas.Area(AreaName).Top)
			{
				return;
			}

			// Compute deltaX and deltaY
			int deltaX = Doc.Paper.Areas.Area(AreaName).Left - FinalLeft;
			int deltaY = Doc.Paper.Areas.Area(AreaName).Top - FinalTop;

			// Shift
			for (int layer = 0; layer < Doc.Layers.Count; layer++)
			{
				Doc.Layers[layer].Areas.Area(AreaName).Translate(deltaX, deltaY);
			}
			Doc.Paper.Areas.Area(AreaName).Left = FinalLeft;
			Doc.Paper.Areas.Area(AreaName).Top = FinalTop;
		}
		protected void BuildImage(ref LDocument Doc)
		{
			byte[] imageData = null;

			DocumentRenderer.LDocumentRenderer docRenderer = new DocumentRenderer.LDocumentRenderer();

			// If rendering throws, the document keeps whatever image content it had before.
			try
			{
				docRenderer.BuildImage(Doc);

				// recover image as a bitmap
				Doc.Image.Format = docRenderer.GetImageAsBinary(
										165,
										180,
										ref imageData,
										DocumentRenderer.LDocumentRenderer.SelectionStyle.NoSelection);

				Doc.Image.BinaryContent = imageData;
			}

			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The image is built before recognition. The embedded tags are updated after recognition,
		/// and the sync time is stamped last.
		/// </summary>
		protected bool UpdateDocument(ref LDocument Doc)
		{
			BuildImage(ref Doc);
			bool recResult = LCommonIcr.Recognize(ref Doc);
			Doc.EditableEmbeddedTags.Update(ref Doc);
			Doc.History.LastSynchronized = System.DateTime.Now;

			return recResult;
		}

		/// <summary>
		/// Training documents always go to a single Training.pen in the UserTraining folder,
		/// overwritten each time. The name is appended directly, so the folder path is expected to
		/// end with a separator. An unfinished or failed training is saved; a successful one
		/// deletes the file. These documents never reach LastDownloadList.
		/// </summary>
		protected void TreatTrainingDoc(bool IcrResult, ref LDocument Doc)
		{
			LUIManager UI_Manager = LUIManager.GetInstance();

			// check if the directory exist
			if ( !System.IO.Directory.Exists(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.UserTraining)) )
			{
				// create user training directory
				System.IO.Directory.CreateDirectory(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.UserTraining));			
			}

			string SavePath = LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.UserTraining) + "Training.pen";

 
			// token is still down
			if (!Doc.EditableEmbeddedTags.Done)
			{
				UI_Manager.TrainingNotFinalized();
				Doc.Save(SavePath);
				return;
			}


			// we couldn't train
			if (!IcrResult)
			{
				UI_Manager.TrainingFailed();
				Doc.Save(SavePath);
				return;
			}
			
			// training is successful
			UI_Manager.TrainingSucceed();

			// Deletion of last valid training file
			if (System.IO.File.Exists(SavePath))
			{
				System.IO.File.Delete(SavePath);
			}
		}

		protected string SaveDocInRootDirectory(LDocument Doc, string OriginPath)
		{
			int i = 2, pos;

			string DocName = "";
			string PageNum = "";
			string DocPath = "";
			string Dir = "";
			LUIManager UI_Manager = LUIManager.GetInstance();

			// create default doc name with address
			if (OriginPath == "")
			{
				// retrieve the creation date
				DateTime lastDate = Doc.History.Created;
			
				// retrieving last page number
				LCustomAttribute Att = Doc.Paper.CustAttribs.CustAttrib("page_num");
				// If the page_num attribute cannot be read, the page-based name is skipped.
				if (Att.Exists())
				{
					try
					{
						PageNum = Att.Value;
					}
					catch (Exception)
					{
						PageNum = "";
					}
				}
				
				// customise file name
				if (PageNum != "")
				{
					DocName = UI_Manager.PageString + PageNum + " " + lastDate.ToShortDateString();
					// Short date strings can contain characters such as '/', so the name is made
					// file-safe here.
					LResManager.MakeValidFileName(ref DocName);
				}


				// use "Post-it(R) Note" as file name  if the source file is a post-it whiteboard
				if (Doc.EditableEmbeddedTags.Activity == RuleConst.ActivityEnum.POSTIT)
				{
					// A Post-it activity overrides any page-based name.
					DocName = "Post-it(R) Note";
				}

				// last use case : use the default name with the creation date
				if (DocName == "")
				{
					DocName = UI_Manager.UntitledDocName + " " + lastDate.ToShortDateString();
				}
			}
			else // use the existing document name
			{
				// extract path, dir and filename
				System.IO.FileInfo fi = new System.IO.FileInfo(OriginPath);

				// This comparison includes a trailing separator, so it only matches if
				// m_MyPenDocPath also ends with one. The path built below relies on the same form.
				Dir = fi.DirectoryName + System.IO.Path.DirectorySeparatorChar;

				// if the existing document is already in the root directory -> save it in place
				if (Dir == m_MyPenDocPath)
				{
					// If saving in place fails, the code falls through and saves a new copy in the
					// root.
					if ( Doc.Save(OriginPath) )
					{
						return OriginPath;
					}
				}

				// copy it in root directory with existing name
				DocName = fi.Name;

				// remove file extension
				DocName = DocName.Replace(fi.Extension, "");

				// remove the "(number)" at the end of the file name
				if (DocName.EndsWith(")"))
				{
					// find the last "("
					pos = DocName.LastIndexOf("(");

					if (pos >= 0)
					{
						// copy the DocName
						DocName = DocName.Substring(0, pos);
					}
				}
			}

			// make valid filename
			LResManager.MakeValidFileName(ref DocName);

			DocPath = m_MyPenDocPath + DocName + ".pen";


			// Counting starts at 2, giving Notes.pen, Notes(2).pen, Notes(3).pen and so on.
			while ( System.IO.File.Exists(DocPath) )
			{
				DocPath = m_MyPenDocPath + DocName + "(" + i + ").pen";
				i++;
			}

			// save the file and return its path.
			Doc.Save(DocPath);

			return DocPath;
		}

	}

}
