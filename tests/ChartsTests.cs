/*
 * Checks the parsers of CreateChartsClass against hand-built strings in its wire format, where
 * \x02 separates data sets or hint records, \x01 separates fields, and \x03 separates a field's
 * type code from its value. Each fact uses one shared instance and checks the parsed objects field
 * by field.
 */
using System;
using Charts;
using Xunit;

namespace Tests
{
	public class ChartsTests
	{
		private CreateChartsClass m_charts = new CreateChartsClass();

		[Fact]
		public void GetDataSetsBuildsRowsOfEachSet()
		{
			// The first set has six fields, so at three a row it gives the rows a, 1.5, 7 and x,
			// b, 8. 1.5.ToString() writes the number in the current culture, so the input matches
			// the culture the test runs under.
			string first = "1\u0003a\u00012\u0003" + 1.5.ToString() + "\u00013\u00037\u00019\u0003x\u00011\u0003b\u00013\u00038";
			SimpleRowList[] sets = m_charts.GetDataSets(first + "\u0002" + "3\u00039\u00011\u0003c\u00012\u00034", 3,
				new string[] { "T0", "T1" }, new string[] { "I0", "I1" });

			Assert.Equal(2, sets.Length);
			Assert.Equal("T1", sets[1].m_dataSetTitle);
			Assert.Equal("I1", sets[1].m_instanceID);
			Assert.Equal(2, sets[0].m_rows.Length);
			GCFieldData[] fields = sets[0].m_rows[0].m_fields;
			Assert.Equal("a", fields[0].text);
			Assert.Equal(0, fields[0].i64);
			Assert.Equal(1.5, fields[1].dbl);
			Assert.Null(fields[1].text);
			Assert.Equal(7, fields[2].i64);
			Assert.Equal(0, fields[2].dbl);

			// Type 9 is none of 1, 2 or 3, so the field keeps its type code but gets no text,
			// double or long value.
			GCFieldData unknown = sets[0].m_rows[1].m_fields[0];
			Assert.Equal(9, unknown.m_dataType);
			Assert.Null(unknown.text);
			Assert.Equal(0, unknown.dbl);
			Assert.Equal(0, unknown.i64);
			Assert.Equal(8, sets[0].m_rows[1].m_fields[2].i64);
			Assert.Equal("c", sets[1].m_rows[0].m_fields[1].text);

			// A short last row keeps its fields and leaves the rest null; an empty set has no rows.
			sets = m_charts.GetDataSets("1\u0003a\u00011\u0003b\u00011\u0003c\u0002", 2,
				new string[] { "T0", "T1" }, new string[] { "I0", "I1" });
			// Three fields at two a row give the rows a, b and c, null; the text after the last
			// \x02 is empty and gives the second set no rows.
			Assert.Equal(2, sets[0].m_rows.Length);
			Assert.Equal("c", sets[0].m_rows[1].m_fields[0].text);
			Assert.Null(sets[0].m_rows[1].m_fields[1]);
			Assert.Empty(sets[1].m_rows);
		}

		[Fact]
		public void GetDisplayHintsDisplaysAllButZero()
		{
			// The display value comes before the hint, so display 0 with hint 4 is hidden and
			// display 2 with hint 6 is shown.
			DisplayHint[] hints = m_charts.GetDisplayHints("0\u00014\u00022\u00016");

			Assert.False(hints[0].m_bDisplay);
			Assert.Equal(4, hints[0].m_displayHint);
			Assert.True(hints[1].m_bDisplay);
			Assert.Equal(6, hints[1].m_displayHint);
		}

		[Fact]
		public void GetIntListAndDateTimeFromtimet64()
		{
			Assert.Equal(new int[] { 3, -1 }, m_charts.GetIntList(new string[] { "3", "-1" }));

			// The local epoch is taken in the same time zone model as the method's own.
			DateTime epoch = m_charts.DateTimeFromtimet64(0);
			Assert.Equal(new DateTime(1970, 1, 1), epoch - TimeZone.CurrentTimeZone.GetUtcOffset(epoch));
			// The value counts seconds, so 60 lands one minute after the epoch.
			Assert.Equal(epoch.AddMinutes(1), m_charts.DateTimeFromtimet64(60));
		}
	}
}
