/*
 * Checks CImportLog's combined result, its HTML output as written by the example host, and the
 * text log that ImportData writes in the temp folder. GetLogResult reports the worst record: Fault
 * counts as Error, Warning as Warning, and Debug and plain writes as Info.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SapSupport.Tests
{
	public class LogTests
	{
		[Fact]
		public void GetLogResult_ErrorOverWarningOverInfo()
		{
			CImportLog log = new CImportLog();
			Assert.Equal(ELogMessage.Info, log.GetLogResult());
			// A Debug record does not raise the result above Info.
			log.Write("heap", ELogSeverity.Debug);
			log.Write("info");
			Assert.Equal(ELogMessage.Info, log.GetLogResult());
			log.Write("warning", ELogSeverity.Warning);
			log.Write("fault", ELogSeverity.Fault);
			log.Write("info");
			// A later Info does not lower the result: the worst record wins.
			Assert.Equal(ELogMessage.Error, log.GetLogResult());
			log = new CImportLog();
			log.Write("warning", ELogSeverity.Warning);
			log.Write("info");
			Assert.Equal(ELogMessage.Warning, log.GetLogResult());
		}

		/// <summary>
		/// Save finds its stylesheet in the program's folder, so it runs in the example program.
		/// </summary>
		[Fact]
		public void Save_WritesEachRecordsTypeAndTextAsHtml()
		{
			string settingsFile = Path.Combine(Path.GetTempPath(), "SapSupportTestSettings.txt");
			string htmlFile = Path.Combine(Path.GetTempPath(), "SapSupportTestLog.html");
			File.Delete(htmlFile);
			// Undefined Relationships=Bad forces an Error, so the saved log holds both Info and
			// Error records.
			File.WriteAllLines(settingsFile, new string[] {
				"Application Server=" + Helpers.SystemFolder, "Client=100", "System Number=00",
				"View=ORG", "Extended Object ID=1", "XmlFileName=" + Helpers.XmlFileName,
				"Undefined Relationships=Bad" });

			ProcessStartInfo start = new ProcessStartInfo("mono", "SapExample.exe \"" + settingsFile + "\" \"" + htmlFile + "\"");
			start.WorkingDirectory = Helpers.OutputFolder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			// MONO_IOMAP=all makes mono match file names regardless of case and path separators.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(start))
			{
				// A failing Save would wait in a message box: end it after a while.
				bool bExited = process.WaitForExit(120000);
				if (!bExited)
					process.Kill();
				Assert.True(bExited);
				Assert.Equal(0, process.ExitCode);
				// ImportData returns null here, so no table is printed and the output is the
				// result alone; Main returns 0 after any import, failed or not.
				Assert.Equal("Error", process.StandardOutput.ReadToEnd().Trim());
			}
			string html = File.ReadAllText(htmlFile);
			Assert.Contains("<td>Info</td>", html);
			Assert.Contains("<td>Connection string: ", html);
			Assert.Contains("<td>Error</td>", html);
			Assert.Contains("<td>Undefined Relationships: each name must start with", html);
		}

		[Fact]
		public void TextLog_StartsAnewAndHoldsTheImportsLines()
		{
			// Stale text written first shows that an import truncates the log instead of
			// appending.
			File.WriteAllText(Helpers.TextLog, "stale");
			Assert.NotNull(new SapAdapter().ImportData(Helpers.Settings("View", "ORG", "Extended Object ID", "1"), new CImportLog()));
			string text = Helpers.ReadTextLog();
			Assert.DoesNotContain("stale", text);
			// Each line holds a timestamp, a tab, the severity and a tab before the text.
			Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\tInfo\tParsing the XML\r?$", RegexOptions.Multiline), text);
			// The managed heap size line is written to the text log too.
			Assert.Matches(new Regex(@"\tManaged heap: \d+ bytes"), text);
		}
	}
}
