// Stand-in for System.Management, the client of the WMI service, which is Windows only. It serves
// a repository of text files instead: the folder named by WMI_REPOSITORY holds one file a computer,
// <computer>.txt, where a line [ClassName] begins an instance of that class and Name=Value lines are
// its properties. Only what GetWMI calls is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementPath
	{
		internal string m_path;

		public ManagementPath(string path)
		{
			m_path = path;
		}
	}

	public class ConnectionOptions
	{
		public string Username;
		public string Password;
	}

	public class ManagementScope
	{
		private ManagementPath m_path;
		private List<ManagementObject> m_instances = new List<ManagementObject>();

		/// <summary>
		/// The options are ignored here, so no user name or password is used, unlike
		/// System.Management, which passes them to the remote WMI service.
		/// </summary>
		public ManagementScope(ManagementPath path, ConnectionOptions options)
		{
			m_path = path;
		}

		// The path is \\computer\root\cimv2.
		public void Connect()
		{
			string file = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY"), m_path.m_path.Split('\\')[2] + ".txt");
			if (!File.Exists(file))
				throw new Exception("The RPC server is unavailable.");

			ManagementObject current = null;
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim().Length == 0)
					continue;
				if (line.StartsWith("["))
				{
					current = new ManagementObject(line.Trim().Trim('[', ']'));
					m_instances.Add(current);
				}
				else
				{
					int eq = line.IndexOf('=');
					current.m_properties[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
				}
			}
		}

		internal ManagementObjectCollection GetInstances(string className)
		{
			ManagementObjectCollection collection = new ManagementObjectCollection();
			foreach (ManagementObject o in m_instances)
			{
				if (String.Equals(o.m_className, className, StringComparison.OrdinalIgnoreCase))
					collection.m_objects.Add(o);
			}
			return collection;
		}
	}

	public class ManagementClass : Component
	{
		private ManagementScope m_scope;
		private string m_className;

		public ManagementClass(ManagementScope scope, ManagementPath path, object options)
		{
			m_scope = scope;
			m_className = path.m_path;
		}

		public void Get()
		{
			if (GetInstances().m_objects.Count == 0)
				throw new Exception("Not found");
		}

		public ManagementObjectCollection GetInstances()
		{
			return m_scope.GetInstances(m_className);
		}
	}

	public class SelectQuery
	{
		internal string m_query;

		public SelectQuery(string query)
		{
			m_query = query;
		}
	}

	public class ManagementObjectSearcher : Component
	{
		/// <summary>
		/// Only a single WHERE property = value test is understood, unlike WQL in
		/// System.Management, which also allows AND, OR, LIKE and other operators.
		/// </summary>
		private static Regex m_select = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(\s+WHERE\s+(\w+)\s*=\s*(['""]?)(.*?)\4)?\s*$", RegexOptions.IgnoreCase);
		private ManagementScope m_scope;
		private SelectQuery m_query;

		public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
		{
			m_scope = scope;
			m_query = query;
		}

		public ManagementObjectCollection Get()
		{
			Match m = m_select.Match(m_query.m_query);
			if (!m.Success)
				throw new Exception("Invalid query");
			ManagementObjectCollection collection = m_scope.GetInstances(m.Groups[1].Value);
			if (collection.m_objects.Count == 0)
				throw new Exception("Invalid class");
			if (m.Groups[2].Success)
			{
				collection.m_objects.RemoveAll(delegate(ManagementObject o)
				{
					string value;
					return !o.m_properties.TryGetValue(m.Groups[3].Value, out value) || !String.Equals(value, m.Groups[5].Value, StringComparison.OrdinalIgnoreCase);
				});
			}
			return collection;
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		internal List<ManagementObject> m_objects = new List<ManagementObject>();

		// The text repository holds no handles, so there is nothing to release.
		public void Dispose()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return m_objects.GetEnumerator();
		}
	}

	public class ManagementObject : Component
	{
		internal string m_className;
		internal Dictionary<string, string> m_properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal ManagementObject(string className)
		{
			m_className = className;
		}

		public object GetPropertyValue(string propertyName)
		{
			string value;
			if (!m_properties.TryGetValue(propertyName, out value))
				throw new Exception("Not found");
			// Every value is returned as a string, unlike System.Management, which returns the
			// property's own CIM type, such as uint64.
			return value;
		}
	}
}
