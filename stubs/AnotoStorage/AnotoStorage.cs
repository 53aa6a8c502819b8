// Stand-in for the pen vendor's stroke storage (AnotoStorage). It keeps the pages copied from the pens on disk,
// one file a page and a synchronization, "<address>#<copy>#<sync>.xml" in a folder a pen, under the folder
// that the ANOTO_STORAGE environment variable names (by default the application data folder's AnotoStorage).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AnotoStorage
{
	public interface IStrokeStorage
	{
		IPen getPen(string penId);
	}

	public interface IPen
	{
		string penId { get; }
		IStacks getStacks(object addresses, int syncId);
		void deletePages(object addresses);
	}

	public interface IStacks : IEnumerable
	{
		object Item(int index);
	}

	public interface IStack : IEnumerable
	{
		IStackPage getPage(int copyNumber);
	}

	public interface IStackPage
	{
		string pageAddress { get; }
		int copyNumber { get; }
		IPageAreas pageAreas { get; }
		string[] attributeList { get; }
		string getAttribute(string name);
	}

	public interface IPageAreas : IEnumerable
	{
	}

	public interface IPageArea
	{
		string type { get; }
		string name { get; }
		Bounds bounds { get; }
		IPenStrokes penStrokes { get; }
		string[] attributeList { get; }
		string getAttribute(string name);
		bool hasPenStrokes { get; }
	}

	public interface IPenStrokes : IEnumerable
	{
		Bounds bounds { get; }
	}

	public interface IPenStroke
	{
		float[] x { get; }
		float[] y { get; }
		byte[] force { get; }
		int duration { get; }
		int startSecond { get; }
		int startMillisecond { get; }
	}

	public class Bounds
	{
		public int top, left, width, height;
	}

	public class StrokeStorageClass : IStrokeStorage
	{
		static public string Folder
		{
			get { return SettingFolder("ANOTO_STORAGE", "AnotoStorage"); }
		}

		/// <summary>
		/// The folder an environment variable names, by default the application data folder's Name
		/// </summary>
		static public string SettingFolder(string Variable, string Name)
		{
			string Result = Environment.GetEnvironmentVariable(Variable);
			if (Result == null || Result == "")
			{
				Result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Name);
			}
			return Result;
		}

		public IPen getPen(string penId)
		{
			return new PenClass(penId);
		}

		/// <summary>
		/// Copies pages of a pen (page elements of its data file) as a new synchronization
		/// </summary>
		/// <returns>The id of the synchronization</returns>
		public int AddPages(string PenId, XmlNodeList Pages)
		{
			string PenFolder = Path.Combine(Folder, PenId);
			int SyncId = 1;
			Directory.CreateDirectory(PenFolder);
			foreach (string File in Directory.GetFiles(PenFolder, "*.xml"))
			{
				string Name = Path.GetFileNameWithoutExtension(File);
				SyncId = Math.Max(SyncId, 1 + Int32.Parse(Name.Substring(Name.LastIndexOf('#') + 1)));
			}
			foreach (XmlElement Page in Pages)
			{
				XmlDocument PageFile = new XmlDocument();
				PageFile.AppendChild(PageFile.ImportNode(Page, true));
				PageFile.Save(Path.Combine(PenFolder, Page.GetAttribute("address") + "#" + Int32.Parse(Page.GetAttribute("copy")) + "#" + SyncId + ".xml"));
			}
			return SyncId;
		}
	}

	public class PenClass : IPen
	{
		protected string m_PenId;

		public PenClass(string PenId)
		{
			m_PenId = PenId;
		}

		public string penId
		{
			get { return m_PenId; }
		}

		/// <summary>
		/// A stack for each address ("address" or "address#copy"), of the pages of one synchronization, or of all when syncId is 0
		/// </summary>
		public IStacks getStacks(object addresses, int syncId)
		{
			StacksClass Stacks = new StacksClass();
			foreach (string Address in List(addresses))
			{
				StackClass Stack = new StackClass();
				foreach (string File in Files(Address, syncId))
				{
					XmlDocument PageFile = new XmlDocument();
					PageFile.Load(File);
					int CopyNumber = Int32.Parse(PageFile.DocumentElement.GetAttribute("copy"));
					StackPageClass Page = (StackPageClass) Stack.getPage(CopyNumber);
					if (Page == null)
					{
						Page = new StackPageClass();
						Stack.Add(Page);
					}
					Page.Add(PageFile.DocumentElement);
				}
				Stacks.Add(Stack);
			}
			return Stacks;
		}

		public void deletePages(object addresses)
		{
			foreach (string Address in List(addresses))
			{
				foreach (string File in Files(Address, 0))
				{
					System.IO.File.Delete(File);
				}
			}
		}

		static protected string[] List(object Addresses)
		{
			if (Addresses is string)
			{
				return new string[] { (string) Addresses };
			}
			return (string[]) Addresses;
		}

		protected string[] Files(string Address, int SyncId)
		{
			string[] Parts = Address.Split('#');
			string Pattern = Parts[0] + "#" + (Parts.Length > 1 ? Parts[1] : "*") + "#" + (SyncId == 0 ? "*" : SyncId.ToString()) + ".xml";
			string[] Result = Directory.GetFiles(Path.Combine(StrokeStorageClass.Folder, m_PenId), Pattern);
			Array.Sort(Result);
			return Result;
		}
	}

	public class StacksClass : ArrayList, IStacks
	{
		public object Item(int index)
		{
			return this[index - 1];
		}
	}

	public class StackClass : ArrayList, IStack
	{
		public IStackPage getPage(int copyNumber)
		{
			foreach (IStackPage Page in this)
			{
				if (Page.copyNumber == copyNumber)
				{
					return Page;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// A page: the strokes of its areas in all the synchronizations read
	/// </summary>
	public class StackPageClass : ArrayList, IStackPage
	{
		public string pageAddress
		{
			get { return Page.GetAttribute("address"); }
		}

		public int copyNumber
		{
			get { return Int32.Parse(Page.GetAttribute("copy")); }
		}

		public IPageAreas pageAreas
		{
			get
			{
				PageAreasClass Areas = new PageAreasClass();
				Hashtable ByName = new Hashtable();
				foreach (XmlElement Sync in this)
				{
					foreach (XmlElement Area in Sync.SelectNodes("area"))
					{
						if (!ByName.Contains(Area.GetAttribute("name")))
						{
							ByName[Area.GetAttribute("name")] = new PageAreaClass(Area);
							Areas.Add(ByName[Area.GetAttribute("name")]);
						}
						((PageAreaClass) ByName[Area.GetAttribute("name")]).AddStrokes(Area);
					}
				}
				return Areas;
			}
		}

		public string[] attributeList
		{
			get { return Attributes(Page); }
		}

		public string getAttribute(string name)
		{
			return Attribute(Page, name);
		}

		protected XmlElement Page
		{
			get { return (XmlElement) this[Count - 1]; }
		}

		static public string[] Attributes(XmlElement Element)
		{
			XmlNodeList Nodes = Element.SelectNodes("attribute");
			string[] Names = new string[Nodes.Count];
			for (int i = 0; i < Nodes.Count; i++)
			{
				Names[i] = ((XmlElement) Nodes[i]).GetAttribute("name");
			}
			return Names;
		}

		static public string Attribute(XmlElement Element, string Name)
		{
			foreach (XmlElement Node in Element.SelectNodes("attribute"))
			{
				if (Node.GetAttribute("name") == Name)
				{
					return Node.GetAttribute("value");
				}
			}
			return "";
		}
	}

	public class PageAreasClass : ArrayList, IPageAreas
	{
	}

	public class PageAreaClass : IPageArea
	{
		protected XmlElement m_Area;
		protected PenStrokesClass m_Strokes = new PenStrokesClass();

		public PageAreaClass(XmlElement Area)
		{
			m_Area = Area;
		}

		public void AddStrokes(XmlElement Area)
		{
			foreach (XmlElement Stroke in Area.SelectNodes("stroke"))
			{
				m_Strokes.Add(new PenStrokeClass(Stroke));
			}
		}

		public string type
		{
			get { return m_Area.GetAttribute("type"); }
		}

		public string name
		{
			get { return m_Area.GetAttribute("name"); }
		}

		public Bounds bounds
		{
			get
			{
				Bounds Result = new Bounds();
				Result.top = Int32.Parse(m_Area.GetAttribute("top"));
				Result.left = Int32.Parse(m_Area.GetAttribute("left"));
				Result.width = Int32.Parse(m_Area.GetAttribute("width"));
				Result.height = Int32.Parse(m_Area.GetAttribute("height"));
				return Result;
			}
		}

		public IPenStrokes penStrokes
		{
			get { return m_Strokes; }
		}

		public string[] attributeList
		{
			get { return StackPageClass.Attributes(m_Area); }
		}

		public string getAttribute(string name)
		{
			return StackPageClass.Attribute(m_Area, name);
		}

		public bool hasPenStrokes
		{
			get { return m_Strokes.Count > 0; }
		}
	}

	public class PenStrokesClass : ArrayList, IPenStrokes
	{
		/// <summary>
		/// The smallest rectangle that holds all the points
		/// </summary>
		public Bounds bounds
		{
			get
			{
				float Left = float.MaxValue, Top = float.MaxValue, Right = float.MinValue, Bottom = float.MinValue;
				foreach (IPenStroke Stroke in this)
				{
					for (int i = 0; i < Stroke.x.Length; i++)
					{
						Left = Math.Min(Left, Stroke.x[i]);
						Right = Math.Max(Right, Stroke.x[i]);
						Top = Math.Min(Top, Stroke.y[i]);
						Bottom = Math.Max(Bottom, Stroke.y[i]);
					}
				}
				Bounds Result = new Bounds();
				Result.left = (int) Math.Floor(Left);
				Result.top = (int) Math.Floor(Top);
				Result.width = (int) Math.Ceiling(Right) - Result.left;
				Result.height = (int) Math.Ceiling(Bottom) - Result.top;
				return Result;
			}
		}
	}

	public class PenStrokeClass : IPenStroke
	{
		protected XmlElement m_Stroke;
		protected float[] m_X;
		protected float[] m_Y;
		protected byte[] m_Force;

		/// <summary>
		/// Reads the points once: the Synchronizer reads them point by point
		/// </summary>
		public PenStrokeClass(XmlElement Stroke)
		{
			m_Stroke = Stroke;
			m_X = (float[]) Values("x", typeof(float));
			m_Y = (float[]) Values("y", typeof(float));
			m_Force = (byte[]) Values("force", typeof(byte));
		}

		public float[] x
		{
			get { return m_X; }
		}

		public float[] y
		{
			get { return m_Y; }
		}

		public byte[] force
		{
			get { return m_Force; }
		}

		public int duration
		{
			get { return Int32.Parse(m_Stroke.GetAttribute("duration")); }
		}

		/// <summary>
		/// Seconds since 1970 (UTC)
		/// </summary>
		public int startSecond
		{
			get { return Int32.Parse(m_Stroke.GetAttribute("second")); }
		}

		public int startMillisecond
		{
			get { return Int32.Parse(m_Stroke.GetAttribute("millisecond")); }
		}

		protected Array Values(string Name, Type ElementType)
		{
			string[] Texts = m_Stroke.GetAttribute(Name).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Array Result = Array.CreateInstance(ElementType, Texts.Length);
			for (int i = 0; i < Texts.Length; i++)
			{
				Result.SetValue(Convert.ChangeType(Texts[i], ElementType, CultureInfo.InvariantCulture), i);
			}
			return Result;
		}
	}
}
