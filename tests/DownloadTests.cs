/*
 * Exercises SapAdapter's connection test and XML download against the answer folder at
 * Helpers.SystemFolder, from which the SAP.Connector classes read each function's answer as
 * <function>/<view>_<object id>.xml. Each test builds its settings through Helpers.Settings and
 * checks the returned flag, the CImportLog result, the files written to Helpers.XmlFileName and
 * the text log in the temp folder. Every run shares that one text log, so tests that look for a
 * line logged by their own call delete it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SapSupport.Tests
{
	public class DownloadTests
	{
		[Fact]
		public void TestConnection_AnswersWhenTheSystemIsThere()
		{
			CImportLog log = new CImportLog();
			Assert.True(new SapAdapter().TestConnection(Helpers.Settings(), log));
			Assert.Equal(ELogMessage.Info, log.GetLogResult());
		}

		[Fact]
		public void TestConnection_LogsTheErrorWhenTheSystemIsMissing()
		{
			CImportLog log = new CImportLog();
			// A folder that does not exist makes Connection.Open throw RfcException with code
			// COMMUNICATION_FAILURE; the adapter must return false and put the code in the text
			// log rather than throw.
			bool bResult = new SapAdapter().TestConnection(Helpers.Settings("Application Server", Path.Combine(Helpers.SystemFolder, "missing")), log);
			Assert.False(bResult);
			Assert.Equal(ELogMessage.Error, log.GetLogResult());
			Assert.Contains("COMMUNICATION_FAILURE", Helpers.ReadTextLog());
		}

		[Fact]
		public void TestConnection_ThrowsWithoutAConnectionString()
		{
			// With Client set to text, TestConnection must throw a plain Exception saying the
			// connection string is empty, instead of returning false.
			Exception ex = Assert.Throws<Exception>(() => new SapAdapter().TestConnection(Helpers.Settings("Client", "abc"), new CImportLog()));
			Assert.Contains("connection string is empty", ex.Message);
		}

		/// <summary>
		/// HROCI Version picks the ABAP function: 0 gives HCM, 1 and 3 give HRMSS, 2 gives ZHCM;
		/// served is what that function's VER_1.xml holds, so reading XmlFileName back proves which
		/// folder answered.
		/// </summary>
		[Theory]
		[InlineData("0", "HCM", "HCM_GET_ORGSTRUCTURE_AS_XML (HR-OCI 4.6)")]
		[InlineData("1", "HRMSS", "HRMSS_GET_ORGSTRUCTURE_AS_XML (HR-OCI 6.0)")]
		[InlineData("2", "ZHCM", "alternative function ZHCM_GET_ORGSTRUCTURE_AS_XML")]
		[InlineData("3", "HRMSS", "HRMSS_GET_ORGSTRUCTURE_AS_XML (HR-OCI 6.0)")]
		public void GetXmlString_HrociVersionChoosesTheFunction(string version, string served, string logged)
		{
			// Cleared so the function name found in the log comes from this run.
			File.Delete(Helpers.TextLog);
			string sXml;
			Assert.True(new SapAdapter().GetXmlString(Helpers.Settings("View", "VER", "Extended Object ID", "1", "HROCI Version", version), new CImportLog(), out sXml));
			Assert.Equal(Helpers.XmlFileName, sXml);
			Assert.Equal(served, File.ReadAllText(Helpers.XmlFileName));
			Assert.Contains(logged, Helpers.ReadTextLog());
		}

		[Fact]
		public void GetXmlString_JoinsTheFilesOfSeveralPairs()
		{
			string sXml;
			// Comma-separated View and Extended Object ID lists are paired by position; the first
			// pair's file goes to XmlFileName and the result joins the file names with '*'.
			Assert.True(new SapAdapter().GetXmlString(Helpers.Settings("View", "VER, VER", "Extended Object ID", "1, 2"), new CImportLog(), out sXml));
			string[] files = sXml.Split('*');
			Assert.Equal(2, files.Length);
			Assert.Equal(Helpers.XmlFileName, files[0]);
			Assert.Equal("HCM2", File.ReadAllText(files[1]));
			// The second file lies at a name the adapter chose, so the test removes it.
			File.Delete(files[1]);
		}

		[Fact]
		public void GetXmlString_ThrowsOnAnErrorAnswerAndOnUnpairedIds()
		{
			string sXml;
			// No NONE_1.xml exists, so the connector answers with type E and a message naming that
			// file, and GetXmlString must throw with it.
			Exception ex = Assert.Throws<Exception>(() => new SapAdapter().GetXmlString(Helpers.Settings("View", "NONE", "Extended Object ID", "1"), new CImportLog(), out sXml));
			Assert.Contains("NONE_1.xml", ex.Message);

			// Two views against one object id must throw, with a message saying the lists do not
			// match.
			ex = Assert.Throws<Exception>(() => new SapAdapter().GetXmlString(Helpers.Settings("View", "VER, VER", "Extended Object ID", "1"), new CImportLog(), out sXml));
			Assert.Contains("do not match", ex.Message);
		}

		[Fact]
		public void GetXmlString_ShowsTheQueryInTheParentFormsLabel()
		{
			using (Form form = new Form())
			{
				Label label = new Label();
				form.Controls.Add(label);
				List<string> shown = new List<string>();
				// Records every Text change of the form's first Label, where the adapter shows its
				// progress.
				label.TextChanged += delegate { shown.Add(label.Text); };
				SapAdapter adapter = new SapAdapter();
				adapter.parentForm = form;
				string sXml;
				Assert.True(adapter.GetXmlString(Helpers.Settings("View", "VER", "Extended Object ID", "1"), new CImportLog(), out sXml));
				// One query gives exactly one progress text, naming the count and the view.
				Assert.Single(shown);
				Assert.Contains("Retrieving query 1 of 1", shown[0]);
				Assert.Contains("View ID: VER", shown[0]);
			}
		}

		[Fact]
		public void AbortProxy_EndsTheRunningDownload()
		{
			using (Form form = new Form())
			{
				Label label = new Label();
				form.Controls.Add(label);
				SapAdapter adapter = new SapAdapter();
				adapter.parentForm = form;
				// AbortProxy is called from the progress update, inside the running download;
				// SAPClient throws CANCELLED when its abort flag is set at the start of SAPInvoke
				// or after the answer is read, and the adapter must turn that into false, an Error
				// result and a logged CANCELLED.
				label.TextChanged += delegate { adapter.AbortProxy(); };
				CImportLog log = new CImportLog();
				File.Delete(Helpers.TextLog);
				string sXml;
				Assert.False(adapter.GetXmlString(Helpers.Settings("View", "VER", "Extended Object ID", "1"), log, out sXml));
				Assert.Equal(ELogMessage.Error, log.GetLogResult());
				Assert.Contains("CANCELLED", Helpers.ReadTextLog());
			}
		}
	}
}
