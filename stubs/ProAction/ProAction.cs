// Stand-in for the suite's ProAction program, which opens the downloaded documents: it prints the arguments it was given, and ends.
using System;

public class ProAction
{
	static void Main(string[] Args)
	{
		Console.WriteLine("ProAction.exe \"" + String.Join("\" \"", Args) + "\"");
	}
}
