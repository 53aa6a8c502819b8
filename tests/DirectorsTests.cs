using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using LplsLib;
using StorageHandlerLib;
using Calbelia.Pen.Utils;

namespace Calbelia.Pen.Synchronizer.Tests
{
	/// <summary>
	/// Docking and dispatch, through the directors the pen service and the storage handler call
	/// </summary>
	public class DirectorsTests
	{
		/// <summary>
		/// One docking director for all: its constructor names the thread that builds it
		/// </summary>
		static protected LDockingDirector s_Docking;
		/// <summary>
		/// The constructor deletes PenDocked and AtConnection, so each test starts from the default
		/// settings.
		/// </summary>
		protected RegistryKey m_Settings;

		/// <summary>
		/// A pen that records whether its synchronization was started, and whether the witness was there then
		/// </summary>
		protected class RecordingPen : LplsLib.Pen
		{
			public bool Synced = false;
			public bool WitnessWasThere = false;

			/// <summary>
			/// Pen.Id strips the ".xml", so it gives back Id. The file is never read, because
			/// StartSync is overridden.
			/// </summary>
			public RecordingPen(string Id) : base(Id + ".xml")
			{
			}

			public override void StartSync()
			{
				// This is checked when the sync starts, so it shows whether the witness was
				// launched before that point.
				WitnessWasThere = File.Exists(TestHome.Witness);
				Synced = true;
			}
		}

		public DirectorsTests()
		{
			TestHome.Clean();
			// xUnit builds a new instance for each test, but the docking director is built only
			// once, by the first test.
			if (s_Docking == null)
			{
				s_Docking = new LDockingDirector();
			}
			m_Settings = Registry.CurrentUser.CreateSubKey(LRegManager.KeyName);
			// With false, a missing value is no error.
			m_Settings.DeleteValue("PenDocked", false);
			m_Settings.DeleteValue("AtConnection", false);
			// File.Delete does nothing when the file is missing, so a witness left by an earlier
			// test is removed before this one.
			File.Delete(TestHome.Witness);
		}

		/// <summary>
		/// Docks a known pen and waits for its synchronization, three seconds at most
		/// </summary>
		protected RecordingPen Dock(string Id)
		{
			RecordingPen Pen = new RecordingPen(Id);
			// The pen goes into the list before it is docked, so the director treats it as a known
			// pen.
			new LPenListManager().AddPenInList(Id);
			((IDockingDirector) s_Docking).PenDocked(Pen);
			// The sync may start after PenDocked returns. This waits at most 30 × 100 ms = 3 s, so
			// a test that expects no sync always takes the full 3 s.
			for (int i = 0; i < 30 && !Pen.Synced; i++)
			{
				Thread.Sleep(100);
			}
			return Pen;
		}

		[Fact]
		public void KnownPenIsSynchronizedWithTheDefaultSettings()
		{
			RecordingPen Pen = Dock("AJX-KNOWN");
			Assert.True(Pen.Synced);
			Assert.True(Pen.WitnessWasThere);
			// the thread that waits for pens lets the program end
			Thread Server = (Thread) typeof(LDockingDirector).GetField("m_serverThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s_Docking);
			Assert.True(Server.IsBackground);
		}

		[Fact]
		public void DockedPenIsNotSynchronizedWhenTheSettingsSayNo()
		{
			m_Settings.SetValue("PenDocked", "0");
			Assert.False(Dock("AJX-OFF").Synced);

			// With PenDocked gone, only AtConnection = "0" decides the second dock.
			m_Settings.DeleteValue("PenDocked");
			m_Settings.SetValue("AtConnection", "0");
			Assert.False(Dock("AJX-NEVER").Synced);
			Assert.False(File.Exists(TestHome.Witness));
		}

		[Fact]
		public void DoneWithNothingDownloadedKillsTheWitness()
		{
			Download.LaunchDownloadWitness();
			((IDispatchDirector) new LDispatchDirector()).NotifyApplicationDone();
			Assert.False(File.Exists(TestHome.Witness));
		}
	}
}
