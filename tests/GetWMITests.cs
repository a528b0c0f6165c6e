/*
 * Runs GetWMI against a text WMI repository and checks its result strings: each instance is its
 * class or query text plus an index and \x01, then Name\x02value closed by \x03\x04, and failures
 * come back as ERR records. The last fact reads its request from the DEX store and expects the
 * result under the id plus -RET.
 */
using System;
using System.IO;
using GARTAZO;
using Xunit;

namespace Tests
{
	// Every test that sets WMI_REPOSITORY stays in this class, so that none runs beside another.
	public class GetWMITests
	{
		/// <summary>
		/// xUnit builds a new instance for each fact, so each fact gets its own folder.
		/// </summary>
		public GetWMITests()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "localhost.txt"), "[Disk]\nName=C:\n\n[Disk]\nName=D:\n[OS]\nName=Win\n");
			Environment.SetEnvironmentVariable("WMI_REPOSITORY", folder);
		}

		private string GetInfo(string computer, string request)
		{
			string ret = "";
			// Errors come back as records inside ret, so even the failing cases expect true.
			Assert.True(new GetWMI().GetInfoViaWMI(computer, "", "", request, ref ret));
			return ret;
		}

		[Fact]
		public void PropertyAndSelectLookups()
		{
			// The S query keeps only D:, and its instances are numbered from 0 under the query
			// text.
			Assert.Equal("Disk0\x01Name\x02" + "C:\x03\x04" + "Disk1\x01Name\x02" + "D:\x03\x04"
				+ "SELECT * FROM disk WHERE Name = 'D:'0\x01Name\x02" + "D:\x03\x04",
				GetInfo("localhost", "P\x02" + "Disk\x02Name\x01S\x02SELECT * FROM disk WHERE Name = 'D:'\x02Name"));
		}

		[Fact]
		public void ErrorRecords()
		{
			Assert.StartsWith("ERR0\x01MSG\x02" + "Exception at Failed to connect to nowhere via WMI.", GetInfo("nowhere", "P\x02" + "Disk\x02Name"));
			Assert.StartsWith("ERR0\x01MSG\x02" + "Exception at Getting class Printer.", GetInfo("localhost", "P\x02Printer\x02Name"));

			// A missing property becomes an ERR record inside the OS0 record, and the Name after
			// it is still read.
			string missing = GetInfo("localhost", "P\x02OS\x02Size\x02Name");
			Assert.StartsWith("OS0\x01" + "ERR0\x01MSG\x02" + "Exception at Getting property value OS:Size.", missing);
			Assert.EndsWith("\x03\x04Name\x02Win\x03\x04", missing);

			string two = GetInfo("localhost", "P\x02Printer\x02Name\x01S\x02SELECT Name\x02Name");
			Assert.Contains("ERR1\x01MSG\x02" + "Exception at Doing search [SELECT Name]", two);
			Assert.StartsWith("ERR0", two);

			// P\x02Disk names no property and adds nothing, and the empty name between two
			// separators is skipped.
			Assert.Equal("OS0\x01Name\x02Win\x03\x04", GetInfo("localhost", "P\x02" + "Disk\x01P\x02OS\x02\x02Name"));
			Assert.StartsWith("ERR0\x01MSG\x02" + "Exception at Outer catch, Computer=localhost", GetInfo("localhost", null));
		}

		[Fact]
		public void HandleWMIRequestPostsRecords()
		{
			ReqRespDNClient.Request dc = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode rc = ReqRespDNClient.Request.rrCode.rcOK;
			string response = "";
			dc.SendRequest(34, "<DEXID>5</DEXID><DATA>localhost,,,P\x02OS\x02Name\x01S\x02SELECT Name, Size FROM OS\x02Name</DATA>", ref response, ref rc, true, "test");

			new GetWMI().HandleWMIRequest("5");
			// No DEX 6 was stored, so nothing is posted under 6-RET.
			new GetWMI().HandleWMIRequest("6");

			Assert.True(dc.SendRequest(35, "<DEXID>5-RET</DEXID>", ref response, ref rc, true, "test"));
			Assert.Equal("OS0\x01Name\x02Win\x03\x04SELECT Name, Size FROM OS0\x01Name\x02Win\x03\x04", response);
			Assert.False(dc.SendRequest(35, "<DEXID>6-RET</DEXID>", ref response, ref rc, true, "test"));
		}
	}
}
