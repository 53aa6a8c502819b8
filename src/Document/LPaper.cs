using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// The paper a document was written on: its identity, its areas and its custom attributes
	/// </summary>
	public class LPaper : LXmlPart
	{
		public LPaper(XmlElement Element) : base(Element)
		{
		}

		public string PenId
		{
			get { return Get("penId"); }
			set { Set("penId", value); }
		}

		public string Address
		{
			get { return Get("address"); }
			set { Set("address", value); }
		}

		public int CopyNumber
		{
			get { return GetInt("copyNumber"); }
			set { SetInt("copyNumber", value); }
		}

		public string IoLocalGuid
		{
			get { return Get("ioLocalGuid"); }
			set { Set("ioLocalGuid", value); }
		}

		public LAreas Areas
		{
			get { return new LAreas(m_Element); }
		}

		public LCustomAttributes CustAttribs
		{
			get { return new LCustomAttributes(m_Element); }
		}

		public void AddCustomAttribute(string Name, string Value)
		{
			CustAttribs.Add(Name, Value);
		}

		/// <summary>
		/// Names of the areas of a type
		/// </summary>
		public string[] GetAreas(string Type)
		{
			ArrayList Names = new ArrayList();
			foreach (XmlElement Area in m_Element.SelectNodes("area[@type = '" + Type + "']"))
			{
				Names.Add(Area.GetAttribute("name"));
			}
			return (string[]) Names.ToArray(typeof(string));
		}

		public string[] GetAreas(DocumentConst.AreaTypeEnum Type)
		{
			return GetAreas(Type.ToString().ToLower());
		}
	}

	/// <summary>
	/// The areas of the paper, or of a layer
	/// </summary>
	public class LAreas : LXmlPart
	{
		public LAreas(XmlElement Element) : base(Element)
		{
		}

		public int Count
		{
			get { return m_Element.SelectNodes("area").Count; }
		}

		public LAreaInfo this[int Index]
		{
			get { return new LAreaInfo((XmlElement) m_Element.SelectNodes("area")[Index]); }
		}

		/// <summary>
		/// The area of that name; its Exists() is false when there is none
		/// </summary>
		public LAreaInfo Area(string Name)
		{
			return new LAreaInfo((XmlElement) m_Element.SelectSingleNode("area[@name = '" + Name + "']"));
		}

		public void Add(string Name, int Top, int Left, int Width, int Height, string Type)
		{
			LAreaInfo Area = new LAreaInfo(Append("area"));
			Area.Name = Name;
			Area.Top = Top;
			Area.Left = Left;
			Area.Width = Width;
			Area.Height = Height;
			Area.m_Element.SetAttribute("type", Type);
		}
	}

	/// <summary>
	/// An area: its bounds on the paper, or its strokes in a layer
	/// </summary>
	public class LAreaInfo : LXmlPart
	{
		public LAreaInfo(XmlElement Element) : base(Element)
		{
		}

		public string Name
		{
			get { return Get("name"); }
			set { Set("name", value); }
		}

		public int Left
		{
			get { return GetInt("left"); }
			set { SetInt("left", value); }
		}

		public int Top
		{
			get { return GetInt("top"); }
			set { SetInt("top", value); }
		}

		public int Width
		{
			get { return GetInt("width"); }
			set { SetInt("width", value); }
		}

		public int Height
		{
			get { return GetInt("height"); }
			set { SetInt("height", value); }
		}

		/// <summary>
		/// Time of the last stroke, in seconds since 1970
		/// </summary>
		public decimal Last
		{
			get { return Get("last") == "" ? 0 : Decimal.Parse(Get("last"), CultureInfo.InvariantCulture); }
			set { Set("last", value.ToString(CultureInfo.InvariantCulture)); }
		}

		public XmlNodeList Strokes
		{
			get
			{
				if (m_Element == null)
				{
					return new XmlDocument().ChildNodes;
				}
				return m_Element.SelectNodes("stroke");
			}
		}

		public void AddCustomAttribute(string Name, string Value)
		{
			new LCustomAttributes(m_Element).Add(Name, Value);
		}

		/// <summary>
		/// Moves every point of the area's strokes
		/// </summary>
		public void Translate(int DeltaX, int DeltaY)
		{
			foreach (XmlElement Stroke in Strokes)
			{
				Stroke.SetAttribute("x", Shift(Stroke.GetAttribute("x"), DeltaX));
				Stroke.SetAttribute("y", Shift(Stroke.GetAttribute("y"), DeltaY));
			}
		}

		static protected string Shift(string Values, int Delta)
		{
			string[] Points = Values.Split(' ');
			for (int i = 0; i < Points.Length; i++)
			{
				Points[i] = (Single.Parse(Points[i], CultureInfo.InvariantCulture) + Delta).ToString(CultureInfo.InvariantCulture);
			}
			return String.Join(" ", Points);
		}
	}

	public class LCustomAttributes : LXmlPart
	{
		public LCustomAttributes(XmlElement Element) : base(Element)
		{
		}

		public LCustomAttribute CustAttrib(string Name)
		{
			return new LCustomAttribute((XmlElement) m_Element.SelectSingleNode("attribute[@name = '" + Name + "']"));
		}

		public void Add(string Name, string Value)
		{
			XmlElement Attribute = CustAttrib(Name).m_Element;
			if (Attribute == null)
			{
				Attribute = Append("attribute");
				Attribute.SetAttribute("name", Name);
			}
			Attribute.SetAttribute("value", Value);
		}
	}

	public class LCustomAttribute : LXmlPart
	{
		public LCustomAttribute(XmlElement Element) : base(Element)
		{
		}

		public string Value
		{
			get { return Get("value"); }
		}
	}

	public class LLayers : LXmlPart
	{
		public LLayers(XmlElement Element) : base(Element)
		{
		}

		public int Count
		{
			get { return m_Element.SelectNodes("layer").Count; }
		}

		public LLayer this[int Index]
		{
			get { return new LLayer((XmlElement) m_Element.SelectNodes("layer")[Index]); }
		}

		/// <summary>
		/// Adds an empty layer
		/// </summary>
		public void Add()
		{
			Append("layer");
		}

		/// <summary>
		/// Adds a copy of a layer of another document
		/// </summary>
		public void Add(LLayer Layer)
		{
			Import(Layer.m_Element);
		}
	}

	/// <summary>
	/// The strokes of one synchronization, by area
	/// </summary>
	public class LLayer : LXmlPart
	{
		public LLayer(XmlElement Element) : base(Element)
		{
		}

		public LAreas Areas
		{
			get { return new LAreas(m_Element); }
		}
	}

	/// <summary>
	/// Collects the strokes of an area, then writes the area into a layer
	/// </summary>
	public class AreaWriter : LXmlPart
	{
		public AreaWriter(string Name) : base(new XmlDocument().CreateElement("area"))
		{
			Set("name", Name);
		}

		public void AddStroke(int Duration, int StartSecond, int StartMillisecond, float[] X, float[] Y, byte[] F)
		{
			XmlElement Stroke = Append("stroke");
			Stroke.SetAttribute("duration", Duration.ToString(CultureInfo.InvariantCulture));
			Stroke.SetAttribute("second", StartSecond.ToString(CultureInfo.InvariantCulture));
			Stroke.SetAttribute("millisecond", StartMillisecond.ToString(CultureInfo.InvariantCulture));
			Stroke.SetAttribute("x", Join(X));
			Stroke.SetAttribute("y", Join(Y));
			Stroke.SetAttribute("force", Join(F));
		}

		public void Add(LLayer Layer)
		{
			Layer.Import(m_Element);
		}

		static protected string Join(Array Values)
		{
			string[] Texts = new string[Values.Length];
			for (int i = 0; i < Values.Length; i++)
			{
				Texts[i] = Convert.ToString(Values.GetValue(i), CultureInfo.InvariantCulture);
			}
			return String.Join(" ", Texts);
		}
	}
}
