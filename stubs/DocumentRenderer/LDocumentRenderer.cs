// Stand-in for the document renderer (DocumentRenderer): it draws nothing, and gives a blank image.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Calbelia.Pen.Document;

namespace DocumentRenderer
{
	public class LDocumentRenderer
	{
		public enum SelectionStyle
		{
			NoSelection
		}

		public void BuildImage(LDocument Doc)
		{
		}

		/// <summary>
		/// A blank PNG image of the asked size
		/// </summary>
		/// <returns>The image's format</returns>
		public string GetImageAsBinary(int Width, int Height, ref byte[] Data, SelectionStyle Style)
		{
			using (Bitmap Image = new Bitmap(Width, Height))
			{
				MemoryStream Stream = new MemoryStream();
				Image.Save(Stream, ImageFormat.Png);
				Data = Stream.ToArray();
			}
			return "png";
		}
	}
}
