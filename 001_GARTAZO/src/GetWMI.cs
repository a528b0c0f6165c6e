/*
 * Fetches a comma-separated job by data-exchange ID, runs WMI class enumerations or WQL queries
 * against a machine's root\cimv2 namespace, and sends the results back under the same ID with
 * "-RET" appended. HandleWMIRequest fetches, splits and sends; GetInfoViaWMI connects and builds
 * the reply text; the helpers turn property values into strings and add error records. Failures
 * are written into the reply as ERR records and also logged, so a reply is still sent after
 * per-item errors.
 */
using System;
using System.Management;
using System.Text;
using ReqRespDNClient;


namespace GARTAZO
{
	public class GetWMI
	{
       
    
        /// <summary>
        /// Runs fetch, parse, query and send-back in that order; any exception ends the run, is
        /// logged, and no reply is sent.
        /// </summary>
        public void HandleWMIRequest(string dataExchangeID)
        {

            try
            {
            
                Request dc = new Request();
                
                string response = "";
                Request.rrCode rc = Request.rrCode.rcOK;
                
                // If the fetch fails, only a log entry is written and no reply is sent back.
                if (!dc.SendRequest(35, String.Format("<DEXID>{0}</DEXID>", dataExchangeID), ref response, ref rc, true, "GARTAZO-GetData"))
                {
                    Request.RecordErrMsg("GARTAZO", "Failed to retrieve original DEX");
                    return;
                }


                char[] delimiterChars = {','};

                // The fields are split on the first three commas, so the request keeps its own
                // commas, but a password containing a comma shifts its tail into the request field.
                string[] responseComponents = response.Split(delimiterChars, 4);

                string computer = null;
                string username = null; 
                string password = null;
                string request = null;

                // Missing trailing fields stay null; for example "host,user" leaves password and
                // request null.
                if (responseComponents.Length >= 1)
                    computer = responseComponents[0];

                if (responseComponents.Length >= 2)
                    username = responseComponents[1];

                if (responseComponents.Length >= 3)
                    password = responseComponents[2];

                if (responseComponents.Length >= 4)
                    request = responseComponents[3];

                string retData = "";

                GetInfoViaWMI(computer, username, password, request, ref retData);

                // The result of this send is not checked, and response and rc are simply reused.
                dc.SendRequest(34, String.Format("<DEXID>{0}-RET</DEXID><DATA>{1}</DATA>", dataExchangeID, retData), ref response, ref rc, true, "GARTAZO-PutData");
                

            }
            catch (Exception ex)
            {
                // This inner try keeps a failure in error logging from leaving the method.
                try
                {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Exception: Msg={0}, Source={1}, Stack={2}", ex.Message, ex.Source, ex.StackTrace);
                Request.RecordErrMsg("GARTAZO", sb.ToString());
                }
                catch (Exception)
                {}
            }
        }

		public GetWMI()
		{}


        /// <summary>
        /// Forces a full collection of all generations.
        /// </summary>
        public void GarbageCollect()
        {
            System.GC.Collect();
        }

        /// <summary>
        /// Gives "" for null or when ToString throws, so property output never contains "null".
        /// </summary>
        private string GetStringFromObj(object obj)
        {
            string s = "";

            try
            {
            if (obj != null)
                s = obj.ToString();
            }
            catch (Exception)
            {}

            return s;
        }

      


        /// <summary>
        /// Gives 0 for null, for values Convert cannot turn into a number, and for values out of
        /// range such as negatives, so 0 cannot be told apart from a real zero.
        /// </summary>
        private UInt64 GetI64FromObj(object pObj)
        {
            UInt64 n = 0;

            try
            {
                if (pObj != null)
                    n = Convert.ToUInt64(pObj);
            }
            catch (Exception)
            {}

            return n;
        }

        /// <summary>
        /// Writes an error with the same framing as an object record:
        /// ERR&lt;n&gt;\x01MSG\x02text\x03\x04. The counter is read before it is incremented, so
        /// the first error is ERR0.
        /// </summary>
        private void AppendException(Exception ex, string location, ref int errNum, ref StringBuilder result)
        {
            string exceptionString = "ERR{0}\x01MSG\u0002Exception at {1}.  Msg={2}, Source={3}, Stack={4}\x03\x04";
    
            string resultStr = String.Format(exceptionString, errNum++, location, ex.Message, ex.Source, ex.StackTrace);
            
            result.Append(resultStr);
            Request.RecordErrMsg("GARTAZO", resultStr);


        }

        /// <summary>
        /// Always returns true; the outcome is only visible in retVal, which holds object records
        /// and ERR records.
        /// </summary>
        public bool GetInfoViaWMI(string computer, string username, string password, string request, ref string retVal)
        {
            StringBuilder sb = new StringBuilder();

            int errNum = 0;
            string currentStatement = "";


            try
            {
                ManagementPath mngPath = new ManagementPath(
                    string.Format(@"\\{0}\root\cimv2",computer));



                bool useUsername = false;
                ConnectionOptions mngOptions = new ConnectionOptions();
                // With an empty or null username the connection uses the process's own
                // credentials, and the password is ignored.
                if (username != null && username.Length != 0)
                {
                    useUsername = true;
                    mngOptions.Username = username;
                    mngOptions.Password = password;
                }



                ManagementScope mngScope = new ManagementScope(mngPath, mngOptions);

               
                
                try
                {
                    // A failed connect returns at once with a single ERR record, and no statements
                    // run.
                    mngScope.Connect();
                }
                catch (Exception ex)
                {
                    string msg = String.Format("Failed to connect to {0} via WMI.  Reason: {1}.  Process User: {2}   Specified User: {3}", computer, ex.Message, Environment.UserName, (!useUsername) ? "{no username/password used}" : username);
                    AppendException(ex, msg, ref errNum, ref sb);
                    retVal = sb.ToString();
                    return true;

                }

                string succCon = string.Format("Connected to {0} via WMI.  Process User: {1}  Specified User: {2}", computer, Environment.UserName, (!useUsername) ? "{no username/password used}" : username);
                Request.RecordErrMsg("GARTAZO", succCon);




                
                char[] delimiterChars = {'\x01'};

                // Statements are separated by \x01, and each statement's fields by \x02: a type (P
                // for class, S for query), a class name or query text, then property names. For
                // example "S\x02SELECT * FROM Win32_OperatingSystem\x02Caption\x02Version" gives
                // one record per result with Caption and Version.
                string[] requestComponents = request.Split(delimiterChars);
                foreach (string criteria in requestComponents)
                {

                    char[] delimiterChars2 = {'\x02'};
                    string[] objComponents = criteria.Split(delimiterChars2);
                    
                    // A statement with fewer than three fields is skipped without output, and an
                    // unknown type leaves collection null, so it also adds nothing.
                    if (objComponents.Length >= 3)
                    {

                        string id = objComponents[1];
                        // Kept so the outer catch can report which statement was running.
                        currentStatement = id;

                        ManagementObjectCollection collection = null;
                        if (objComponents[0] == "P")
                        {
                            try
                            {
                                ManagementClass c = new ManagementClass(mngScope, new ManagementPath(id), null);
                                c.Get();
                                collection = c.GetInstances();
                                c.Dispose();
                            }
                            catch (Exception ex)
                            {
                                AppendException(ex, string.Format("Getting class {0}", id), ref errNum, ref sb);
                            }
                            
                            
                        }
                        else if (objComponents[0] == "S")
                        {
                            try
                            {
                                SelectQuery sq = new SelectQuery( id );
                                ManagementObjectSearcher mos = new ManagementObjectSearcher(mngScope, sq);
                            
                                collection = mos.Get();
                                mos.Dispose();
                            }
                            catch (Exception ex)
                            {
                                AppendException(ex, string.Format("Doing search [{0}]", id), ref errNum, ref sb);
                            }
                        }


                        if (collection != null)
                        {
                            int i=0;
                            foreach (ManagementObject o in collection)
                            {
                                // The record header is the id plus a running index, such as
                                // Win32_Process0, Win32_Process1. For S statements the id is the
                                // whole query text.
                                sb.Append(string.Format("{0}{1}\x01", id, i++) );

                                for (int j=2; j<objComponents.Length; j++)
                                {
                                    try
                                    {
                                        // Empty names, such as one from a trailing \x02, are
                                        // skipped.
                                        if (objComponents[j].Length == 0)
                                            continue;
                                        // Each property is written as name\x02value\x03. A failing
                                        // property adds an ERR record inside the current object's
                                        // record, before its \x04 terminator.
                                        sb.Append(string.Format("{0}\x02{1}\x03", objComponents[j], GetStringFromObj(o.GetPropertyValue(objComponents[j]))));
                                    }
                                    catch (Exception ex)
                                    {
                                        AppendException(ex, string.Format("Getting property value {0}:{1}", id, objComponents[j]), ref errNum, ref sb);
                                    }
                                }

                                sb.Append("\x04");
                                o.Dispose();
                            }
                            collection.Dispose();
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                    // An exception here stops any remaining statements, but the records built so
                    // far are kept in the reply.
                    AppendException(ex, string.Format("Outer catch, Computer={0}, User={1}, CurrentStatement=[{2}]", computer, username, currentStatement), ref errNum, ref sb);
            }

            retVal = sb.ToString();
            return true;

        }
	}
}
