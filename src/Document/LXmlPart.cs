using System;
using System.Globalization;
using System.Xml;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// Base of the parts of a pen document: each part reads and writes its own XML element.
	/// A part whose element is missing reads empty values and ignores what is written to it.
	/// </summary>
	public class LXmlPart
	{
		protected internal XmlElement m_Element;

		public LXmlPart(XmlElement Element)
		{
			m_Element = Element;
		}

		public bool Exists()
		{
			return m_Element != null;
		}

		protected string Get(string Name)
		{
			if (m_Element == null)
			{
				return "";
			}
			return m_Element.GetAttribute(Name);
		}

		protected void Set(string Name, string Value)
		{
			if (m_Element != null)
			{
				m_Element.SetAttribute(Name, Value);
			}
		}

		protected int GetInt(string Name)
		{
			if (Get(Name) == "")
			{
				return 0;
			}
			return Int32.Parse(Get(Name), CultureInfo.InvariantCulture);
		}

		protected void SetInt(string Name, int Value)
		{
			Set(Name, Value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Returns the child element of that name, created when missing
		/// </summary>
		protected XmlElement Child(string Name)
		{
			XmlElement Result = (XmlElement) m_Element.SelectSingleNode(Name);
			if (Result == null)
			{
				Result = Append(Name);
			}
			return Result;
		}

		protected XmlElement Append(string Name)
		{
			return (XmlElement) m_Element.AppendChild(m_Element.OwnerDocument.CreateElement(Name));
		}

		/// <summary>
		/// Appends a copy of an element of any document
		/// </summary>
		protected internal void Import(XmlElement Element)
		{
			m_Element.AppendChild(m_Element.OwnerDocument.ImportNode(Element, true));
		}
	}
}
