// Stand-in for the suite's My Pen Document program: it prints the arguments it was given, and ends.
using System;

public class MyPenDocument
{
	static void Main(string[] Args)
	{
		Console.WriteLine("MyPenDocument.exe \"" + String.Join("\" \"", Args) + "\"");
	}
}
