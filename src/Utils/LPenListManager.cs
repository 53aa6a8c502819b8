using System;
using Microsoft.Win32;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// The pens known to the user, with the date of their last download, in the registry
	/// </summary>
	public class LPenListManager
	{
		protected RegistryKey m_Pens = Registry.CurrentUser.CreateSubKey(LRegManager.KeyName + "\\Pens");

		public bool IsPenInList(string PenId)
		{
			return m_Pens.GetValue(PenId) != null;
		}

		public void AddPenInList(string PenId)
		{
			m_Pens.SetValue(PenId, "");
		}

		public void SetLastDownloadDate(string PenId)
		{
			m_Pens.SetValue(PenId, DateTime.Now.ToString(LResManager.InternalFormat));
		}
	}
}
