using System;
using System.IO;
using Xunit;
using Calbelia.Pen.Synchronizer;
using Calbelia.Pen.Utils;

// the tests share the Synchronizer's singletons, settings and folders
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calbelia.Pen.Synchronizer.Tests
{
	/// <summary>
	/// Gives the tests a home of their own: My Pen Documents, the training folder, the settings and the stroke storage are under it
	/// </summary>
	public class TestHome
	{
		/// <summary>
		/// The static constructor deletes this folder and all it holds, so it must be the test home
		/// and no other.
		/// </summary>
		static public readonly string Home = Environment.GetEnvironmentVariable("HOME");
		/// <summary>
		/// This is in the temp folder, outside Home, so neither deleting Home nor Clean removes it;
		/// DirectorsTests deletes it before each test.
		/// </summary>
		static public readonly string Witness = Path.Combine(Path.GetTempPath(), "Calbelia.Download.witness");
		/// <summary>
		/// Set once, by the static constructor, before any test reads it.
		/// </summary>
		static public string MyPenDocuments;

		static TestHome()
		{
			// the tests empty this home: refuse any other than the one Synchronizer.runsettings gives
			if (Path.GetFileName(Home) != "SynchronizerTests")
			{
				throw new InvalidOperationException("Run the tests with Synchronizer.runsettings");
			}
			if (Directory.Exists(Home))
			{
				// This runs once a process, on the first use of TestHome, so each run starts from
				// an empty home.
				Directory.Delete(Home, true);
			}
			MyPenDocuments = LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.MyPenDocuments);
			// This also creates the folders above it, since Home was just deleted.
			Directory.CreateDirectory(MyPenDocuments);
			// no training folder: the Synchronizer starts without one
		}

		/// <summary>
		/// Empties My Pen Documents and rebuilds the index, as a new dispatch does
		/// </summary>
		static public void Clean()
		{
			// Only the files directly in the folder are removed; subfolders and the stroke storage
			// stay.
			foreach (string Document in Directory.GetFiles(MyPenDocuments))
			{
				File.Delete(Document);
			}
			// This runs after the files are gone, so the rebuilt index holds none of them.
			LDocumentsManager.GetInstance().Reset();
		}
	}
}
