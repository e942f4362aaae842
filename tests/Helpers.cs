using System.Collections;
using System.IO;
using Xunit;

// The text log is one file, and Windows Forms wants one thread: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SapSupport.Tests
{
	static class Helpers
	{
		/// <summary>The build's folder: the runner may run a shadow copy of this assembly.</summary>
		public static string OutputFolder
		{
			get{return Path.GetDirectoryName(new System.Uri(typeof(Helpers).Assembly.CodeBase).LocalPath);}
		}

		/// <summary>The stand-in SAP system of the tests.</summary>
		public static string SystemFolder
		{
			get{return Path.Combine(OutputFolder, "data", "sap");}
		}

		public static string XmlFileName
		{
			get{return Path.Combine(Path.GetTempPath(), "SapSupportTest.xml");}
		}

		public static string TextLog
		{
			get{return Path.Combine(Path.GetTempPath(), "SapSupport.log");}
		}

		/// <summary>
		/// Logon and query settings for the test system, with the given name/value pairs over them.
		/// </summary>
		public static Hashtable Settings(params string[] pairs)
		{
			Hashtable settings = new Hashtable();
			settings["Application Server"] = SystemFolder;
			settings["System Number"] = "00";
			settings["Client"] = "100";
			settings["User"] = "TEST";
			settings["Password"] = "secret";
			settings["Object Type"] = "1";
			settings["XmlFileName"] = XmlFileName;
			for (int i = 0; i < pairs.Length; i += 2)
				settings[pairs[i]] = pairs[i + 1];
			return settings;
		}

		public static string ReadTextLog()
		{
			return File.Exists(TextLog) ? File.ReadAllText(TextLog) : string.Empty;
		}
	}
}
