/*
 * Fetches an organisational structure from an SAP system over RFC and saves it as XML files for an
 * importer. TestConnection and GetXmlString both build a connection string from the settings
 * dictionary with MakeSapConnString and open a connection through a proxy held in a field.
 * GetXmlString also builds selection criteria with MakeSapSelectQuery, makes one RFC call per
 * object id, and writes each returned payload to disk. It joins the written paths with '*',
 * returns them, and keeps them in m_arrTempFiles so DeleteTemporaryFiles can remove them later.
 * Progress goes to the supplied log, to WriteLogStr, and to a label on an optional parent form.
 * AbortProxy calls Abort on whatever proxy is current.
 */
using System;
using System.Collections;
using System.Data;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text;

namespace SapSupport
{
	#region Sap logging enums
	/// <summary>
	/// _first and Debug share the value 0, _default is an alias of Warning (2), and _last is 6, one
	/// past Emergency.
	/// </summary>
	public enum ELogSeverity
	{ 
		_first			= 0,
		Debug			= 0,
		Info			= 1, 
		Warning			= 2,
		Error			= 3,
		Fault			= 4,
		Emergency		= 5,
		_last			= 6,
		_default		= Warning,
	};

	/// <summary>
	/// Only Info and Error are passed to WriteLogStr in this class.
	/// </summary>
	public enum ELogMessage
	{
		Info			= 0,
		Warning			= 1,
		Error			= 2,
		InvalidPassword	= 3,
		Cancel			= 4
	};

	/// <summary>
	/// No explicit values are given, so the members number 0 to 7 in declared order.
	/// </summary>
	public enum ESapObjectType
	{
		eOrgUnit,
		ePosition,
		ePerson,
		eJob,
		eCostCenter,
		eUser,
		eNotAnalyzed,
		eUnknow
	}
	#endregion

	public class SapAdapter : SapSupport.Adapter
	{
		#region Global vars
		/// <summary>
		/// Holds the paths from the most recent GetXmlString call. Index 0 is the XmlFileName
		/// setting and any later entries are temp files.
		/// </summary>
		private string[] m_arrTempFiles;
		private SAPProxyForAdapter                  m_proxy;
		/// <summary>
		/// Each public call assigns a new proxy and sets it back to null in a finally block, so
		/// AbortProxy only finds a proxy while a call is running.
		/// </summary>
		private	SAPProxyForAdapter proxy
		{
			get{
				return m_proxy;
			}
			set{
				m_proxy = value;
			}
		}
		protected System.Windows.Forms.Form			m_parentForm;
		#endregion

		#region Override methods
		public override bool TestConnection(IDictionary	settings, CImportLog log)
		{
			CreateLogTxtFile();

			//Make logon string
			string sap_connect_string = MakeSapConnString(settings, false);
			proxy = new SAPProxyForAdapter();

			// An empty string means MakeSapConnString swallowed a failure, for example a
			// non-numeric Client. The throw sits outside the try, so it reaches the caller instead
			// of producing false.
			if (sap_connect_string == string.Empty)
			{
				throw new Exception(m_rm.GetString("IDS_CONNECTION_STRING_IS_EMPTY"));
			}

			// The using statement keeps its own reference to the connection, so it is still
			// disposed after the finally block below has nulled the proxy.
			using (proxy.Connection = SAP.Connector.Connection.GetConnection(sap_connect_string))
			{
				try
				{
					if (proxy.Connection == null)
						throw new Exception(m_rm.GetString("IDS_CONNECT_SAP_GATEWAY_FAILED"));

					// A zero return from Open counts as failure. The general catch below logs that
					// exception and returns false.
					if(proxy.Connection.Open() == 0)
						throw new Exception(m_rm.GetString("IDS_CONNECT_SAP_GATEWAY_FAILED"));
				}
				catch (SAP.Connector.RfcException ex)
				{
					// Only RFC errors carry an error code, and they also go to WriteLogStr. Other
					// exceptions are written only to the import log.
					string strMsg = string.Format(m_rm.GetString("IDS_ERROR_CODE_MESSAGE"), ex.ErrorCode, ex.Message);
					log.Write(strMsg, ELogSeverity.Error);	// Error
					WriteLogStr(strMsg, SapSupport.ELogMessage.Error);
					return false;
				}
				catch (Exception e)
				{
					log.Write(e.Message, ELogSeverity.Error);	// Error
					return false;
				}
				finally
				{
					proxy = null;
				}
			}

			return true;
		}

		public override bool GetXmlString(System.Collections.IDictionary settings, CImportLog log, out string sXml)
		{
			// Starting from an empty string lets the finally block split sXml even when nothing
			// was written. In that case the split yields one empty element.
			sXml = string.Empty;
			//Make logon string
			string sap_connect_string = MakeSapConnString(settings, false);
			//Make hidden logon string
			string hidden_sap_connect_string = MakeSapConnString(settings, true);
			//Make selection criterias
			System.Collections.Hashtable queryTable = MakeSapSelectQuery(settings);

			proxy = new SAPProxyForAdapter();

			if (sap_connect_string == string.Empty)
			{
				throw new Exception(m_rm.GetString("IDS_CONNECTION_STRING_IS_EMPTY"));
			}
			// The masked string is the one logged, so the password appears only as asterisks.
			WriteLogStr(string.Format(m_rm.GetString("IDS_CONNECTION_STRING_PRINT_EQ"), hidden_sap_connect_string), SapSupport.ELogMessage.Info);
			log.Write(string.Format(m_rm.GetString("IDS_CONNECTION_STRING_PRINT_EQ"), hidden_sap_connect_string), ELogSeverity.Info);

			if (queryTable.Contains("i_maxlevels"))
			{
				try
				{
					// Only a positive number replaces m_maxlevels. A non-numeric value is ignored
					// and the current value stays.
					int levels = Int32.Parse(queryTable["i_maxlevels"].ToString());
					if (levels > 0)
						m_maxlevels = levels;
				}
				catch{}
			}

			// Selects the RFC used below: 0 calls Hcm_Get_Orgstructure_As_Xml, 2 calls
			// Zhcm_Get_Orgstructure_As_Xml, and any other number calls
			// Hrmss_Get_Orgstructure_As_Xml. The lower-cased key matches how MakeSapSelectQuery
			// stores it, and a parse failure leaves 0.
			int hroci_version = 0;
			if (queryTable.Contains("HROCI Version".ToLower()))
			{
				try{hroci_version = int.Parse(queryTable["HROCI Version".ToLower()].ToString());}catch{};
			}

			byte[] xmlbyte;
			BAPIRET1 ret;

			// Blank criteria become null so the RFC receives no value for them.
			string objid	= queryTable["i_objid"].ToString().Length > 0 ? queryTable["i_objid"].ToString() : null;
			string viewid	= queryTable["i_viewid"].ToString().Length > 0 ? queryTable["i_viewid"].ToString() : null;

			string[] arrObjId = null;
			if (objid != null)
			{
				// The object id setting is a comma list, so "100, 200" becomes ["100", "200"]
				// after trimming.
				arrObjId = objid.Split(',');
				for ( int i = 0; i < arrObjId.Length; i++)
				{
					arrObjId[i] = arrObjId[i].Trim();
				}
			}

			string[] arrViewId = null;
			if (viewid != null)
			{
				arrViewId = viewid.Split(',');
				for ( int i = 0; i < arrViewId.Length; i++)
				{
					arrViewId[i] = arrViewId[i].Trim();
				}
			}
	
			try
			{		//-RFC call

					int numObIds = (arrObjId == null) ? 0 : arrObjId.Length;
					int numViewIds = (arrViewId == null) ? 0 : arrViewId.Length;
					// Each object id needs a view id at the same position; two object ids with one
					// view id throws here. With no object ids any number of view ids is allowed
					// and only the first is used. This exception is not an RfcException, so it
					// escapes the method after the finally block runs.
					if ((numObIds > 0) && (numObIds != numViewIds))
						throw new Exception(m_rm.GetString("IDS_NUMBER_VIEW_IDS_OBJECT_IDS_NOT_MATCH"));

					// With no object ids a single pass runs with a null object id.
					int numIterations = (numObIds == 0) ? 1 : numObIds;
					for (int i = 0;  i < numIterations; i++)
					{
						//Generate message with retrieve data info
						string strFormatRetrieveQuery = m_rm.GetString("IDS_RETRIEVE_QUERY");
						string strVIEW_ID			= m_rm.GetString("IDS_VIEW_ID");
						string strOBJECT_ID			= m_rm.GetString("IDS_OBJECT_ID");
						// The progress text is shown only when all three resource strings exist.
						if (strFormatRetrieveQuery != null && strVIEW_ID != null && strOBJECT_ID != null)
						{
							string sRetrieveQuery = string.Format(strFormatRetrieveQuery, i+1, numIterations) +
								 '\n' + '\n' + string.Format(strVIEW_ID, (numViewIds > 0) ? arrViewId[i] : string.Empty) + 
								 '\n' + '\n' + string.Format(strOBJECT_ID, (numObIds > 0) ? arrObjId[i] : string.Empty);
							//Write import info
							WriteMessageToForm(sRetrieveQuery);
						}

						// Blank criteria appear as "empty" in the log line, while the RFC call
						// below receives null for them.
						string sOutput = m_rm.GetString("IDS_IMPORTING_DATA") + ' ' +
							"begindate = " + (queryTable["i_begindate"].ToString().Length > 0 ? queryTable["i_begindate"].ToString() : "empty") +
							" enddate = " + (queryTable["i_enddate"].ToString().Length > 0 ? queryTable["i_enddate"].ToString() : "empty") +
							" keydate = " + (queryTable["i_keydate"].ToString().Length > 0 ? queryTable["i_keydate"].ToString() : "empty") +
							" objid = " + ((numObIds > 0) ? arrObjId[i] : "empty") +
							" orgscenario = " + (queryTable["i_orgscenario"].ToString().Length > 0 ? queryTable["i_orgscenario"].ToString() : "empty") +
							" otype = " + (queryTable["i_otype"].ToString().Length > 0 ? queryTable["i_otype"].ToString() : "empty") +
							" planvariant = " + (queryTable["i_planvariant"].ToString().Length > 0 ? queryTable["i_planvariant"].ToString() : "empty") +
							" viewid = " + ((numViewIds > 0) ? arrViewId[i] : "empty");
						WriteLogStr(sOutput, SapSupport.ELogMessage.Info);
						log.Write(sOutput, ELogSeverity.Info);	// info
						// Mirrors the switch below: version 0 logs the 4.6 message, 2 logs the
						// alternative RFC message, and anything else logs the 6.0 message.
						string mess = m_rm.GetString("IDS_HR_OCI_60");
						if (hroci_version == 0)
							mess = m_rm.GetString("IDS_HR_OCI_46");
						else if (hroci_version == 2)
							mess = m_rm.GetString("IDS_ALTER_RFC");
			
						WriteLogStr(mess, SapSupport.ELogMessage.Info);
						log.Write(mess, ELogSeverity.Info);	// info

						// A new connection is opened on each iteration and disposed at its end.
						using (proxy.Connection = SAP.Connector.Connection.GetConnection(sap_connect_string))
						{
							if (proxy.Connection == null)
								throw new Exception(m_rm.GetString("IDS_CONNECT_SAP_GATEWAY_FAILED"));

							string str = m_rm.GetString("IDS_OPENING_CONNECTION");
							WriteLogStr(str, SapSupport.ELogMessage.Info);
							log.Write(str, ELogSeverity.Info);	// Info

							proxy.Connection.Open();

							string str1 = m_rm.GetString("IDS_CONNECTION_OK");
							WriteLogStr(str1, SapSupport.ELogMessage.Info);
							log.Write(str1, ELogSeverity.Info);	// Info
							switch (hroci_version)
							{
								case 0:
									proxy.Hcm_Get_Orgstructure_As_Xml(
										queryTable["i_begindate"].ToString().Length > 0 ? queryTable["i_begindate"].ToString() : null,
										queryTable["i_enddate"].ToString().Length > 0 ? queryTable["i_enddate"].ToString() : null,
										queryTable["i_keydate"].ToString().Length > 0 ? queryTable["i_keydate"].ToString() : null,
										(numObIds > 0) ? arrObjId[i] : null,
										queryTable["i_orgscenario"].ToString().Length > 0 ? queryTable["i_orgscenario"].ToString() : null,
										queryTable["i_otype"].ToString().Length > 0 ? queryTable["i_otype"].ToString() : null,
										queryTable["i_planvariant"].ToString().Length > 0 ? queryTable["i_planvariant"].ToString() : null,
										(numViewIds > 0) ? arrViewId[i] : null,
										out ret,
										out xmlbyte
										);
									break;
								case 2:
									proxy.Zhcm_Get_Orgstructure_As_Xml(
										queryTable["i_begindate"].ToString().Length > 0 ? queryTable["i_begindate"].ToString() : null,
										queryTable["i_enddate"].ToString().Length > 0 ? queryTable["i_enddate"].ToString() : null,
										queryTable["i_keydate"].ToString().Length > 0 ? queryTable["i_keydate"].ToString() : null,
										(numObIds > 0) ? arrObjId[i] : null,
										queryTable["i_orgscenario"].ToString().Length > 0 ? queryTable["i_orgscenario"].ToString() : null,
										queryTable["i_otype"].ToString().Length > 0 ? queryTable["i_otype"].ToString() : null,
										queryTable["i_planvariant"].ToString().Length > 0 ? queryTable["i_planvariant"].ToString() : null,
										(numViewIds > 0) ? arrViewId[i] : null,
										out ret,
										out xmlbyte
										);
									break;
								default:
									// This RFC takes the view id before the object type and plan
									// variant, unlike the other two calls.
									proxy.Hrmss_Get_Orgstructure_As_Xml(
										queryTable["i_begindate"].ToString().Length > 0 ? queryTable["i_begindate"].ToString() : null,
										queryTable["i_enddate"].ToString().Length > 0 ? queryTable["i_enddate"].ToString() : null,
										queryTable["i_keydate"].ToString().Length > 0 ? queryTable["i_keydate"].ToString() : null,
										(numObIds > 0) ? arrObjId[i] : null,
										queryTable["i_orgscenario"].ToString().Length > 0 ? queryTable["i_orgscenario"].ToString() : null,
										(numViewIds > 0) ? arrViewId[i] : null,
										queryTable["i_otype"].ToString().Length > 0 ? queryTable["i_otype"].ToString() : null,
										queryTable["i_planvariant"].ToString().Length > 0 ? queryTable["i_planvariant"].ToString() : null,
										out ret,
										out xmlbyte
										);
									break;
							}

							string str2 = m_rm.GetString("IDS_END_IMPORTING_XML");
							WriteLogStr(str2, SapSupport.ELogMessage.Info);
							log.Write(str2, ELogSeverity.Info);	// Info
							// A return type of "E", in any case, turns the RFC's class, number and
							// message into an exception.
							if (String.Compare("E", ret.Type, true) == 0)
							{
								string strError = "Class = " + ret.Id + 
									"\nNumber = " + ret.Number +
									"\nMessage = " + ret.Message;
								throw new Exception(strError);
							}
					    
							// A null or zero-length payload is treated as an error, so no empty
							// file is ever written.
							if ((null == xmlbyte) || (0 == xmlbyte.LongLength))
								throw new Exception(m_rm.GetString("IDS_RET_DATA_IS_EMPTY"));

							string strPathImport;

							// The first result always goes to the XmlFileName setting. Later
							// results go to new temp files with an XML extension, and the keep
							// flag of true leaves them on disk for DeleteTemporaryFiles.
							if (i == 0)
							{
								// First iteration, Orgstructure is one file
								strPathImport = settings["XmlFileName"].ToString();
							}
							else
							{
								// Next iterations, Orgstructures is many files.
								TempFileCollection tempCollect = new TempFileCollection();
								strPathImport = tempCollect.AddExtension("XML", true);
							}

							//create file
							string str3 = String.Format(m_rm.GetString("IDS_CREATE_TEMP_FILE"), strPathImport);
							WriteLogStr(str3, SapSupport.ELogMessage.Info);
							log.Write(str3, ELogSeverity.Info);	// info
							// FileMode.Create overwrites any existing file at that path.
							BinaryWriter bw = new BinaryWriter(File.Open(strPathImport, 
								FileMode.Create));
							//put data to disk
							using (bw)
							{
								bw.Write(xmlbyte);
								bw.Close();
							}

							//array of file names
							if (i != 0)
								sXml += '*';

							sXml += strPathImport;			
						}
					}
			}
			catch (SAP.Connector.RfcException ex)
			{
				string strMsg = string.Format(m_rm.GetString("IDS_ERROR_CODE_MESSAGE"), ex.ErrorCode, ex.Message);
				log.Write(strMsg, ELogSeverity.Error);	// Error
				WriteLogStr(strMsg, SapSupport.ELogMessage.Error);
				return false;
			}
			finally
			{
				// This runs on failure as well, so m_arrTempFiles then holds whatever files were
				// written before the error.
				m_arrTempFiles = sXml.Split('*');
				proxy  = null;
			}
			return true;
		}
		#endregion

		#region protected functions
		/// <summary>
		/// A true argument skips index 0, the XmlFileName file, and deletes only the temp files.
		/// The try wraps the whole loop, so the first failing delete ends it and the error is
		/// swallowed.
		/// </summary>
		protected override void DeleteTemporaryFiles(bool bFirstFileInCache)
		{
			try
			{
				if (m_arrTempFiles != null)
				{
					int i = bFirstFileInCache ? 1 : 0;
					for (; i < m_arrTempFiles.Length; i++)
						File.Delete(m_arrTempFiles[i]);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds the connection string through SAP.Connector.Destination. Missing keys default to
		/// an empty string or 0, and any exception, such as Int16.Parse rejecting "abc", yields an
		/// empty string, which both callers treat as an error.
		/// </summary>
		protected string MakeSapConnString(IDictionary settings, bool bHidePassword)
		{
			string strSapConnectString = string.Empty;
			SAP.Connector.Destination dest = new SAP.Connector.Destination();
			try
			{
				dest.AppServerHost	= settings.Contains("Application Server") ? settings["Application Server"].ToString() : string.Empty;
				dest.Client			= settings.Contains("Client") ? Int16.Parse(settings["Client"].ToString()) : (Int16)0;
				dest.SAPRouterString = settings.Contains("Sap Router") ? settings["Sap Router"].ToString() : string.Empty;
				dest.SystemNumber	= settings.Contains("System Number") ? Int16.Parse(settings["System Number"].ToString()) : (Int16)0;
				dest.Username		= settings.Contains("User") ? settings["User"].ToString() : string.Empty;

				if (settings.Contains("Password"))
				{
					if (bHidePassword)
					{
						// The mask matches the password's length, so a six-character password
						// becomes "******".
						int length = settings["Password"].ToString().Length;
						string hiddenPass = string.Empty;
						for(int i = 0; i < length; i++)
							hiddenPass += '*';
						dest.Password = hiddenPass;
					}	
					else
						dest.Password = settings["Password"].ToString();
				}		
				else
					dest.Password = string.Empty;
				strSapConnectString = dest.ConnectionString;
			}
			catch (Exception)
			{
			}

			return strSapConnectString;
		}

		/// <summary>
		/// Turns the settings into RFC parameter names. Text fields default to empty strings and
		/// the three dates default to today in RFC date format.
		/// </summary>
		protected Hashtable MakeSapSelectQuery(IDictionary settings)
		{
			// Date settings are parsed with en-US rules, so month comes before day.
			IFormatProvider fp = new CultureInfo("en-US", true);

			Hashtable queryTable = new Hashtable();

			queryTable["i_viewid"]			= string.Empty;
			queryTable["i_orgscenario"]		= string.Empty;
			queryTable["i_otype"]			= string.Empty;
			queryTable["i_objid"]			= string.Empty;
			queryTable["i_planvariant"]		= string.Empty;

			String dateNow = SAP.Connector.RfcConvert.DateTimeToRfcDate(DateTime.Now);
	
			queryTable["i_begindate"]		= dateNow;
			queryTable["i_enddate"]			= dateNow;
			queryTable["i_keydate"]			= dateNow;

			// Unrecognised keys are ignored. A DateTime.Parse failure is not caught here, and
			// GetXmlString calls this before its try block.
			foreach (DictionaryEntry settingItem in settings)
			{
				string sSettingKey = settingItem.Key.ToString();
				switch (sSettingKey)
				{
					case "HROCI Version":
						queryTable["HROCI Version".ToLower()] = settingItem.Value.ToString();
						break;
					case "View":
						queryTable["i_viewid"] = settingItem.Value.ToString();
						break;
					case "Query Scenario":
						queryTable["i_orgscenario"] = settingItem.Value.ToString();
						break;
					case "Object Type":
						// Maps the numeric choice to an SAP object type: 1 gives O, 2 gives S, 3
						// gives P, and anything else gives US.
						switch (settingItem.Value.ToString())
						{
							case "1":
								queryTable["i_otype"] = "O";
								break;
							case "2":
								queryTable["i_otype"] = "S";
								break;
							case "3":
								queryTable["i_otype"] = "P";
								break;
							default:
								queryTable["i_otype"] = "US";
								break;
						}
						break;
					case "Extended Object ID":
						queryTable["i_objid"] = settingItem.Value.ToString();
						break;
					case "Plan Version":
						queryTable["i_planvariant"] = settingItem.Value.ToString();
						break;
					case "Begin Date":
						queryTable["i_begindate"] = SAP.Connector.RfcConvert.DateTimeToRfcDate(DateTime.Parse (settingItem.Value.ToString(), fp));
						break;
					case "End Date":
						queryTable["i_enddate"] = SAP.Connector.RfcConvert.DateTimeToRfcDate(DateTime.Parse (settingItem.Value.ToString(), fp));
						break;
					case "Key Date":
						queryTable["i_keydate"] = SAP.Connector.RfcConvert.DateTimeToRfcDate (DateTime.Parse(settingItem.Value.ToString(), fp));
						break;
				}
			}

			return queryTable;
		}
		#endregion

		#region public properties and methods
		public System.Windows.Forms.Form parentForm
		{ 
			get{return m_parentForm;}
			set{m_parentForm = value;}
		}

		/// <summary>
		/// Only top-level controls are searched, and the exact type test skips Label subclasses.
		/// The first matching label gets the text, and the form is refreshed so the text shows
		/// during the blocking RFC work.
		/// </summary>
		protected void WriteMessageToForm(string sMess)
		{
			if (parentForm != null)
			{
				foreach (System.Windows.Forms.Control control in parentForm.Controls)
				{
					if (control.GetType() == typeof(System.Windows.Forms.Label))
					{
						System.Windows.Forms.Label lab = control as System.Windows.Forms.Label;
						if (lab == null) break;
						lab.Text = sMess;
						break;
					}
				}
				parentForm.Refresh();
			}
		}
		
		/// <summary>
		/// Acts on whichever proxy the running TestConnection or GetXmlString call has assigned;
		/// between calls the proxy is null and nothing happens.
		/// </summary>
		public void AbortProxy()
		{
			if (proxy != null)
				proxy.Abort();
		}
		#endregion
	}
}
