/*
 * Parses delimited chart strings, where control-B separates records and control-A separates fields
 * within a record. GetDataSets splits each record into field strings, parses each one with
 * GCFieldData.FromString, and packs the results into fixed-width rows. GetDisplayHints turns each
 * record into a DisplayHint. Both parsers use the delimiter arrays built in the constructor.
 */
using System;

namespace Charts
{
	public class CreateChartsClass
	{
		private string delimStr = "\u0001";
		private char[] delimiter; //control-a
		private string recordDelimStr = "\u0002";
		private char[] recordDelim;//control-b
		
		public CreateChartsClass()
		{
			delimiter = delimStr.ToCharArray();
			recordDelim = recordDelimStr.ToCharArray();
		}
		/// <summary>
		/// Converts the 1970 base to local time, adds time64t seconds (for example, 3600 adds one
		/// hour), then adds that year's daylight delta if the result falls in daylight saving time.
		/// </summary>
		public DateTime DateTimeFromtimet64(long time64t)
		{
			System.TimeZone myTimeZone = System.TimeZone.CurrentTimeZone;
			TimeSpan myTimeDelta;
			DateTime argTime;
			DateTime tempTime;
			DateTime unixBase = new DateTime(1970, 1, 1, 0, 0, 0);

			tempTime = myTimeZone.ToLocalTime(unixBase);
			TimeSpan dif = new TimeSpan(time64t*TimeSpan.TicksPerSecond);
			argTime = tempTime + dif;

			if ( myTimeZone.IsDaylightSavingTime(argTime) ) 
			{
				myTimeDelta = myTimeZone.GetDaylightChanges(argTime.Year).Delta;
				argTime = argTime + myTimeDelta;
			}
			return argTime;
		}
		/// <summary>
		/// Each string must parse as an Int32, and the output keeps the input's order and length.
		/// </summary>
		public int[] GetIntList(string[] input)
		{
			int[] retInts = new int[input.Length];
			for(int x = 0;x < input.Length;x++)
			{
				retInts[x] = Convert.ToInt32(input[x]);
			}//for
			return retInts;
		}//GetIntList() 

		public DisplayHint[] GetDisplayHints(string columnInfo)
		{
			DisplayHint[] displayHints;
			string[] displayHintsStr = columnInfo.Split(recordDelim);
			displayHints = new DisplayHint[displayHintsStr.Length];
			for(int x = 0;x < displayHintsStr.Length;x++)
			{
				// Each record needs at least two fields: a flag, where 0 hides and any other value
				// shows, and the hint number.
				string[] info = displayHintsStr[x].Split(delimiter);
				displayHints[x] = new DisplayHint();
				if(Convert.ToInt32(info[0]) == 0)
				{ 
					displayHints[x].m_bDisplay = false;
				}else{
					displayHints[x].m_bDisplay = true;
				}
				displayHints[x].m_displayHint = Convert.ToInt32(info[1]);
			}//for
			return displayHints;
		}//GetDisplayHints() 

		public SimpleRowList[] GetDataSets(string dataSetsString,int fieldsPerRow,
			string[] dataSetTitles,string[] dataSetInstanceIDs)
		{
			SimpleRowList[] datasets;
			string[] dataSetsStrings = dataSetsString.Split(recordDelim);
			datasets = new SimpleRowList[dataSetsStrings.Length];
			for(int j=0;j < dataSetsStrings.Length;j++)
			{
				datasets[j] = new SimpleRowList();
				// Titles and instance IDs are matched to records by position, so each array needs
				// at least as many entries as there are control-B records.
				datasets[j].m_dataSetTitle = dataSetTitles[j];
				datasets[j].m_instanceID = dataSetInstanceIDs[j];
				
				int x,y,dataArrayIndex,nrecords;

				// Empty fields are dropped, so doubled or trailing control-A characters add no
				// fields.
				string[] dataArray = dataSetsStrings[j].Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
				dataArrayIndex = 0;
				nrecords = dataArray.Length;
				// Rounded up: 7 fields with fieldsPerRow 3 gives 3 rows, the last one short. An
				// empty data set gives no rows.
				int nRows = (nrecords + fieldsPerRow - 1)/fieldsPerRow;
				datasets[j].m_rows = new SimpleRow[nRows];
				y = 0;
				while(dataArrayIndex < nrecords)
				{
					SimpleRow currRow;
					currRow = new SimpleRow();
					currRow.m_fields = new GCFieldData[fieldsPerRow];
					for(x=0;x< fieldsPerRow;++x)
					{
						// When the fields run out, the remaining slots of the last row stay null.
						if(dataArrayIndex >= nrecords)
						{
							break;
						}
						GCFieldData temp = new GCFieldData();
						temp.FromString(dataArray[dataArrayIndex]);
						currRow.m_fields[x] = temp;
						dataArrayIndex++;
					}//for
					datasets[j].m_rows[y] = currRow;
					y++;
				}
			}//for
			return datasets;
		}//GetDataSets()
	}//class
} // namespace
