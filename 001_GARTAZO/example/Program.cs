using System;
using ReqRespDNClient;

namespace GARTAZO.Example
{
	/// <summary>
	/// Does the host's part: stores the DEX text from standard input under the id given as the one
	/// argument, lets GetWMI handle it and writes what it posted under "<id>-RET".
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			Request dc = new Request();
			string response = "";
			Request.rrCode rc = Request.rrCode.rcOK;

			dc.SendRequest(34, String.Format("<DEXID>{0}</DEXID><DATA>{1}</DATA>", args[0], Console.In.ReadToEnd()), ref response, ref rc, true, "Example");
			new GetWMI().HandleWMIRequest(args[0]);
			dc.SendRequest(35, String.Format("<DEXID>{0}-RET</DEXID>", args[0]), ref response, ref rc, true, "Example");
			Console.Write(response);
		}
	}
}
