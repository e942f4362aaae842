// STAND-IN: this file replaces the SAP .NET Connector 2.0 and the SAP system behind it, which
// cannot be had here. It holds only the members that SapSupport calls, written from those calls.
// The SAP system is a folder on this machine, named by the application server setting:
//   <system folder>/<ABAP function name>/<view>_<object id>.xml  (or <view>.xml with no object id)
// A sub-folder named after a function means that the system has that function.
using System;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace SAP.Connector
{
	public enum RFCTYPE
	{
		RFCTYPE_CHAR,
		RFCTYPE_DATE,
		RFCTYPE_STRUCTURE,
		RFCTYPE_XSTRING
	}

	public enum RFCINOUT
	{
		IN,
		OUT
	}

	/// <summary>
	/// Names the ABAP function that a proxy method calls.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RfcMethodAttribute : Attribute
	{
		public string AbapName;
	}

	/// <summary>
	/// Names the ABAP parameter that a proxy method's parameter stands for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class RfcParameterAttribute : Attribute
	{
		public string AbapName;
		public RFCTYPE RfcType;
		public bool Optional;
		public RFCINOUT Direction;
		public int Length;
		public int Length2;
	}

	public class RfcException : Exception
	{
		private string m_errorCode;

		public RfcException(string errorCode, string message) : base(message)
		{
			m_errorCode = errorCode;
		}

		public string ErrorCode
		{
			get{return m_errorCode;}
		}
	}

	public class RfcConvert
	{
		/// <summary>
		/// The RFC date form: yyyyMMdd.
		/// </summary>
		public static string DateTimeToRfcDate(DateTime dt)
		{
			return dt.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The logon data of one system; ConnectionString holds them all.
	/// </summary>
	public class Destination
	{
		public string AppServerHost;
		public string SAPRouterString;
		public short SystemNumber;
		public short Client;
		public string Username;
		public string Password;

		public string ConnectionString
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder["ASHOST"] = AppServerHost;
				builder["SAPROUTER"] = SAPRouterString;
				builder["SYSNR"] = SystemNumber;
				builder["CLIENT"] = Client;
				builder["USER"] = Username;
				builder["PASSWD"] = Password;
				return builder.ConnectionString;
			}
		}
	}

	public class Connection : IDisposable
	{
		private Destination m_destination;
		private bool m_bOpen;

		public static Connection GetConnection(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			Connection connection = new Connection();
			connection.m_destination = new Destination();
			connection.m_destination.AppServerHost = builder.ContainsKey("ASHOST") ? builder["ASHOST"].ToString() : string.Empty;
			return connection;
		}

		/// <summary>
		/// The folder of the system on this machine.
		/// </summary>
		internal string SystemFolder
		{
			get{return m_destination.AppServerHost;}
		}

		internal bool IsOpen
		{
			get{return m_bOpen;}
		}

		/// <summary>
		/// Non-zero when the system answers; throws RfcException when it does not.
		/// </summary>
		public int Open()
		{
			if (SystemFolder == string.Empty || !Directory.Exists(SystemFolder))
				throw new RfcException("COMMUNICATION_FAILURE", "Partner '" + SystemFolder + "' not reached");
			m_bOpen = true;
			return 1;
		}

		public void Dispose()
		{
			m_bOpen = false;
		}
	}

	/// <summary>
	/// The base of generated proxies: SAPInvoke runs the ABAP function that a proxy method names.
	/// </summary>
	public class SAPClient : Component
	{
		private Connection m_connection;
		private volatile bool m_bAborted;

		public SAPClient()
		{
		}

		public SAPClient(string connectionString)
		{
			m_connection = Connection.GetConnection(connectionString);
		}

		public SAPClient(IContainer container)
		{
			container.Add(this);
		}

		public Connection Connection
		{
			get{return m_connection;}
			set{m_connection = value;}
		}

		/// <summary>
		/// Ends the call under way, or else the next one on this client.
		/// </summary>
		public void Abort()
		{
			m_bAborted = true;
		}

		private void ThrowIfAborted()
		{
			if (m_bAborted)
			{
				m_bAborted = false;
				throw new RfcException("CANCELLED", "The call was cancelled by the client");
			}
		}

		/// <summary>
		/// Pairs args by position with the input parameters of the proxy method methodName and
		/// returns its outputs in declared order.
		/// </summary>
		protected object[] SAPInvoke(string methodName, object[] args)
		{
			ThrowIfAborted();
			if (m_connection == null || !m_connection.IsOpen)
				throw new RfcException("NOT_OPEN", "The connection is not open");

			MethodInfo method = GetType().GetMethod(methodName);
			RfcMethodAttribute rfcMethod = (RfcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RfcMethodAttribute));

			string view = null;
			string objid = null;
			int nArg = 0;
			ParameterInfo[] parameters = method.GetParameters();
			foreach (ParameterInfo param in parameters)
			{
				RfcParameterAttribute rfcParam = (RfcParameterAttribute)Attribute.GetCustomAttribute(param, typeof(RfcParameterAttribute));
				if (rfcParam.Direction != RFCINOUT.IN)
					continue;
				object value = args[nArg++];
				if (value == null && !rfcParam.Optional)
					throw new RfcException("MISSING_PARAMETER", "Obligatory parameter " + rfcParam.AbapName + " is missing");
				if (rfcParam.AbapName == "I_VIEWID" || rfcParam.AbapName == "I_ORGVIEW")
					view = (string)value;
				else if (rfcParam.AbapName == "I_OBJID")
					objid = (string)value;
			}

			string functionFolder = Path.Combine(m_connection.SystemFolder, rfcMethod.AbapName);
			if (!Directory.Exists(functionFolder))
				throw new RfcException("FUNCTION_NOT_FOUND", "Function module " + rfcMethod.AbapName + " not found");

			string answerFile = (objid == null ? view : view + "_" + objid) + ".xml";
			string answerPath = Path.Combine(functionFolder, answerFile);
			byte[] xml = null;
			string type = string.Empty;
			string message = string.Empty;
			if (File.Exists(answerPath))
				xml = File.ReadAllBytes(answerPath);
			else
			{
				type = "E";
				message = "No org structure " + answerFile + " in " + rfcMethod.AbapName;
			}
			ThrowIfAborted();

			System.Collections.ArrayList results = new System.Collections.ArrayList();
			foreach (ParameterInfo param in parameters)
			{
				RfcParameterAttribute rfcParam = (RfcParameterAttribute)Attribute.GetCustomAttribute(param, typeof(RfcParameterAttribute));
				if (rfcParam.Direction != RFCINOUT.OUT)
					continue;
				if (rfcParam.RfcType == RFCTYPE.RFCTYPE_STRUCTURE)
				{
					Type structType = param.ParameterType.GetElementType();
					object ret = Activator.CreateInstance(structType);
					structType.GetProperty("Type").SetValue(ret, type, null);
					structType.GetProperty("Message").SetValue(ret, message, null);
					results.Add(ret);
				}
				else
					results.Add(xml);
			}
			return results.ToArray();
		}
	}
}
