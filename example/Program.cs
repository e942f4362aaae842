// Example host: does the part of the charting program that loads SapSupport, and no more.
// Usage: SapExample <settings file> <log file>
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using SapSupport;

namespace SapExample
{
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SapExample <settings file> <log file>");
				return 2;
			}

			// One Name=Value a line.
			Hashtable settings = new Hashtable();
			foreach (string line in File.ReadAllLines(args[0]))
			{
				int nSep = line.IndexOf('=');
				if (nSep > 0)
					settings[line.Substring(0, nSep).Trim()] = line.Substring(nSep + 1).Trim();
			}

			// The host's wait window: the adapter shows its progress in the first Label.
			Form form = new Form();
			form.Text = "SAP import";
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			form.Controls.Add(label);
			form.Show();

			SapAdapter adapter = new SapAdapter();
			adapter.parentForm = form;
			CImportLog log = new CImportLog();
			if (adapter.TestConnection(settings, log))
			{
				DataTable table = adapter.ImportData(settings, log);
				if (table != null)
				{
					string[] names = new string[table.Columns.Count];
					for (int i = 0; i < names.Length; i++)
						names[i] = table.Columns[i].ColumnName;
					Console.WriteLine(string.Join("\t", names));
					foreach (DataRow row in table.Rows)
					{
						string[] values = new string[names.Length];
						for (int i = 0; i < values.Length; i++)
							values[i] = row[i].ToString();
						Console.WriteLine(string.Join("\t", values));
					}
				}
			}
			form.Close();

			log.Save(args[1]);
			Console.WriteLine(log.GetLogResult());
			return 0;
		}
	}
}
