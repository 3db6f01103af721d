using System;
using System.IO;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The console mode: MainClass hands it the arguments when one of -s, -d, -h, -help or
	/// -console is given. -s SOURCE -d DEST converts with the engine, the direction taken from the
	/// two file extensions as MARC Tools does; .mrk8 is the UTF-8 mnemonic form (MARC Tools' UTF8
	/// box). A failure sets the exit code to 1.
	/// </summary>
	public static class cmarcedit
	{
		public static void Main(string[] args)
		{
			string sSource = "";
			string sDest = "";
			bool bHelp = false;

			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i].ToLower())
				{
					case "-s":
						if (i + 1 < args.Length)
							sSource = args[++i];
						break;
					case "-d":
						if (i + 1 < args.Length)
							sDest = args[++i];
						break;
					case "-h":
					case "-help":
					case "-console":
						bHelp = true;
						break;
				}
			}

			if (bHelp || sSource.Length == 0 || sDest.Length == 0)
			{
				PrintUsage();
				return;
			}

			if (!File.Exists(sSource))
			{
				Console.WriteLine("Error: source file not found: " + sSource);
				Environment.ExitCode = 1;
				return;
			}

			string sFrom = Path.GetExtension(sSource).ToLower().TrimStart('.');
			string sTo = Path.GetExtension(sDest).ToLower().TrimStart('.');
			int lError = 0;
			int lRecords = 0;

			try
			{
				helpers h = new helpers();
				mengine60.mengine60 me = h.CreateMARCEngine();
				if (sFrom == "mrc" && sTo == "mrk")
					lRecords = me.ReadMarc(ref sSource, ref sDest, out lError);
				else if (sFrom == "mrc" && sTo == "mrk8")
					lRecords = me.ReadMarc(ref sSource, ref sDest, out lError, 4);
				else if ((sFrom == "mrk" || sFrom == "txt") && sTo == "mrc")
					lRecords = me.ReadMnemonic(ref sSource, ref sDest, out lError);
				else if (sFrom == "mrk8" && sTo == "mrc")
					lRecords = me.ReadMnemonic(ref sSource, ref sDest, out lError, 2);
				else if (sFrom == "mrc" && sTo == "xml")
					lRecords = me.ReadMARCXML(ref sSource, ref sDest, true, out lError);
				else if (sFrom == "xml" && sTo == "mrc")
				{
					me.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError);
					// As in MARC Tools, this conversion does not report a record count.
					lRecords = -1000;
				}
				else if (sFrom == "mrc" && sTo == "json")
					lRecords = me.ReadMARCtoJSON(ref sSource, ref sDest, out lError);
				else if (sFrom == "json" && sTo == "mrc")
					lRecords = me.ReadJSONtoMARC(ref sSource, ref sDest, out lError);
				else
				{
					Console.WriteLine("Error: no conversion from ." + sFrom + " to ." + sTo);
					Environment.ExitCode = 1;
					return;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
				Environment.ExitCode = 1;
				return;
			}

			if (lError < 0)
			{
				Console.WriteLine("Error Number: " + lError.ToString());
				Environment.ExitCode = 1;
				return;
			}
			if (lRecords == -1000)
				Console.WriteLine("Records have been processed.");
			else
				Console.WriteLine(lRecords.ToString() + " records processed.");
		}

		private static void PrintUsage()
		{
			Console.WriteLine("MARC record editor console mode");
			Console.WriteLine("Usage: MacMarcEdit.exe -s SOURCE -d DEST");
			Console.WriteLine("  The conversion is taken from the two file extensions:");
			Console.WriteLine("  .mrc to .mrk or .mrk8        MarcBreaker");
			Console.WriteLine("  .mrk, .mrk8 or .txt to .mrc  MarcMaker");
			Console.WriteLine("  .mrc to .xml                 MARC to MARCXML");
			Console.WriteLine("  .xml to .mrc                 MARCXML to MARC");
			Console.WriteLine("  .mrc to .json                MARC to JSON");
			Console.WriteLine("  .json to .mrc                JSON to MARC");
			Console.WriteLine("  -h, -help, -console          print this help");
		}
	}
}
