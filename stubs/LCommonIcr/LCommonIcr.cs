// Stand-in for the handwriting recognition engine (Calbelia.Pen.CommonIcr): it recognizes nothing, and only
// tells whether a document holds ink.
using Calbelia.Pen.Document;

namespace Calbelia.Pen.CommonIcr
{
	public class LCommonIcr
	{
		static public void StartEngine()
		{
		}

		static public void StopEngine()
		{
		}

		/// <summary>
		/// True when the document holds ink
		/// </summary>
		static public bool Recognize(ref LDocument Doc)
		{
			for (int i = 0; i < Doc.Layers.Count; i++)
			{
				for (int j = 0; j < Doc.Paper.Areas.Count; j++)
				{
					if (Doc.Layers[i].Areas.Area(Doc.Paper.Areas[j].Name).Strokes.Count > 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
