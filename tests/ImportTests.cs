/*
 * Checks how SapAdapter.ImportData turns the org-structure answers under Helpers.SystemFolder into
 * a chart table with one row per person box. Each row's _Sap_ReportTo names the 1-based row it
 * reports to, or 0 at the top, and UniqueKey holds three slash-separated parts whose first is
 * empty for a fake person and whose first two are empty for a fake position. The expected rows
 * follow from the answer files of the views each test names.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SapSupport.Tests
{
	public class ImportTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each starts with an empty log; later
		/// imports within one test add to the same log.
		/// </summary>
		private CImportLog m_log = new CImportLog();
		private SapAdapter m_adapter = new SapAdapter();

		private DataTable Import(params string[] pairs)
		{
			return m_adapter.ImportData(Helpers.Settings(pairs), m_log);
		}

		/// <summary>An adapter that writes only the first levels of the chart.</summary>
		private class LevelLimitedAdapter : SapAdapter
		{
			public LevelLimitedAdapter(int levels)
			{
				// Set before any import, the inherited m_maxlevels caps how deep the written chart
				// goes.
				m_maxlevels = levels;
			}
		}

		private static long ReportTo(DataRow row)
		{
			// Convert.ToInt64 accepts whatever numeric type the column holds.
			return Convert.ToInt64(row["_Sap_ReportTo"]);
		}

		[Fact]
		public void OrgUnitHierarchy_MakesOneRowPerPersonBox()
		{
			DataTable table = Import("View", "ORG", "Extended Object ID", "1");
			Assert.Equal(ELogMessage.Info, m_log.GetLogResult());
			// Ann, the vacant Secretary position, the chiefless Works unit, then Bob and Cid under
			// it.
			Assert.Equal(5, table.Rows.Count);

			// The B012 position's person heads the unit, with its job and cost centre.
			DataRow ann = table.Rows[0];
			Assert.Equal("Ann", ann["Person_Name"]);
			Assert.Equal(0, ReportTo(ann));
			Assert.Equal("Chair", ann["Position_Name"]);
			Assert.Equal("Board", ann["OrgUnit_Name"]);
			Assert.Equal("Chair job", ann["Job_Name"]);
			Assert.Equal("Board costs", ann["CostCenter_Name"]);
			Assert.Equal("00000001/20/10", ann["UniqueKey"]);
			// AdditionalData named in KeyDescription: all digits become int, a leading zero stays text.
			Assert.Equal(typeof(int), table.Columns["Position_PHONE"].DataType);
			Assert.Equal(100, ann["Position_PHONE"]);
			Assert.Equal(typeof(string), table.Columns["Person_BADGE"].DataType);
			Assert.Equal("0042", ann["Person_BADGE"]);

			// A position with no person gets a fake person.
			DataRow secretary = table.Rows[1];
			Assert.Equal("Secretary", secretary["Position_Name"]);
			Assert.True(secretary.IsNull("Person_ID"));
			// 1 is the first row, Ann's; the empty first key part marks the fake person.
			Assert.Equal(1, ReportTo(secretary));
			Assert.Equal("/21/10", secretary["UniqueKey"]);

			// A unit with no chief gets a fake position; its persons report to it.
			DataRow works = table.Rows[2];
			Assert.Equal("Works", works["OrgUnit_Name"]);
			Assert.True(works.IsNull("Position_ID"));
			Assert.Equal(1, ReportTo(works));
			// Two empty parts mark the fake position; Bob and Cid report to 3, the third row,
			// which is Works.
			Assert.Equal("//11", works["UniqueKey"]);
			Assert.Equal("Bob", table.Rows[3]["Person_Name"]);
			Assert.Equal(3, ReportTo(table.Rows[3]));
			Assert.Equal("Cid", table.Rows[4]["Person_Name"]);
			Assert.Equal(3, ReportTo(table.Rows[4]));
		}

		[Fact]
		public void PositionHierarchy_LogsAPersonWithoutAValidRelationAsOrphan()
		{
			// Position Relation 1 builds a position hierarchy from the POS answer: Deputy reports
			// to Ann's row 1, and Cid, with no valid relation, sits at 0 with a Warning logged.
			DataTable table = Import("View", "POS", "Extended Object ID", "1", "Position Relation", "1");
			Assert.Equal(3, table.Rows.Count);
			Assert.Equal("Ann", table.Rows[0]["Person_Name"]);
			Assert.Equal("Board", table.Rows[0]["OrgUnit_Name"]);
			Assert.Equal("Chair job", table.Rows[0]["Job_Name"]);
			Assert.Equal("Deputy", table.Rows[1]["Position_Name"]);
			Assert.Equal(1, ReportTo(table.Rows[1]));
			Assert.Equal("Cid", table.Rows[2]["Person_Name"]);
			Assert.Equal(0, ReportTo(table.Rows[2]));
			Assert.Equal(ELogMessage.Warning, m_log.GetLogResult());

			// Without the setting, the same adapter goes back to an org-unit hierarchy.
			Assert.Equal(5, Import("View", "ORG", "Extended Object ID", "1").Rows.Count);
		}

		[Fact]
		public void MergeCharts_HangsAChartIntoASharedPersonAndLogsAnOrphanChart()
		{
			// The second chart shares Cid, so its Dan hangs under Cid at row 5; the third chart,
			// with Eve, shares no one and is left out and logged.
			DataTable table = Import("View", "ORG, MRG, LONE", "Extended Object ID", "1, 1, 1");
			Assert.Equal(6, table.Rows.Count);
			DataRow dan = table.Rows[5];
			Assert.Equal("Dan", dan["Person_Name"]);
			Assert.Equal("Cid", table.Rows[4]["Person_Name"]);
			Assert.Equal(5, ReportTo(dan));
			Assert.Empty(table.Select("Person_Name = 'Eve'"));
			Assert.Contains("Chart 3 shares no person", Helpers.ReadTextLog());

			// Cid, whom the second chart shares, lies below a two-level cutoff: nothing hangs there.
			m_adapter = new LevelLimitedAdapter(2);
			table = Import("View", "ORG, MRG", "Extended Object ID", "1, 1");
			// Two levels keep Ann and the three rows below her: Ann, Secretary and Works.
			Assert.Equal(3, table.Rows.Count);
			Assert.Empty(table.Select("Person_Name = 'Dan'"));
		}

		[Fact]
		public void RelationshipSubstitution_MakesASubstituteActAsB012()
		{
			// With these two pairs, each starting with B012, the SUBST answer gives Ann at the top
			// and Bob reporting to her row 1.
			DataTable table = Import("View", "SUBST", "Extended Object ID", "1", "Relationship Substitution", "(B012,A$$$)(B012,b012)");
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("Ann", table.Rows[0]["Person_Name"]);
			Assert.Equal(0, ReportTo(table.Rows[0]));
			Assert.Equal("Bob", table.Rows[1]["Person_Name"]);
			Assert.Equal(1, ReportTo(table.Rows[1]));
		}

		[Fact]
		public void UndefinedRelationships_AddColumnsOrFailOnAnUnknownPrefix()
		{
			// Each listed name adds a column; the part before the underscore must be a known
			// prefix such as Person or Job.
			DataTable table = Import("View", "ORG", "Extended Object ID", "1", "Undefined Relationships", "Person_X, Job_Y");
			Assert.True(table.Columns.Contains("Person_X"));
			Assert.True(table.Columns.Contains("Job_Y"));

			// An unknown prefix makes ImportData return null; the log is shared with the import
			// above, and Error is now its worst entry.
			Assert.Null(Import("View", "ORG", "Extended Object ID", "1", "Undefined Relationships", "Person_X, Bad"));
			Assert.Equal(ELogMessage.Error, m_log.GetLogResult());
		}

		[Fact]
		public void DottedReport_PointsEveryRowOfAPersonAtItsFirstRow()
		{
			// A person in two positions gets a row for each; _Sap_DotRep holds that person's first
			// row, 1, on both, and stays null elsewhere.
			DataTable table = Import("View", "DOT", "Extended Object ID", "1");
			Assert.Equal(3, table.Rows.Count);
			Assert.Equal("Ann", table.Rows[1]["Person_Name"]);
			Assert.Equal("Acting clerk", table.Rows[1]["Position_Name"]);
			Assert.Equal(1, table.Rows[0]["_Sap_DotRep"]);
			Assert.Equal(1, table.Rows[1]["_Sap_DotRep"]);
			Assert.True(table.Rows[2].IsNull("_Sap_DotRep"));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void NotDeleteTempXmlFiles_KeepsTheDownloadedFiles(bool bKeep)
		{
			// A fresh adapter, so the flag set here touches only this import.
			SapAdapter adapter = new SapAdapter();
			adapter.NotDeleteTempXmlFiles = bKeep;
			Assert.NotNull(adapter.ImportData(Helpers.Settings("View", "ORG, MRG", "Extended Object ID", "1, 1"), m_log));
			// Each file's path is read back from the text log, one line per view.
			MatchCollection written = Regex.Matches(Helpers.ReadTextLog(), @"Writing the org structure to (.+?)\r?$", RegexOptions.Multiline);
			Assert.Equal(2, written.Count);
			Assert.Equal(Helpers.XmlFileName, written[0].Groups[1].Value);
			// The first pair's file, at XmlFileName, stays whatever the flag; only the second
			// depends on NotDeleteTempXmlFiles.
			Assert.True(File.Exists(Helpers.XmlFileName));
			Assert.Equal(bKeep, File.Exists(written[1].Groups[1].Value));
			// Cleans up when the file was kept.
			File.Delete(written[1].Groups[1].Value);
		}

		[Fact]
		public void ViewWithoutObjectId_Imports()
		{
			// The connector answers a call with no object id from <view>.xml, here PLAIN.xml.
			DataTable table = Import("View", "PLAIN");
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal("Ann", table.Rows[0]["Person_Name"]);
		}
	}
}
