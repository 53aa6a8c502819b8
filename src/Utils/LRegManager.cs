using System;
using System.IO;
using Microsoft.Win32;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// Reads and writes the settings of the pen suite in the registry, and gives its folders.
	/// </summary>
	public class LRegManager
	{
		public enum RegEnum
		{
			IOLOCALGUID,
			PenDocumentLaunch,
			PenDocked,
			VersioningRole,
			InstallDate,
			LDMDocumentCount,
			LDMSyncCount,
			LDMDoneCount,
			LDMLastSync,
			LDMInstallDate
		}

		public enum SpecialFolderPathEnum
		{
			Personal,
			MyPenDocuments,
			UserTraining
		}

		public const string KeyName = "Software\\Calbelia\\PenManager";
		public const string MessengerKeyName = "Software\\Calbelia\\DesktopMessenger";

		/// <summary>
		/// Reads a setting; an absent one leaves Value as it was
		/// </summary>
		/// <param name="User">true: the current user's setting, false: the machine's</param>
		static public void GetValue(RegEnum Name, ref string Value, bool User)
		{
			RegistryKey Key = OpenKey(Name, User, false);
			if (Key != null && Key.GetValue(Name.ToString()) != null)
			{
				Value = Key.GetValue(Name.ToString()).ToString();
			}
		}

		/// <summary>
		/// Reads a numeric setting; an absent one leaves Value as it was, but PenDocked is on by default
		/// </summary>
		static public void GetValue(RegEnum Name, ref int Value, bool User)
		{
			string Text = null;
			GetValue(Name, ref Text, User);
			if (Text != null)
			{
				Value = Convert.ToInt32(Text, LResManager.InternalFormat);
			}
			else if (Name == RegEnum.PenDocked)
			{
				Value = 1;
			}
		}

		/// <summary>
		/// Writes a setting of the current user
		/// </summary>
		static public void SetValue(RegEnum Name, string Value)
		{
			OpenKey(Name, true, true).SetValue(Name.ToString(), Value);
		}

		/// <summary>
		/// What to do when a pen is docked: 0 nothing, 2 ask before synchronizing, else synchronize
		/// </summary>
		static public int AtConnection()
		{
			RegistryKey Key = Registry.CurrentUser.OpenSubKey(KeyName);
			if (Key == null || Key.GetValue("AtConnection") == null)
			{
				return 1;
			}
			return Convert.ToInt32(Key.GetValue("AtConnection").ToString(), LResManager.InternalFormat);
		}

		/// <summary>
		/// The folder of the programs of the suite, ending in a separator
		/// </summary>
		static public string GetApplicationPath()
		{
			return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// A folder of the user, ending in a separator
		/// </summary>
		static public string GetSpecialFolderPath(SpecialFolderPathEnum Folder)
		{
			string Result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (Folder == SpecialFolderPathEnum.MyPenDocuments)
			{
				Result = Path.Combine(Result, "My Pen Documents");
			}
			if (Folder == SpecialFolderPathEnum.UserTraining)
			{
				Result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calbelia" + Path.DirectorySeparatorChar + "UserTraining");
			}
			return Result + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// The key of a setting: the Desktop Messenger's counters, or the pen suite's settings
		/// </summary>
		static protected RegistryKey OpenKey(RegEnum Name, bool User, bool Write)
		{
			RegistryKey Root = User ? Registry.CurrentUser : Registry.LocalMachine;
			string SubKey = Name.ToString().StartsWith("LDM") ? MessengerKeyName : KeyName;
			if (Write)
			{
				return Root.CreateSubKey(SubKey);
			}
			return Root.OpenSubKey(SubKey);
		}
	}
}
