/*
 * Holds one typed chart value parsed from a control-C separated pair of a type code and a value.
 * SimpleRow groups these values into a row, and SimpleRowList holds a data set's rows along with
 * its title and instance ID.
 */
using System;

namespace Charts
{
	enum FieldType
	{
		FieldTypeInvalid = 0,
		FIELDTYPE_STRING = 1,
		FIELDTYPE_DOUBLE = 2,
		FIELDTYPE_LONG = 3
	}

	public class GCFieldData
	{
		public string text;
		public double dbl;
		public long i64;
		public int m_dataType;
		private static string fieldDelimStr = 		"\u0003";
		private static char[] fieldDelimiter = fieldDelimStr.ToCharArray();

		
		public GCFieldData()
		{
			text = null;
			m_dataType = (int)FieldType.FieldTypeInvalid;
		}

		/// <summary>
		/// The code in the first part picks which member gets the second part. An unrecognised code
		/// is still stored but sets no value.
		/// </summary>
		public void FromString(string input)
		{
			string[] fieldVals = input.Split(fieldDelimiter);
			
			m_dataType = Convert.ToInt32(fieldVals[0]);
			switch(m_dataType)
			{
				case (int)FieldType.FIELDTYPE_STRING:
					text = fieldVals[1];
					break;
				case (int)FieldType.FIELDTYPE_DOUBLE:
					dbl = Convert.ToDouble(fieldVals[1]);
					break;
				case (int)FieldType.FIELDTYPE_LONG:
					i64 = Convert.ToInt64(fieldVals[1]);
					break;
			}//switch
		}//FromString()

	}//class

	/* Encapsulates a single ROW of GCFieldData */
	public class SimpleRow
	{
		public GCFieldData[] m_fields = null;

		public SimpleRow()
		{
		}
		~SimpleRow()
		{
		}
	}//class
	
	/* Encapsulates a LIST of SimpleRows */
	public class SimpleRowList
	{
		public SimpleRow[] m_rows;
		
		public string m_instanceID;
		public string m_dataSetTitle;
			
		public SimpleRowList()
		{
		}
		~SimpleRowList()
		{
		}
	}//class
} // namespace
