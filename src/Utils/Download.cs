using System.IO;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// The download witness: a file that tells the other programs of the suite that a download is under way
	/// </summary>
	public class Download
	{
		static protected string WitnessPath = Path.Combine(Path.GetTempPath(), "Calbelia.Download.witness");

		static public void LaunchDownloadWitness()
		{
			File.WriteAllText(WitnessPath, "");
		}

		static public void KillDownloadWitness()
		{
			File.Delete(WitnessPath);
		}
	}
}
