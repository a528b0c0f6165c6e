// Stand-in for the request server's client, ReqRespDNClient, which is not part of this project.
// It replaces the server with its data-exchange (DEX) store, held in memory for the process:
// code 34 stores a DEX, code 35 fetches one. Only what GetWMI calls is here.
using System;
using System.Collections.Generic;

namespace ReqRespDNClient
{
	public class Request
	{
		public enum rrCode
		{
			rcOK,
			rcFailed
		}

		private static Dictionary<string, string> m_store = new Dictionary<string, string>();

		public Request()
		{}

		public bool SendRequest(int requestCode, string request, ref string response, ref rrCode rc, bool wait, string caller)
		{
			string id = GetTagText(request, "DEXID");
			string data;
			rc = rrCode.rcOK;
			lock (m_store)
			{
				if (requestCode == 34)
				{
					m_store[id] = GetTagText(request, "DATA");
					return true;
				}
				if (requestCode == 35 && m_store.TryGetValue(id, out data))
				{
					response = data;
					return true;
				}
			}
			rc = rrCode.rcFailed;
			return false;
		}

		public static void RecordErrMsg(string source, string message)
		{
			Console.Error.WriteLine("{0}: {1}", source, message);
		}

		private static string GetTagText(string request, string tag)
		{
			int start = request.IndexOf("<" + tag + ">") + tag.Length + 2;
			return request.Substring(start, request.IndexOf("</" + tag + ">", start) - start);
		}
	}
}
