using System;
using System.Globalization;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// Formats and names that do not depend on the user's language
	/// </summary>
	public class LResManager
	{
		/// <summary>
		/// The format of the numbers and dates the programs exchange
		/// </summary>
		static public readonly CultureInfo InternalFormat = CultureInfo.InvariantCulture;

		/// <summary>
		/// Replaces the characters that Windows forbids in a file name by '-'
		/// </summary>
		static public void MakeValidFileName(ref string Name)
		{
			foreach (char Forbidden in "\\/:*?\"<>|")
			{
				Name = Name.Replace(Forbidden, '-');
			}
		}
	}
}
