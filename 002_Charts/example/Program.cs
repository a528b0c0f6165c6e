using System;

namespace Charts.Example
{
	/// <summary>
	/// Builds one chart input in the wire format that CreateChartsClass reads, parses it and prints it.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			CreateChartsClass charts = new CreateChartsClass();

			// Hint records "display\x01hint", split by \x02.
			foreach (DisplayHint hint in charts.GetDisplayHints("1\u00015\u00020\u00017"))
				Console.WriteLine("hint {0}: displayed {1}", hint.m_displayHint, hint.m_bDisplay);

			// Data sets split by \x02, their fields by \x01, each field "type\x03value": 1 text,
			// 2 double, 3 long; three fields a row.
			string dataSets = "1\u0003Mon\u00012\u00032.5\u00013\u000342\u00011\u0003Tue\u00012\u00033.5\u00013\u000343"
				+ "\u0002" + "1\u0003Mon\u00012\u00030.75\u00013\u00037";
			foreach (SimpleRowList set in charts.GetDataSets(dataSets, 3, new string[] { "Disk use", "Memory use" }, new string[] { "C:", "RAM" }))
			{
				Console.WriteLine("{0} ({1})", set.m_dataSetTitle, set.m_instanceID);
				foreach (SimpleRow row in set.m_rows)
					Console.WriteLine("  {0}  {1}  {2}", row.m_fields[0].text, row.m_fields[1].dbl, row.m_fields[2].i64);
			}
		}
	}
}
