using System;
using System.Xml;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// A pen document (.pen): the paper it was written on, its history, tags, image and the layers of strokes
	/// of each synchronization, kept as plain XML.
	/// </summary>
	public class LDocument : LXmlPart
	{
		/// <summary>
		/// The version of the .pen files this code reads and writes
		/// </summary>
		public const string FileVersion = "1.0";

		protected XmlDocument m_Xml = new XmlDocument();
		protected bool m_IsWellFormed = true;

		public LDocument() : base(null)
		{
			m_Xml.LoadXml("<penDocument version=\"" + FileVersion + "\"><paper/></penDocument>");
			m_Element = m_Xml.DocumentElement;
		}

		public LDocument(string Path) : base(null)
		{
			try
			{
				m_Xml.Load(Path);
			}
			catch (Exception)
			{
				m_IsWellFormed = false;
				m_Xml.LoadXml("<penDocument/>");
			}
			m_Element = m_Xml.DocumentElement;
		}

		public bool IsWellFormed
		{
			get { return m_IsWellFormed; }
		}

		/// <summary>
		/// True when the file is a pen document with a paper identity
		/// </summary>
		public bool IsManaged
		{
			get { return m_Element.Name == "penDocument" && m_Element.SelectSingleNode("paper[@penId != '']") != null; }
		}

		public bool VersionIsSupported
		{
			get { return Get("version") == FileVersion; }
		}

		/// <summary>
		/// True when the paper's description (PAD file) was known at synchronization
		/// </summary>
		public bool PadFileProvided
		{
			get { return Get("padFileProvided") == "true"; }
			set { Set("padFileProvided", value ? "true" : "false"); }
		}

		public LPaper Paper
		{
			get { return new LPaper(Child("paper")); }
		}

		public LLayers Layers
		{
			get { return new LLayers(m_Element); }
		}

		public LHistory History
		{
			get { return new LHistory(Child("history")); }
		}

		public LImage Image
		{
			get { return new LImage(Child("image")); }
		}

		public LEditableEmbeddedTags EditableEmbeddedTags
		{
			get { return new LEditableEmbeddedTags(Child("tags")); }
		}

		public bool Save(string Path)
		{
			try
			{
				m_Xml.Save(Path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the identity of a document without loading it all
		/// </summary>
		/// <returns>false when the file is not a pen document</returns>
		static public bool GetIdentity(string FileName, ref string Address, ref string PenId, ref string BookNumber, ref string IOLocalGUID, ref string Version)
		{
			try
			{
				using (XmlReader Reader = XmlReader.Create(FileName))
				{
					Reader.MoveToContent();
					string DocVersion = Reader.GetAttribute("version");
					if (Reader.Name != "penDocument" || !Reader.ReadToDescendant("paper"))
					{
						return false;
					}
					Address = Reader.GetAttribute("address");
					PenId = Reader.GetAttribute("penId");
					BookNumber = Reader.GetAttribute("copyNumber");
					IOLocalGUID = Reader.GetAttribute("ioLocalGuid");
					Version = DocVersion;
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public class LHistory : LXmlPart
	{
		public LHistory(XmlElement Element) : base(Element)
		{
		}

		/// <summary>
		/// Date of the first stroke; DateTime.MinValue when unknown
		/// </summary>
		public DateTime Created
		{
			get { return GetDate("created"); }
			set { SetDate("created", value); }
		}

		public DateTime LastSynchronized
		{
			get { return GetDate("lastSynchronized"); }
			set { SetDate("lastSynchronized", value); }
		}

		protected DateTime GetDate(string Name)
		{
			if (Get(Name) == "")
			{
				return DateTime.MinValue;
			}
			return XmlConvert.ToDateTime(Get(Name), XmlDateTimeSerializationMode.RoundtripKind);
		}

		protected void SetDate(string Name, DateTime Value)
		{
			Set(Name, XmlConvert.ToString(Value, XmlDateTimeSerializationMode.RoundtripKind));
		}
	}

	public class LImage : LXmlPart
	{
		public LImage(XmlElement Element) : base(Element)
		{
		}

		public string Format
		{
			get { return Get("format"); }
			set { Set("format", value); }
		}

		public byte[] BinaryContent
		{
			get { return Convert.FromBase64String(m_Element.InnerText); }
			set { m_Element.InnerText = Convert.ToBase64String(value); }
		}
	}

	public class LEditableEmbeddedTags : LXmlPart
	{
		public LEditableEmbeddedTags(XmlElement Element) : base(Element)
		{
		}

		public RuleConst.ActivityEnum Activity
		{
			get { return (RuleConst.ActivityEnum) GetInt("activity"); }
			set { SetInt("activity", (int) value); }
		}

		/// <summary>
		/// True when the "done" box of the paper is ticked
		/// </summary>
		public bool Done
		{
			get { return Get("done") == "true"; }
		}

		/// <summary>
		/// Sets the tags from the strokes of the document
		/// </summary>
		public void Update(ref LDocument Doc)
		{
			bool IsDone = false;
			foreach (string Name in Doc.Paper.GetAreas(DocumentConst.AreaTypeEnum.DONE))
			{
				for (int i = 0; i < Doc.Layers.Count; i++)
				{
					if (Doc.Layers[i].Areas.Area(Name).Strokes.Count > 0)
					{
						IsDone = true;
					}
				}
			}
			Set("done", IsDone ? "true" : "false");
		}

		/// <summary>
		/// The activity named by the service that handed the page ("owner::training", "owner::postit")
		/// </summary>
		public void SetActivityFromService(string Service)
		{
			Activity = RuleConst.ActivityEnum.NORMAL;
			if (Service.EndsWith("::training"))
			{
				Activity = RuleConst.ActivityEnum.TRAINING;
			}
			if (Service.EndsWith("::postit"))
			{
				Activity = RuleConst.ActivityEnum.POSTIT;
			}
		}
	}
}
