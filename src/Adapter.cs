using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Globalization;
using System.Resources;

namespace SapSupport
{
	public abstract class Adapter
	{
		#region СлужебныеКонстанты

		protected const string m_strFake = "Fake";
		protected const string m_strID = "ID";
		protected const string m_strRelation = "Relation";
		protected const string m_sB012 = "B012"; //Тип связи, определяющий босса в структуре 
		protected const string m_sDuplPos = "_DuplPos";

		protected const string m_sOrgEntity = "OrganizationalEntity";
		protected const string m_sType = "Type";
		protected const string m_sName = "Name";
		protected const string m_sChild = "Child";
		protected const string m_sKey = "Key";
		protected const string m_sValue = "Value";
		protected const string m_sAdditionalData = "AdditionalData";
		protected const string m_sKeyDescription = "KeyDescription";
		protected const string m_sDescription = "Description";
		protected const string m_sB002 = "B002";
		protected const string m_sAAAA = "A$$$";
		protected const string m_sB003 = "B003";

		protected static string[] m_Prefixes			 = new string[] { "OrgUnit_", "Position_", "Person_" };
		protected static string[] m_PrefixesWithJob		 = new string[] { "OrgUnit_", "Position_", "Person_", "Job_", "CostCenter_" };
		protected static string[] m_PrefixesOnlyJob		 = new string[] { "Job_", "CostCenter_" };
		protected static string[] m_sDateArr			 = new string[] { "BeginDate", "EndDate", "RelationBeginDate", "RelationEndDate" };

		#endregion

		#region ПеременныеКласса

		public bool NotDeleteTempXmlFiles
			{
			get { return m_bNotDeleteTempXmlFiles; }
			set { m_bNotDeleteTempXmlFiles = value; }
			}

		public struct OneChartTree
			{
			public TreeSapObject m_treeSapObject;
			public NameValueCollection m_KeyDescription;
			public Hashtable m_OrgUnitHash;
			public Hashtable m_PositionHash;
			public Hashtable m_PersonHash;
			public Hashtable m_JobHash;
			public Hashtable m_CostCenterHash;
			}

		protected OneChartTree[] m_arrOneChartTree;

		protected int m_maxlevels; 

		protected int m_nCurrChartTree = -1;

		protected DataTable m_DataTable;

		protected CultureInfo m_enCulture = CultureInfo.CreateSpecificCulture("en");

		protected NameValueCollection m_FirstXmlKeyDescription = new NameValueCollection(32);

		protected int m_CFirstColumnForCheckEmpty = -1;
		protected int m_nFirstCheckForNumberFormat = -1;

		protected bool m_bOrgUnitHier = true;

		protected int m_nMaxFakePosition;
		protected int m_nMaxFakePerson;

		protected bool m_bNotDeleteTempXmlFiles;

		protected ResourceManager m_rm =
			new ResourceManager("SapSupport.SapSupport",
							Assembly.GetExecutingAssembly());

		protected NameValueCollection m_RelationSubst = new NameValueCollection();

		protected string[] m_arrUndefRels = new string[0];

		#endregion


		public abstract bool TestConnection(IDictionary settings, CImportLog log);

		protected abstract void DeleteTemporaryFiles(bool bFirstFileInCache);

		public abstract bool GetXmlString(IDictionary settings, CImportLog log, out string sXmlString);

		protected static readonly string m_sLogTxtFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SapSupport.log");

		/// <summary>
		/// Starts a new text log, SapSupport.log in the system's temporary folder.
		/// </summary>
		protected void CreateLogTxtFile()
			{
			System.IO.File.WriteAllText(m_sLogTxtFile, string.Empty);
			}

		/// <summary>
		/// Appends one line to the text log: the time, the kind of message and the text.
		/// </summary>
		protected void WriteLogStr(string str, ELogMessage eLog)
			{
			System.IO.File.AppendAllText(m_sLogTxtFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + eLog.ToString() + "\t" + str + Environment.NewLine);
			}

		/// <summary>
		/// Runs the whole import. It fetches the sources, parses each into its own chart and merges
		/// them into one table. Any exception is logged and makes the result null, and temporary
		/// files are deleted in every case unless NotDeleteTempXmlFiles is set.
		/// </summary>
		public DataTable ImportData(IDictionary settings, CImportLog log)
			{
			DataTable dtResult = null;

			try
				{
				bool bResult = false;


				// The substitution map is rebuilt on every call, so one import's settings do not
				// carry over to the next.
				m_RelationSubst = new NameValueCollection();

				// Обработка)
				CreateLogTxtFile();

				// Setting "Position Relation" to "1" switches to a hierarchy rooted at positions,
				// and the PH_ steps are used.
				if (settings.Contains("Position Relation") && settings["Position Relation"].ToString() == "1")
					m_bOrgUnitHier = false;
				else
					m_bOrgUnitHier = true;

				string[] arrXmlFilesNames = null;
				string sXmlFilesString = string.Empty;
				bResult = GetXmlString(settings, log, out sXmlFilesString);
				if (bResult)
					{
					if (!ParseXmlFilesString(sXmlFilesString, out arrXmlFilesNames))
						{
						string sErrorMessage = m_rm.GetString("IDS_INCORRECT_CONN_STRING");
						log.Write(sErrorMessage, ELogSeverity.Error);
						WriteLogStr(sErrorMessage, ELogMessage.Error);

						return dtResult;
						}

					//Парсинг строки subst
					ParseRelationSubst(settings);

					//Парсинг не определённых отношений (undef rels)
					if (!ParseUndefRels(settings, log))
						return dtResult;

					int nMaxFiles = arrXmlFilesNames.Length;
					m_arrOneChartTree = new OneChartTree[nMaxFiles];

					for (m_nCurrChartTree = 0; m_nCurrChartTree < nMaxFiles; m_nCurrChartTree++)
						{
						WriteHeapMemoryAndForceGarbage(log);

						// m_nCurrChartTree is the shared index that every helper uses to choose
						// the current chart's hashes, so it has to advance with the loop.
						if (!ProcessXml(arrXmlFilesNames[m_nCurrChartTree], log))
							return null;
						}
					}
				else
					{
					return null;
					}

				WriteHeapMemoryAndForceGarbage(log);

				dtResult = ProcessPrepareDataTable(log);

				WriteHeapMemoryAndForceGarbage(log);

				// записать в лог содержимое DataTable'a
				if (dtResult != null)
					WriteDataTableInfoToLog(dtResult, log);
				}
			catch (OutOfMemoryException o)
				{
				string sMess = "OutOfMemoryException " + o.Message;
				if (o.Source != null)
					sMess += "\n Source=" + o.Source;

				if (o.StackTrace != null)
					sMess += "\n StackTrace=" + o.StackTrace;

				if (o.TargetSite != null)
					sMess += "\nTargetSite: ToString=" + o.TargetSite.ToString() +
						" DeclaringType=" + o.TargetSite.DeclaringType.FullName +
						" Name=" + o.TargetSite.Name;

				log.Write(sMess, ELogSeverity.Error);
				WriteLogStr(sMess, ELogMessage.Error);
				}
			catch (Exception e)
				{
				log.Write(e.Message, ELogSeverity.Error);
				WriteLogStr(e.Message, ELogMessage.Error);
				}
			finally
				{
				if (!m_bNotDeleteTempXmlFiles)
					DeleteTemporaryFiles(true);
				}

			return dtResult;
			}

		/// <summary>
		/// Parses one XML source into the slot m_nCurrChartTree, then reshapes the tree so that
		/// every node is a person. The order of the steps matters: hashes and references must exist
		/// before chiefs are chosen, and org units must be replaced before positions.
		/// </summary>
		private bool PrepareSapObjectTree(string xmlString, CImportLog log)
			{
			m_arrOneChartTree[m_nCurrChartTree] = new OneChartTree();
			m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash = new Hashtable(1024);
			m_arrOneChartTree[m_nCurrChartTree].m_PositionHash = new Hashtable(1024);
			m_arrOneChartTree[m_nCurrChartTree].m_PersonHash = new Hashtable(1024);
			m_arrOneChartTree[m_nCurrChartTree].m_JobHash = new Hashtable(1024);
			m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash = new Hashtable(1024);

			m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription = new NameValueCollection(128);


			XmlTextReader xtr = new XmlTextReader(xmlString);
			// With a null resolver, external DTDs and entities in the file are not fetched.
			xtr.XmlResolver = null;


			string sMessageParsing = m_rm.GetString("IDS_PARSE_XML");
			log.Write(sMessageParsing, ELogSeverity.Info);
			WriteLogStr(sMessageParsing, ELogMessage.Info);

			bool bFindTreeSign = false;
			// A reader that throws is closed here, so its file can still be deleted.
			try
				{
				while (xtr.Read())
					{
					XmlNodeType type = xtr.NodeType;
					switch (type)
						{
						case XmlNodeType.Element:
							{
							// Only the first OrganizationalEntity in a file is used; later ones are
							// logged and skipped.
							if (string.Compare(xtr.Name, m_sOrgEntity, true) == 0)
								{
								if (bFindTreeSign)
									{
									string sTreeTwice = m_rm.GetString("IDS_MORE_THAN_ONE_CHART");
									log.Write(sTreeTwice, ELogSeverity.Warning);
									WriteLogStr(sTreeTwice, ELogMessage.Warning);
									}
								else
									{
									TreeSapObject treeSapObject = null;
									if (AddSapObjectToTreeTr(xtr, out treeSapObject, false))
										{
										bFindTreeSign = true;
										m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject = treeSapObject;
										}
									}
								}
							else if (string.Compare(xtr.Name, m_sKeyDescription, true) == 0)
								AddKeyDescription(xtr, m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription);
							}
							break;
						}
					}
				}
			catch
				{
				xtr.Close();
				throw;
				}
			// Если не найден ни один элемент 'OrganizationalEntity' - выдать сообщение об ошибке
			if (!bFindTreeSign)
				{
				string sMessageErr = m_rm.GetString("IDS_INVALID_XML_SOURCE");
				log.Write(sMessageErr, ELogSeverity.Error);
				WriteLogStr(sMessageErr, ELogMessage.Error);

				xtr.Close();
				return false;
				}

			xtr.Close();

			// Если тип корневого объекта отличается от OrgUnit
			if (m_bOrgUnitHier) // If OrgUnit-hierarchy is imported...
				{
				if (m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.rootSapObject.GetSapObjectType() != ESapObjectType.eOrgUnit)
					{
					log.Write(m_rm.GetString("IDS_HIERARCHY_NOT_ORGUNIT"), ELogSeverity.Error);
					return false;
					}

				DeleteDuplicatesAndSetHashes(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject);
				SetOrgUnitsReferences(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, string.Empty);
				SetPositionReferences(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, string.Empty, true);
				// Chief flags must be set while persons still sit under their positions, since
				// ProcessPositionTree reads them after the positions are collapsed.
				SetChiefPersonSigns(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, true); // пометить начальников как шефов
				ProcessOrgUnitTree(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject);
				// This runs after the org units are collapsed, so persons that became siblings
				// under one promoted position can be compared.
				DeleteDuplicatedPersons(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, true);
				ProcessPositionTree(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject);
				}
			else // иначе - Position-hierarchy
				{
				//Если тип корневого объекта отличается от Position, то это некорректный дочерний объект.
				if (m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.rootSapObject.GetSapObjectType() != ESapObjectType.ePosition)
					{
					log.Write(m_rm.GetString("IDS_HIERARCHY_NOT_POSITION"), ELogSeverity.Error);
					return false;
					}

				PH_DeleteDuplicatesAndSetHashes(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject);
				SetPositionReferences(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, string.Empty, true);
				PH_ProcessOrgUnitTree(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, log);
				PH_ProcessPositionTree(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject);
				}

			DeleteUnnesessaryFakePersons(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject, true);

			return true;
			}

		/// <summary>
		/// Returns the last text node before the matching end tag, compared without regard to case.
		/// An empty element gives "" and leaves the reader on it.
		/// </summary>
		protected string ReadElementTextTr(XmlTextReader tr, string sCurrentElementName)
			{
			if (tr.IsEmptyElement)
				return string.Empty;

			string nodeText = string.Empty;

			bool endText = false;
			while (!endText && tr.Read())
				{
				switch (tr.NodeType)
					{
					case XmlNodeType.Text:
						{
						nodeText = tr.Value;
						}
						break;
					case XmlNodeType.EndElement:
						{
						if (string.Compare(sCurrentElementName, tr.Name, true) == 0)
							{
							endText = true;
							}
						}
						break;
					}
				}

			return nodeText;
			}


		private void AddAdditionalDataNode(XmlTextReader tr, NameValueCollection collAdditData)
			{
			if (tr.IsEmptyElement)
				return;

			string strKey = string.Empty;
			string strValue = string.Empty;

			bool bEndAdditionalData = false;
			// продолжаем читать дерево XML , пока не найдем закрывающий тег AdditionalData
			while (!bEndAdditionalData && tr.Read())
				{
				switch (tr.NodeType)
					{
					case XmlNodeType.Element: // найден открывающий тег - просматриваем его имя
						{
						if (string.Compare(tr.Name, m_sKey, true) == 0)
							{
							strKey = ReadElementTextTr(tr, tr.Name);
							}
						else if (string.Compare(tr.Name, m_sValue, true) == 0)
							{
							strValue = ReadElementTextTr(tr, tr.Name);
							}
						}
						break;
					case XmlNodeType.EndElement:
						{
						// До обнаружения закрывающего тега AdditionalData
						if (string.Compare(m_sAdditionalData, tr.Name, true) == 0)
							{
							bEndAdditionalData = true;
							}
						}
						break;
					}
				}

			// A pair with an empty key or value is dropped. For a repeated key the later pair
			// overwrites the earlier one.
			if (strKey != string.Empty && strValue != string.Empty)
				{
				collAdditData[strKey] = strValue;
				}
			}

		private void AddKeyDescription(XmlTextReader tr, NameValueCollection collKeyDescr)
			{
			if (tr.IsEmptyElement)
				return;

			string strKey = string.Empty;
			string strValue = string.Empty;

			bool bEndAdditionalData = false;
			// продолжаем читать дерево XML , пока не найдем закрывающий тег KeyDescription
			while (!bEndAdditionalData && tr.Read())
				{
				switch (tr.NodeType)
					{
					case XmlNodeType.Element: // найден открывающий тег - просматриваем его имя
						{
						if (string.Compare(tr.Name, m_sKey, true) == 0)
							{
							strKey = ReadElementTextTr(tr, tr.Name);
							}
						else if (string.Compare(tr.Name, m_sDescription, true) == 0)
							{
							strValue = ReadElementTextTr(tr, tr.Name);
							}
						}
						break;
					case XmlNodeType.EndElement:
						{
						// До обнаружения закрывающего тега KeyDescription
						if (string.Compare(m_sKeyDescription, tr.Name, true) == 0)
							{
							bEndAdditionalData = true;
							}
						}
						break;
					}
				}

			if (strKey != string.Empty && strValue != string.Empty)
				{
				collKeyDescr[strKey] = strValue;
				}
			}

		/// <summary>
		/// AddSapObjectToTreeTr
		/// Используя  XmlTextReader обходит все дочерние объекты XML 
		/// и на основе текущего данные об объекте
		/// выполняет заниления иерархии храняещейся в контейнере datacontainer
		/// отражающей структуру организации и объекты, привязанные к ней
		/// </summary>
		/// <param name="tr">XmlTextReader</param>
		/// <param name="tTree">tTree</param>
		/// <param name="bChild">
		/// <para>true - если объект потомок</para>
		/// <para>false - если объект родитель</para>
		/// </param>
		private bool AddSapObjectToTreeTr(XmlTextReader tr, out TreeSapObject tTree, bool bChild)
			{
			// контейнер для хранения данных об объекте и его подчиненных
			SapObject sapObject = null;
			tTree = null;

			// если дочерние элементы отсутствуют, то завершаем обработку
			if (tr.IsEmptyElement)
				return false;

			string strType = string.Empty;
			string strID = string.Empty;
			string strRelation = string.Empty;
			string strName = string.Empty;
			NameValueCollection addData = new NameValueCollection();	// Списoк пар ключ-значение в тегах AdditionalData
			NameValueCollection collTmpDate = new NameValueCollection();	// Списoк дат и соответствующих им ключей
			ArrayList childList = new ArrayList();	// Массив потомков текущего sapObject

			bool bEndChild = false;
			// продолжаем читать дерево XML , пока не найдем закрывающий тег Child
			while (!bEndChild && tr.Read())
				{
				switch (tr.NodeType)
					{
					case XmlNodeType.Element: // найден открывающий тег - просматриваем его имя
						{
						// Обработка тегов дат
						bool bIsDateTag = false;
						foreach (string s in m_sDateArr)
							{
							if (string.Compare(tr.Name, s, true) == 0)
								{
								bIsDateTag = true;
								collTmpDate[s] = ReadElementTextTr(tr, s);
								break;
								}
							}

						// Если тег принадлежит не к тегам дат, обработать обычным путем
						if (!bIsDateTag)
							{
							// В соответствии с именем тега - обработка полей Type, ID, Relation, Name
							if (string.Compare(tr.Name, m_sType, true) == 0)
								{
								if (strType != string.Empty)
									{
									System.Diagnostics.Trace.WriteLine("not one element 'Type'");
									}

								strType = ReadElementTextTr(tr, m_sType);
								}
							else if (string.Compare(tr.Name, m_strID, true) == 0)
								{
								if (strID != string.Empty)
									{
									System.Diagnostics.Trace.WriteLine("not one element 'ID'");
									}

								strID = ReadElementTextTr(tr, m_strID);
								}
							else if (string.Compare(tr.Name, m_strRelation, true) == 0)
								{
								if (strRelation != string.Empty)
									{
									System.Diagnostics.Trace.WriteLine("not one element 'Relation'");
									}

								strRelation = ReadElementTextTr(tr, m_strRelation);
								}
							else if (string.Compare(tr.Name, m_sName, true) == 0)
								{
								if (strName != string.Empty)
									{
									System.Diagnostics.Trace.WriteLine("not one element 'Name'");
									}

								strName = ReadElementTextTr(tr, m_sName);
								}
							else if (string.Compare(m_sAdditionalData, tr.Name, true) == 0)
								{
								// нашли элемент AdditionalData - обработка  Ключа-Значения
								AddAdditionalDataNode(tr, addData);
								}
							else if (string.Compare(m_sChild, tr.Name, true) == 0)
								{
								// создаем массив содержащий указанные в Child объекты
								TreeSapObject childTree = null;
								if (AddSapObjectToTreeTr(tr, out childTree, true))
									{
									childList.Add(childTree);
									}
								}
							}
						}
						break;
					case XmlNodeType.EndElement: // на любом закрывающем теге
						{
						// - для Child - сразу выходим из цмкла
						if (string.Compare(tr.Name, m_sChild, true) == 0)
							{
							if (bChild)
								bEndChild = true;
							}
						else if (string.Compare(tr.Name, m_sOrgEntity, true) == 0 && !bChild)
							// - для OrganizationEntety - если элемент родитель 
							{
							bEndChild = true;
							}
						// для не Child и не OrgEntety - продолжаем просмотр XML
						}
						break;
					}
				} // end while !bEndChild

			// формирует структуру данных об объекте на основе считаных данных
			switch (strType)
				{
				case "O":
					{
					sapObject = new SapOrgUnit(strID, strRelation, strName);
					// Only the root goes into a hash here. Children are indexed later by
					// DeleteDuplicatesAndSetHashes, which keeps this from adding them twice.
					if (!bChild)
						m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.Add(strID, sapObject);
					}
					break;
				case "S":
					{
					sapObject = new SapPosition(strID, strRelation, strName);
					if (!bChild)
						m_arrOneChartTree[m_nCurrChartTree].m_PositionHash.Add(strID, sapObject);
					}
					break;
				case "P":
					{
					sapObject = new SapPerson(strID, strRelation, strName);
					if (!bChild)
						m_arrOneChartTree[m_nCurrChartTree].m_PersonHash.Add(strID, sapObject);
					}
					break;
				case "C":
					{
					sapObject = new SapJob(strID, strRelation, strName);
					if (!bChild)
						m_arrOneChartTree[m_nCurrChartTree].m_JobHash.Add(strID, sapObject);
					}
					break;
				case "K":
					{
					sapObject = new SapCostCenter(strID, strRelation, strName);
					if (!bChild)
						m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.Add(strID, sapObject);
					}
					break;

				default:
					return false;
				}

			// Занесение данных дат в DateHash
			foreach (string dateKey in collTmpDate.AllKeys)
				{
				string s = collTmpDate[dateKey];
				// Any date text containing "1900" is treated as no date. Unparsable values are
				// silently skipped.
				if (s != null && s.IndexOf("1900") == -1)
					{
					try
						{
						// Dates are parsed with the "en" culture so that the result does not
						// depend on the machine's locale.
						DateTime dt = DateTime.Parse(s, m_enCulture);

						sapObject.AddDateData(dateKey, dt);
						}
					catch (FormatException)
						{
						}
					catch (ArgumentOutOfRangeException)
						{
						}
					}
				}

			// Занесение дополнительных данных в DataHash
			foreach (string tag in addData.AllKeys)
				{
				string s = addData[tag];
				sapObject.AddData(tag, s);
				}

			// создаем временный объект TreeSapObject типа sapObject, инициализирующий корневой объект текущего уровня
			tTree = new TreeSapObject(sapObject);
			// добавление In TreeSapObject в массив потомков текущего объекта
			foreach (object o in childList)
				{
				TreeSapObject treeSapObject = o as TreeSapObject;

				if (treeSapObject != null)
					tTree.AddNode(treeSapObject);
				}

			return true;
			}

		/// <summary>
		///  Обработка каждого объекта TreeSapObject с целью удаления дубликатов и
		///  создании множества объектов каждого типа
		/// </summary>
		private void DeleteDuplicatesAndSetHashes(TreeSapObject tTree)
			{
			// проход по всем объектам типа TreeSapObject значения tag которых - идентичны, а именно:
			//
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				bool bDeleted = false;	// признак того что элемент был затем удален 

				SapObject sapObject = tTree[i].rootSapObject;
				// A child with no object stops the walk of the remaining siblings at this level,
				// not only this child.
				if (sapObject == null)
					return;

				SapObject treeFindObj = null;
				ESapObjectType ESapType = sapObject.GetSapObjectType();
				switch (ESapType)
					{
					case ESapObjectType.eOrgUnit:
						{
						if (FindSapObjectInTree(ESapType, sapObject.StrID, out treeFindObj))
							{
							// Типа связи b012 или A$$$ заменяется на тип B012
							string strSubstRs = sapObject.RelationString;
							if (m_RelationSubst[strSubstRs] != null)
								strSubstRs = m_RelationSubst[strSubstRs];

							if (ESapType == ESapObjectType.ePosition && strSubstRs == m_sB012)
								{
								treeFindObj.RelationString = sapObject.RelationString;
								}

							tTree.DeleteNode(i);
							i--;
							bDeleted = true;
							}
						else
							m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.Add(sapObject.StrID, sapObject);
						}
						break;
					case ESapObjectType.ePosition:
						{
						bool bNeedDeleteNode = false;
						string strNewElem = sapObject.StrID;
						int t = 0;
						// Positions that repeat as boss (B012) on both sides are kept under a new
						// key with _DuplPos appended. Example: a third copy of id 5 becomes
						// 5_DuplPos_DuplPos. The suffix is stripped again on export.
						while (FindSapObjectInTree(ESapType, strNewElem, out treeFindObj))
							{
							t++;
							// Типа связи b012 или A$$$ заменяется на тип B012
							string strSubstRs1 = sapObject.RelationString;
							if (m_RelationSubst[strSubstRs1] != null)
								strSubstRs1 = m_RelationSubst[strSubstRs1];

							string strSubstRs2 = treeFindObj.RelationString;
							if (m_RelationSubst[strSubstRs2] != null)
								strSubstRs2 = m_RelationSubst[strSubstRs2];

							// В обоих случаях найден босс
							if (strSubstRs1 == m_sB012 && strSubstRs2 == m_sB012)
								{
								// The key can grow by at most 100 suffixes. After that the node is
								// dropped, so the loop always ends.
								if (t > 100)
									{
									bNeedDeleteNode = true;
									break;
									}
								else
									strNewElem += m_sDuplPos;
								}
							else
								{
								// Типа связи b012 или A$$$ заменяется на тип B012
								if (strSubstRs1 == m_sB012)
									{
									// Значит boss в дереве - следует исправить 
									treeFindObj.RelationString = sapObject.RelationString;
									}

								// простое дублирование - усепный повод для исключения
								bNeedDeleteNode = true;
								break;
								}
							}

						// Если найден повтор StrID - необходимо удалить текущий узел от дочернего к корневому.
						if (bNeedDeleteNode)
							{
							tTree.DeleteNode(i);
							i--;
							bDeleted = true;
							}
						else
							{
							sapObject.StrID = strNewElem;
							m_arrOneChartTree[m_nCurrChartTree].m_PositionHash.Add(strNewElem, sapObject);
							}
						}
						break;
					case ESapObjectType.ePerson:
						{
						SapPerson sPerson = sapObject as SapPerson;
						if (FindSapObjectInTree(ESapType, sapObject.StrID, out treeFindObj))
							sPerson.Duplicated = true;
						else
							m_arrOneChartTree[m_nCurrChartTree].m_PersonHash.Add(sapObject.StrID, sapObject);
						}
						break;

					case ESapObjectType.eJob:
						{
						if (!m_arrOneChartTree[m_nCurrChartTree].m_JobHash.Contains(sapObject.StrID))
							m_arrOneChartTree[m_nCurrChartTree].m_JobHash.Add(sapObject.StrID, sapObject);

						// The job is attached to the parent only when the parent is a position. In
						// every case the job node is removed from the tree, so no job remains as a
						// chart box.
						SapPosition sPosition = tTree.rootSapObject as SapPosition;
						if (sPosition != null)
							sPosition.RefJobString = sapObject.StrID;

						tTree.DeleteNode(i);
						i--;
						bDeleted = true;
						}
						break;
					case ESapObjectType.eCostCenter:
						{
						if (!m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.Contains(sapObject.StrID))
							m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.Add(sapObject.StrID, sapObject);

						SapPosition sPosition = tTree.rootSapObject as SapPosition;
						if (sPosition != null)
							sPosition.RefCostCenterString = sapObject.StrID;

						tTree.DeleteNode(i);
						i--;
						bDeleted = true;
						}
						break;
					default:
						break;
					}

				// Если элемент не был удалён - то переходим к детям данного элемента
				if (!bDeleted)
					{
					DeleteDuplicatesAndSetHashes(tTree[i]);
					}
				}
			}

		private bool FindSapObjectInTree(ESapObjectType eType, string strID, out SapObject sObject)
			{
			sObject = null;

			switch (eType)
				{
				case ESapObjectType.eOrgUnit:
					{
					if (m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash[strID] == null)
						{
						return false;
						}

					sObject = m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash[strID] as SapObject;
					}
					break;
				case ESapObjectType.ePosition:
					{
					if (m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[strID] == null)
						{
						return false;
						}

					sObject = m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[strID] as SapObject;
					}
					break;
				case ESapObjectType.ePerson:
					{
					if (m_arrOneChartTree[m_nCurrChartTree].m_PersonHash[strID] == null)
						{
						return false;
						}

					sObject = m_arrOneChartTree[m_nCurrChartTree].m_PersonHash[strID] as SapObject;
					}
					break;
				default:
					return false;
				}
			return true;
			}

		/// <summary>
		/// Функция CheckCanDeleteDuplicatedPerson проверяет равенство всех свойств двух объектов
		/// </summary>
		private int CheckCanDeleteDuplicatedPerson(SapPerson sPerson1, SapPerson sPerson2)
			{
			// ID и Name
			if (sPerson1.StrID != sPerson2.StrID)
				return 0;

			if (sPerson1.Name != sPerson2.Name)
				return 0;

			// DataHash
			if (sPerson1.DataHash.Count != sPerson2.DataHash.Count)
				return 0;

			foreach (string s in sPerson1.DataHash.Keys)
				{
				if (sPerson2.DataHash.Get(s) == null)
					return 0;

				// NameValueCollection's indexer returns a string, so this compares values, not
				// references.
				if (sPerson1.DataHash[s] != sPerson2.DataHash[s])
					return 0;
				}

			// DateDataHash
			if (sPerson1.DateDataHash.Count != sPerson2.DateDataHash.Count)
				return 0;

			foreach (string s in sPerson1.DateDataHash.Keys)
				{
				if (!sPerson2.DateDataHash.Contains(s))
					return 0;

				// Equals is used because the DateTime values are boxed in the Hashtable; != would
				// compare object references.
				if (!sPerson1.DateDataHash[s].Equals(sPerson2.DateDataHash[s]))
					return 0;
				}

			// Fake
			if (sPerson1.IsFake() || sPerson2.IsFake())
				{
				return 0;
				}

			// RefPositionString
			if (sPerson1.RefPositionString == string.Empty)
				{
				if (sPerson2.RefPositionString != string.Empty)
					return -1;
				}
			else
				{
				if (sPerson2.RefPositionString == string.Empty)
					return 1;

				// Two copies with different non-empty positions give 0 and are both kept. The same
				// person can therefore appear under two positions.
				if (sPerson1.RefPositionString == sPerson2.RefPositionString)
					return 1;
				}

			return 0;
			}

		/// <summary>
		/// Removes equal person siblings in one node, keeping the copy that has a position
		/// reference. If the removed copy was the indexed one, the kept copy takes over its hash
		/// entry and its Chief flag.
		/// </summary>
		private void DeleteDuplicatedPersons(TreeSapObject tTree, bool bRecursive)
			{
			// The outer loop stops one before the end because each person is only compared with
			// the siblings after it.
			for (int i = 0; i < tTree.NodesCount - 1; i++)
				{
				SapPerson sPerson1 = tTree[i].rootSapObject as SapPerson;
				if (sPerson1 != null)
					{
					for (int j = i + 1; j < tTree.NodesCount; j++)
						{
						SapPerson sPerson2 = tTree[j].rootSapObject as SapPerson;
						if (sPerson2 != null)
							{
							// Функция CheckCanDeleteDuplicatedPerson проверяет равенство всех свойств двух объектов
							int nRes = CheckCanDeleteDuplicatedPerson(sPerson1, sPerson2);
							if (nRes != 0)
								{
								// Удалить лишний объект
								SapPerson sTo = (nRes == -1) ? sPerson2 : sPerson1;
								SapPerson sFrom = (nRes == -1) ? sPerson1 : sPerson2;

								// Пометка attr "Duplicated" найденного человека как вхождение единственного дубликата
								if (sTo.Duplicated && !sFrom.Duplicated)
									{
									sTo.Duplicated = false;

									// Переиндексация в массиве, для правильного объединения даных в будущем
									m_arrOneChartTree[m_nCurrChartTree].m_PersonHash.Remove(sFrom.StrID);
									m_arrOneChartTree[m_nCurrChartTree].m_PersonHash.Add(sTo.StrID, sTo);
									}

								// Если один из дубликатов имел Chief = true, то геренировать такой дубликат
								// чтобы boss синхронизировались.
								if (sFrom.Chief)
									sTo.Chief = true;

								// Удаление "неправильного" дубликата в дереве
								if (nRes == -1)
									{
									tTree.DeleteNode(i);
									i--;
									// The node at i is gone, so the inner loop must stop. The
									// outer loop, after i--, then resumes at the node that slid
									// into index i.
									break;
									}
								else
									{
									tTree.DeleteNode(j);
									// Stepping j back means the sibling that moved into slot j is
									// still compared.
									j--;
									}
								}
							}
						}
					}
				}
			// Если рекурсивный вызов задан - вызвать функцию обработки дочерних узлов 
			if (bRecursive)
				{
				for (int n = 0; n < tTree.NodesCount; n++)
					{
					DeleteDuplicatedPersons(tTree[n], true);
					}
				}
			}

		/// <summary>
		/// Функция SetChiefPersonSigns предназначена для простановки Person.Chief = true в случае, если
		/// у родителя имеется relation b012
		/// Чтобы сохранить для шефов информацию о потенциальном бизнес-боссе, если
		/// в будущем такую информацию получится получить
		/// </summary>
		private void SetChiefPersonSigns(TreeSapObject tTree, bool bRecursive)
			{
			// Persons directly under a position whose relation after substitution is B012 are
			// marked Chief. ProcessPositionTree uses the mark when more than one person shares the
			// position.
			if (tTree.rootSapObject != null)
				{
				SapPosition sPosition = tTree.rootSapObject as SapPosition;
				if (sPosition != null)
					{
					string str = sPosition.RelationString;
					if (m_RelationSubst[str] != null)
						str = m_RelationSubst[str];

					if (str == m_sB012)
						{
						// Пометка Chief для объектов Person
						for (int i = 0; i < tTree.NodesCount; i++)
							{
							SapPerson sPerson = tTree[i].rootSapObject as SapPerson;
							if (sPerson != null)
								{
								sPerson.Chief = true;
								}
							}
						}
					}
				}

			// Если рекурсивный вызов задан - вызвать функцию обработки дочерних узлов 
			if (bRecursive)
				{
				for (int i = 0; i < tTree.NodesCount; i++)
					{
					SetChiefPersonSigns(tTree[i], true);
					}
				}
			}

		/// <summary>
		/// Returns the index of the child position to promote as head of an org unit, or -1 when
		/// none qualifies. Priority: a position whose relation, after substitution, is B012;
		/// otherwise the single position, but only when the unit has no child org units.
		/// </summary>
		private int FindChiefPosition(TreeSapObject tTree)
			{
			// На самом деле если позиций не существует - считаем босом текущее подразделение
			if (tTree.NodesCount == 0)
				return -1;

			// находим родительский объект
			SapObject sO = tTree.rootSapObject;

			// Босом считаем только позицию
			if (sO == null)
				return -1;

			// если текущий объект не orgUnit возвращаем -1
			if (sO.GetSapObjectType() != ESapObjectType.eOrgUnit)
				return -1;

			// Первый проход - поиск в списке объектов объекта ePosition со свойством B012....
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				if (tTree[i].rootSapObject.GetSapObjectType() == ESapObjectType.ePosition)
					{
					string strSubstRs = tTree[i].rootSapObject.RelationString;
					if (m_RelationSubst[strSubstRs] != null)
						strSubstRs = m_RelationSubst[strSubstRs];

					if (strSubstRs == m_sB012)
						return i;
					}
				}

			// Второй проход - если среди потомков есть OrgUnit, босс не определяется
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				// A unit with sub-units and no B012 position gets no chief here.
				// ProcessOrgUnitTree then gives it a fake position.
				if (tTree[i].rootSapObject.GetSapObjectType() == ESapObjectType.eOrgUnit)
					return -1;
				}

			int nPositionTmp = -1;
			int nPositionCount = 0;
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				if (tTree[i].rootSapObject.GetSapObjectType() == ESapObjectType.ePosition)
					{
					nPositionCount++;
					nPositionTmp = i;
					}
				}

			// With two or more positions and no B012 among them there is no way to choose one, so
			// the caller creates a fake position instead.
			if (nPositionCount == 1)
				return nPositionTmp;

			return -1;
			}

		/// <summary>
		/// Fake ids are "Fake1", "Fake2" and so on. The counter is shared by all charts and never
		/// reset during an import, so ids stay unique across charts.
		/// </summary>
		private SapPosition CreateFakePosition()
			{
			m_nMaxFakePosition++;
			string s = m_strFake + m_nMaxFakePosition.ToString();

			SapPosition sPosition = new SapPosition(s, string.Empty, string.Empty);
			sPosition.Fake = true;

			m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[s] = sPosition;

			return sPosition;
			}

		private SapPerson CreateFakePerson()
			{
			m_nMaxFakePerson++;
			string s = m_strFake + m_nMaxFakePerson.ToString();

			SapPerson sPerson = new SapPerson(s, string.Empty, string.Empty);
			sPerson.Fake = true;

			m_arrOneChartTree[m_nCurrChartTree].m_PersonHash[s] = sPerson;

			return sPerson;
			}


		/// <summary>
		/// Проверяет все дочерние узлы: есть ли хотя бы один с типом
		/// tSapObjectType
		/// </summary>
		private bool CheckPresentSubordType(TreeSapObject tTree, Type tSapObjectType)
			{
			// первый проход - проверка того, что хотябы все дочерние узлы родителя вообще существуют.
			if (tTree.NodesCount == 0)
				return false;

			for (int i = 0; i < tTree.NodesCount; i++)
				{
				SapObject so = tTree[i].rootSapObject;
				if (so != null)
					if (so.GetType() == tSapObjectType)
						return true;
				}

			return false;
			}

		/// <summary>
		/// проверяет, что среди дочерних узлов ровно один имеет тип tSapObjectType,
		/// и возвращает его индекс
		/// </summary>
		private bool CheckPresentReallyOneSapType(TreeSapObject tTree, Type tSapObjectType, out int nObjectNode)
			{
			nObjectNode = -1;

			if (tTree.NodesCount == 0)
				return false;

			int nTmpNode = -1;
			bool bFind = false;
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				SapObject so = tTree[i].rootSapObject;
				if (so != null)
					{
					if (so.GetType() == tSapObjectType)
						{
						if (bFind)
							return false;

						bFind = true;
						nTmpNode = i;
						}
					}
				}

			if (bFind)
				{
				nObjectNode = nTmpNode;
				return true;
				}

			return false;
			}

		/// <summary>
		/// Sets the reference only if the id names an org unit of the current chart; otherwise it
		/// leaves the object unchanged and returns false.
		/// </summary>
		private bool SetRefObjectString(SapObject sObject, string str)
			{
			//Покидаем функцию если объект реально присутствует
			SapOrgUnit so = m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash[str] as SapOrgUnit;
			if (so != null)
				{
				sObject.RefObjectString = str;
				return true;
				}

			return false;
			}

		private bool SetRefPositionString(SapPosition sPosition, string str)
			{
			//Покидаем функцию если объект реально присутствует
			SapPosition so = m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[str] as SapPosition;
			if (so != null)
				{
				sPosition.RefPositionString = str;
				return true;
				}

			return false;
			}

		/// <summary>
		/// Passes the nearest enclosing org unit id down to every node. An org unit itself gets its
		/// parent unit's id, and the root gets "".
		/// </summary>
		private void SetOrgUnitsReferences(TreeSapObject tTree, string strRef)
			{
			tTree.rootSapObject.RefObjectString = strRef;

			string strNewRef = strRef;

			if (tTree.rootSapObject.GetSapObjectType() == ESapObjectType.eOrgUnit)
				{
				strNewRef = tTree.rootSapObject.StrID;
				}

			for (int i = 0; i < tTree.NodesCount; i++)
				{
				SetOrgUnitsReferences(tTree[i], strNewRef);
				}
			}

		/// <summary>
		/// Each person gets the id of the nearest enclosing position, and "" when there is none.
		/// </summary>
		private void SetPositionReferences(TreeSapObject tTree, string strRef, bool bRecursive)
			{
			string strNewRef = strRef;

			switch (tTree.rootSapObject.GetSapObjectType())
				{
				case ESapObjectType.ePosition:
					{
					SapPosition sPosition = tTree.rootSapObject as SapPosition;
					if (sPosition != null)
						strNewRef = sPosition.StrID;

					}
					break;
				case ESapObjectType.ePerson:
					{
					SapPerson sPerson = tTree.rootSapObject as SapPerson;
					if (sPerson != null)
						sPerson.RefPositionString = strRef;

					}
					break;
				}

			if (bRecursive)
				{
				for (int i = 0; i < tTree.NodesCount; i++)
					{
					SetPositionReferences(tTree[i], strNewRef, true);
					}
				}
			}

		private void ProcessOrgUnitTree(TreeSapObject tTree)
			{
			// если корневой объект OrgUnit
			if (tTree.rootSapObject.GetSapObjectType() == ESapObjectType.eOrgUnit)
				{
				// нахождение первой позиции типа B012 и помещение данного объекта в корень
				int nChiefPosition = FindChiefPosition(tTree);
				if (nChiefPosition != -1)
					{
					// удаление Position Tree Chief из соответствующего массива подчиненных объектов
					TreeSapObject t1 = tTree.DeleteNode(nChiefPosition);

					SapPosition sPosition = t1.rootSapObject as SapPosition;
					if (sPosition != null)
						{
						// Так как тип корневого объекта OrgUnit заменяется на Position то
						// для данного объекта необходимо задать RefObjectString равный предыдущему StrID
						SetRefObjectString(sPosition, tTree.rootSapObject.StrID);
						// The org unit node takes over the chief position as its root. The chief's
						// own children are moved up beside the remaining siblings, so the position
						// now heads the whole unit.
						tTree.rootSapObject = t1.rootSapObject;

						// добавление освободившихся дочерних объектов к родительскому узлу
						tTree.AddNodesToNodes(t1);
						}
					}
				else
					{
					// Если Position Tree Chief корневой объект отсутствует
					// создать fake объект Position типа SapPosition
					SapPosition sPosition = CreateFakePosition();

					// Задать сылку на объект оранизации StrID1
					sPosition.RefObjectString = tTree.rootSapObject.StrID;

					// Сделать fake Position корневым и таким образом удалить старый корневой объект OrgUnit
					tTree.rootSapObject = sPosition;
					}
				}

			// Вызвать функцию обработки дочерних узлов 
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				ProcessOrgUnitTree(tTree[i]);
				}
			}

		/// <summary>
		/// Turns each position node into a person node, so that the final tree holds only people.
		/// The person promoted is the only person child if there is exactly one; otherwise the
		/// first person marked Chief; otherwise a new fake person.
		/// </summary>
		private void ProcessPositionTree(TreeSapObject tTree)
			{
			// если корневой объект Position
			if (tTree.rootSapObject.GetSapObjectType() == ESapObjectType.ePosition)
				{
				// проверить все дочерние узлы на наличие хотябы одного объекта типа Person
				int nPersonNode = 0;
				// This succeeds only when exactly one child is a SapPerson. Two or more persons
				// fall through to the Chief search below, and so does a tree with none.
				if (CheckPresentReallyOneSapType(tTree, typeof(SapPerson), out nPersonNode))
					{
					// удаление Position Tree Chief из соответствующего массива подчиненных объектов
					TreeSapObject t1 = tTree.DeleteNode(nPersonNode);
					SapPerson sPerson = t1.rootSapObject as SapPerson;
					if (sPerson != null)
						{
						// в Person задать RefPositionString тесульший StrID
						SetRefPositionString(sPerson, tTree.rootSapObject.StrID);

						// Сделать корневым удалённый от потомка объект типа TreeSapObject
						tTree.rootSapObject = t1.rootSapObject;

						// добавление освободившихся дочерних объектов к родительскому узлу
						tTree.AddNodesToNodes(t1);
						}
					}
				else
					{
					// Если прямой и единственный наследник position - не person , то
					// определить является ли данный person - chief
					int nChiefCount = 0;
					int nChiefNode = -1;
					for (int i = 0; i < tTree.NodesCount; i++)
						{
						SapPerson sPerson = tTree[i].rootSapObject as SapPerson;
						if (sPerson != null && sPerson.Chief)
							{
							nChiefCount++;
							if (nChiefCount == 1)
								nChiefNode = i;
							}
						}

					// nChiefNode holds the first Chief person. Any other Chief persons stay as
					// subordinates of that one.
					if (nChiefCount >= 1)
						{
						if (nChiefNode >= 0)
							{
							// удаление Position Tree Chief из соответствующего массива подчиненных объектов
							TreeSapObject t1 = tTree.DeleteNode(nChiefNode);
							SapPerson sPerson = t1.rootSapObject as SapPerson;
							if (sPerson != null)
								{
								// в Person задать RefPositionString тесульший StrID
								SetRefPositionString(sPerson, tTree.rootSapObject.StrID);

								// Сделать корневым удалённый от потомка объект типа TreeSapObject
								tTree.rootSapObject = t1.rootSapObject;

								// добавление освободившихся дочерних объектов к родительскому узлу
								tTree.AddNodesToNodes(t1);
								}
							}
						}
					else
						{
						// Если Position Tree Chief корневой объект отсутствует
						// создать fake объект Person типа SapPerson
						SapPerson sPerson = CreateFakePerson();

						// Задать сылку на объект оранизации StrID
						sPerson.RefPositionString = tTree.rootSapObject.StrID;


						// The position is kept only through the fake person's RefPositionString.
						// The export reads the position columns back from m_PositionHash by that
						// key.
						tTree.rootSapObject = sPerson;
						}
					}
				}


			// Вызвать функцию обработки дочерних узлов 
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				ProcessPositionTree(tTree[i]);
				}
			}

		/// <summary>
		/// A fake person is dropped when every one of its children is a real person under the same
		/// position. Those children are lifted to this level, so people who share a position are
		/// not shown under an invented boss.
		/// </summary>
		private void DeleteUnnesessaryFakePersons(TreeSapObject tTree, bool bRecursive)
			{
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				SapPerson sPerson = tTree[i].rootSapObject as SapPerson;

				// Leaf fake persons are kept, since there are no children to lift.
				if (sPerson != null && tTree[i].NodesCount > 0 && sPerson.IsFake())
					{
					bool bIsUnnesessaryFake = true;
					for (int j = 0; j < tTree[i].NodesCount; j++)
						{
						SapPerson sPersonCur = tTree[i][j].rootSapObject as SapPerson;
						if (sPersonCur == null || sPerson.RefPositionString != sPersonCur.RefPositionString)
							{
							bIsUnnesessaryFake = false;
							break;
							}
						}

					if (bIsUnnesessaryFake)
						{
						// Lifted children are appended at the end of this node's list, so the pass
						// restarts on this level without recursion to catch fakes that are now
						// direct children.
						TreeSapObject tTreeErased = tTree.DeleteNode(i);
						tTree.AddNodesToNodes(tTreeErased);

						//Возвратимся на уровень вверх, т.к.
						//После заплатки узла снизу дерево обошли не до конца
						DeleteUnnesessaryFakePersons(tTree, false);
						// The loop stops here because the restarted pass has already handled the
						// rest of this level, and index i no longer names the same node.
						break;
						}
					}
				}

			// Если рекурсивный вызов задан - вызвать функцию обработки дочерних узлов 
			if (bRecursive)
				{
				for (int i = 0; i < tTree.NodesCount; i++)
					{
					DeleteUnnesessaryFakePersons(tTree[i], true);
					}
				}
			}

		/// <summary>
		/// Values go into prefixed columns such as "Person_" plus the key. A column that is already
		/// filled is kept, and keys with no matching column are ignored by catching the
		/// ArgumentException.
		/// </summary>
		private void AddSapAdditionalDataToTableRow(SapObject sObject, DataRow row)
			{
			foreach (string skey in sObject.DataHash.Keys)
				{
				string strPrefix = string.Empty;

				switch (sObject.GetSapObjectType())
					{
					case ESapObjectType.eOrgUnit:
						strPrefix = "OrgUnit_";
						break;
					case ESapObjectType.ePosition:
						strPrefix = "Position_";
						break;
					case ESapObjectType.ePerson:
						strPrefix = "Person_";
						break;
					case ESapObjectType.eJob:
						strPrefix = "Job_";
						break;
					case ESapObjectType.eCostCenter:
						strPrefix = "CostCenter_";
						break;
					}

				string strKey = strPrefix + skey;

				try
					{
					if (row.IsNull(strKey))
						row[strKey] = sObject.DataHash[skey];
					}
				catch (ArgumentException)
					{
					}
				}
			}

		private void AddSapDateDataToTableRow(SapObject sObject, DataRow row)
			{
			foreach (string skey in sObject.DateDataHash.Keys)
				{
				string strPrefix = string.Empty;

				switch (sObject.GetSapObjectType())
					{
					case ESapObjectType.eOrgUnit:
						strPrefix = "OrgUnit_";
						break;
					case ESapObjectType.ePosition:
						strPrefix = "Position_";
						break;
					case ESapObjectType.ePerson:
						strPrefix = "Person_";
						break;
					case ESapObjectType.eJob:
						strPrefix = "Job_";
						break;
					case ESapObjectType.eCostCenter:
						strPrefix = "CostCenter_";
						break;
					}

				string strKey = strPrefix + skey;

				try
					{
					// Если поле с такими данными отсутствует
					if (row.IsNull(strKey))
						row[strKey] = sObject.DateDataHash[skey];
					}
				catch (ArgumentException)
					{
					System.Diagnostics.Trace.WriteLine("Invalid sTableKey in AddSapDateDataToTableRow:  " + strKey);
					}
				}
			}

		private int AddDataToTable(SapPerson sPerson, int nReportToID, CImportLog log, out bool bOrphan)
			{
			bOrphan = false;
			DataRow row = m_DataTable.NewRow();

			if (!m_bOrgUnitHier)
				{
				if (m_arrOneChartTree[m_nCurrChartTree].m_PositionHash.ContainsKey(sPerson.RefPositionString))
					{
					SapPosition sPos = m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[sPerson.RefPositionString] as SapPosition;

					if (sPos != null)
						{
						string strSubstRs = sPos.RelationString;
						if (m_RelationSubst[strSubstRs] != null)
							strSubstRs = m_RelationSubst[strSubstRs];

						// In a position hierarchy, a person whose position relation after
						// substitution is not B002, B003 or A$$$ is written with no boss (ReportTo
						// 0). The call returns bOrphan so the caller can reset its level.
						if (strSubstRs != m_sB002 && strSubstRs != m_sB003 && strSubstRs != m_sAAAA)
							{
							log.Write(string.Format(m_rm.GetString("IDS_PERSON_IS_ORPHAN"), sPerson.StrID), ELogSeverity.Warning);
							nReportToID = 0;
							bOrphan = true;
							}
						}
					}
				}

			row["_Sap_ReportTo"] = nReportToID;

			AddSapPersonToTableRow(sPerson, row);

			m_DataTable.Rows.Add(row);

			// The autoincrement _Sap_Position value is only filled once the row has been added, so
			// it is read after Rows.Add. It becomes the _Sap_ReportTo value for the person's
			// subordinates.
			int currID = int.Parse(row["_Sap_Position"].ToString());

			sPerson.TableID = currID;

			// Функция возвращает Id поля Position в DataTable(используется при вз.св. между sap объектами) 
			return currID;
			}

		private void AddSapPersonToTableRow(SapPerson sPerson, DataRow row)
			{
			row["Person_Name"] = sPerson.Name;

			if (!sPerson.IsFake())
				{
				row["Person_ID"] = sPerson.StrID;
				row["Person_Relation"] = sPerson.RelationString;
				}

			AddSapAdditionalDataToTableRow(sPerson, row);
			AddSapDateDataToTableRow(sPerson, row);

			// Добавление строки таблицы, относятщейся к таблице Position
			if (!string.IsNullOrEmpty(sPerson.RefPositionString))
				{
				// Необходимо проверить является ли sPerson.RefPositionString существующей позицией
				if (m_arrOneChartTree[m_nCurrChartTree].m_PositionHash.ContainsKey(sPerson.RefPositionString))
					{
					SapPosition sPosition = m_arrOneChartTree[m_nCurrChartTree].m_PositionHash[sPerson.RefPositionString] as SapPosition;
					if (sPosition != null)
						{
						AddSapPositionToTableRow(sPosition, row);
						}
					}
				}
			else if (!string.IsNullOrEmpty(sPerson.RefObjectString) && m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.ContainsKey(sPerson.RefObjectString))
				{
				SapOrgUnit sOrgUnit = m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash[sPerson.RefObjectString] as SapOrgUnit;
				if (sOrgUnit != null)
					{
					AddSapOrgUnitToTableRow(sOrgUnit, row);
					}
				}
			}

		private void AddSapPositionToTableRow(SapPosition sPosition, DataRow row)
			{
			row["Position_Name"] = sPosition.Name;

			if (!sPosition.IsFake())
				{
				// The _DuplPos suffixes added for repeated positions are removed, so every copy
				// exports the original id.
				string strId = sPosition.StrID;
				while (strId.EndsWith(m_sDuplPos))
					{
					strId = strId.Substring(0, strId.Length - m_sDuplPos.Length);
					}

				row["Position_ID"] = strId;
				row["Position_Relation"] = sPosition.RelationString;
				}

			AddSapAdditionalDataToTableRow(sPosition, row);
			AddSapDateDataToTableRow(sPosition, row);

			// Добавление строки таблицы, относятщейся к таблице OrgUnit
			if (sPosition.RefObjectString != null)
				{
				// Необходимо проверить является ли sPosition.RefObjectString существующим подразделением
				if (m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.ContainsKey(sPosition.RefObjectString))
					{
					SapOrgUnit sOrgUnit = m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash[sPosition.RefObjectString] as SapOrgUnit;
					if (sOrgUnit != null)
						{
						AddSapOrgUnitToTableRow(sOrgUnit, row);
						}
					}
				}

			// Если есть Ref на объект Job - то добавить поля связанные с Job
			if (!string.IsNullOrEmpty(sPosition.RefJobString))
				{
				if (m_arrOneChartTree[m_nCurrChartTree].m_JobHash.ContainsKey(sPosition.RefJobString))
					{
					SapJob sJob = m_arrOneChartTree[m_nCurrChartTree].m_JobHash[sPosition.RefJobString] as SapJob;
					if (sJob != null)
						{
						AddSapJobToTableRow(sJob, row);
						}
					}
				}

			if (!string.IsNullOrEmpty(sPosition.RefCostCenterString))
				{
				if (m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.ContainsKey(sPosition.RefCostCenterString))
					{
					SapCostCenter sCostCenter = m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash[sPosition.RefCostCenterString] as SapCostCenter;
					if (sCostCenter != null)
						{
						AddSapCostCenterToTableRow(sCostCenter, row);
						}
					}
				}
			}

		private void AddSapOrgUnitToTableRow(SapOrgUnit sOrgUnit, DataRow row)
			{
			row["OrgUnit_Name"] = sOrgUnit.Name;

			if (!sOrgUnit.IsFake())
				{
				row["OrgUnit_ID"] = sOrgUnit.StrID;

				row["OrgUnit_Relation"] = sOrgUnit.RelationString;
				}

			AddSapAdditionalDataToTableRow(sOrgUnit, row);
			AddSapDateDataToTableRow(sOrgUnit, row);
			}

		private void AddSapJobToTableRow(SapJob sJob, DataRow row)
			{
			if (sJob.Name != null && sJob.Name != string.Empty)
				{
				row["Job_Name"] = sJob.Name;
				}

			row["Job_ID"] = sJob.StrID;

			row["Job_Relation"] = sJob.RelationString;

			AddSapAdditionalDataToTableRow(sJob, row);
			AddSapDateDataToTableRow(sJob, row);
			}

		private void AddSapCostCenterToTableRow(SapCostCenter sCostCenter, DataRow row)
			{
			if (sCostCenter.Name != null && sCostCenter.Name != string.Empty)
				{
				row["CostCenter_Name"] = sCostCenter.Name;
				}

			row["CostCenter_ID"] = sCostCenter.StrID;

			row["CostCenter_Relation"] = sCostCenter.RelationString;

			AddSapAdditionalDataToTableRow(sCostCenter, row);
			AddSapDateDataToTableRow(sCostCenter, row);
			}

		/// <summary>
		/// Writes one row per person, depth first, so parents always get lower _Sap_Position values
		/// than their children. Recursion happens only below person nodes, and a node whose root is
		/// not a person ends its branch.
		/// </summary>
		private void AddSapTreeToTable(TreeSapObject tTree, int nReportToID, int nCurrLevel, CImportLog log)
			{
			int nCurReportToID = nReportToID;
			SapPerson sPerson = tTree.rootSapObject as SapPerson;
			if (sPerson != null)
				{
				bool bOrphan = false;

				nCurReportToID = AddDataToTable(sPerson, nReportToID, log, out bOrphan);

				// An orphan is reset to level 0 because its _Sap_ReportTo was set to 0, which
				// makes it a top-level box.
				if (bOrphan)
					sPerson.ChartLevel = 0;
				else
					sPerson.ChartLevel = nCurrLevel;

				// With m_maxlevels = 3, levels 0, 1 and 2 are written and children of level 2 are
				// cut off. A value of 0 or less means no limit.
				if (m_maxlevels > 0 && nCurrLevel >= (m_maxlevels - 1))
					{
					return;
					}

				for (int i = 0; i < tTree.NodesCount; i++)
					{
					AddSapTreeToTable(tTree[i], nCurReportToID, nCurrLevel + 1, log);
					}
				}
			}

		/// <summary>
		/// Writes the first row's _Sap_Position into _Sap_DotRep of every row whose Person_ID was
		/// seen before, and of that first row too. Each repeated person then points at one box.
		/// Example: rows 3 and 9 for the same ID both get DotRep 3.
		/// </summary>
		private void FillDottedReportColumn()
			{
			Hashtable hashPersons = new Hashtable();

			string strPersonID = "Person_ID";
			if (!m_DataTable.Columns.Contains(strPersonID))
				{
				return;
				}

			string strColDotRep = "_Sap_DotRep";
			if (!m_DataTable.Columns.Contains(strColDotRep))
				{
				return;
				}

			string strColPosition = "_Sap_Position";
			if (!m_DataTable.Columns.Contains(strColPosition))
				{
				return;
				}

			int nRowCount = m_DataTable.Rows.Count;
			for (int i = 0; i < nRowCount; i++)
				{
				DataRow row = m_DataTable.Rows[i];

				if (!row.IsNull(strPersonID))
					{
					string str = row[strPersonID] as string;
					if (str != null && str != string.Empty)
						{
						if (hashPersons.Contains(str))
							{
							int nIndex = (int)hashPersons[str];
							// _Sap_Position is typed long, so the boxed value must be unboxed as
							// long before it is narrowed to int. A direct (int) cast of the boxed
							// long throws InvalidCastException.
							int nRealPosID = (int)(long)m_DataTable.Rows[nIndex][strColPosition];
							m_DataTable.Rows[nIndex][strColDotRep] = nRealPosID;
							row[strColDotRep] = nRealPosID;

							}
						else
							{
							hashPersons[str] = i;
							}
						}
					}
				}
			}

		private void SetDottedReportTableValue(SapPerson sPerson)
			{
			// Links a duplicated person's row and the first copy's row through _Sap_DotRep, using
			// the first copy from m_PersonHash.
			if (sPerson.Duplicated)
				{
				SapPerson sRealPerson = m_arrOneChartTree[m_nCurrChartTree].m_PersonHash[sPerson.StrID] as SapPerson;

				if (sRealPerson != null)
					{
					int nDupId = sPerson.TableID;
					int nRealId = sRealPerson.TableID;

					DataRowCollection rows = m_DataTable.Rows;

					if (rows.Contains(nDupId) && rows.Contains(nRealId))
						{
						// Rows are looked up by position, which matches the _Sap_Position key only
						// because that key starts at 1 and steps by 1 and no rows are removed
						// while the table is filled. Example: TableID 5 is the row at index 4.
						rows[nDupId - 1]["_Sap_DotRep"] = nRealId;

						rows[nRealId - 1]["_Sap_DotRep"] = nRealId;
						}
					}
				}
			}

		private void SetDottedReportTableValue(TreeSapObject tTree)
			{
			SapPerson sPerson = tTree.rootSapObject as SapPerson;
			if (sPerson != null)
				{
				SetDottedReportTableValue(sPerson);
				}

			for (int i = 0; i < tTree.NodesCount; i++)
				{
				SetDottedReportTableValue(tTree[i]);
				}
			}

		private bool ProcessXml(string xmlString, CImportLog log)
			{
			//
			// В процессе обработки XML удаляются объекты структуры Organizational Entity
			// т.к. они отображают исключительно организационные сущности
			// которые в дальнейшем не понадобятся.
			//
			// Собираются списки ссылок на важные объекты каждого типа
			// для последующей их вставки в таблицу.
			//
			// Также необходимо проверить какой объект является корневым объектом дерева.
			// Если orgUnit - то он удаляется и заменяется объектом Position.
			// Перечисленные действия необходимы ввиду невозможности визуализации
			// всех мыслимых структур на экране.
			//
			if (!PrepareSapObjectTree(xmlString, log))
				return false;
			return true;
			}

		/// <summary>
		/// Builds the output table. Chart 0 is written as is. Every later chart is hung into the
		/// rows written before it, where it shares a person, or failing that a position or org unit
		/// behind a fake person. A chart with no match is only logged.
		/// </summary>
		private DataTable ProcessPrepareDataTable(CImportLog log)
			{
			string strMsg = m_rm.GetString("IDS_PREPARE_DATA_TABLE");
			WriteLogStr(strMsg, ELogMessage.Info);
			log.Write(strMsg, ELogSeverity.Info);
			//
			// Заносим многоуровневую структуру в плоскую таблицу 
			//
			UnionAdditionalFields(0);
			// Only chart 0's key descriptions, after the union with all other charts, define the
			// key columns. MakeDataTable therefore has to run after this union.
			m_FirstXmlKeyDescription.Add(m_arrOneChartTree[0].m_KeyDescription);

			MakeDataTable();

			ArrayList arrOrphanCharts = new ArrayList();
			// добавляем данные из дерева объектов Sap в DataTable
			for (m_nCurrChartTree = 0; m_nCurrChartTree < m_arrOneChartTree.Length; m_nCurrChartTree++)
				{
				// нулевой массив идёт без соединения
				if (m_nCurrChartTree == 0)
					{
					AddSapTreeToTable(m_arrOneChartTree[0].m_treeSapObject, 0, 0, log);
					}
				else
					{
					// Создадим общую таблицу
					SapPerson sPersonDuplicated = null;
					ArrayList arrDuplicated = new ArrayList();
					ArrayList arrDuplicatedNodes = new ArrayList();

					int i;

					// Самый простой вариант изъятия связи
					for (i = m_nCurrChartTree - 1; i >= 0; i--)
						{
						if (arrOrphanCharts.Contains(i))
							continue;

						// The first try matches this chart's root person against anywhere in chart
						// i. On success the whole chart joins at that one row (node marker -1).
						sPersonDuplicated = FindDuplicatedBoxMergeCharts(m_nCurrChartTree, i);
						if (sPersonDuplicated != null)
							{
							arrDuplicated.Add(sPersonDuplicated);
							arrDuplicatedNodes.Add(-1);
							break;
							}

						// Простое условие не обнаружено, значит требуется
						// обнаружить пользователей нижнего уровня
						// (это сделает возможным подвыборку связанных пользователей)
						for (int j = 0; j < m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.NodesCount; j++)
							{
							sPersonDuplicated = FindDuplicatedBoxMergeChartsLevel2(m_nCurrChartTree, i, j);
							if (sPersonDuplicated != null)
								{
								arrDuplicated.Add(sPersonDuplicated);
								arrDuplicatedNodes.Add(j);
								}
							else
								{
								//Результат выборки пустой. Очищаем массив
								arrDuplicated.Clear();
								arrDuplicatedNodes.Clear();
								break;
								}
							}

						//	Удалось обнаружить несколько подвыборок 
						if (arrDuplicatedNodes.Count != 0)
							break;
						}

					// Дерево организации, не имеющее связи ни с одним другим деревом организации
					if (arrDuplicatedNodes.Count == 0)
						{
						arrOrphanCharts.Add(m_nCurrChartTree);
						strMsg = string.Format(m_rm.GetString("IDS_CHART_IS_ORPHAN"), m_nCurrChartTree + 1);
						WriteLogStr(strMsg, ELogMessage.Warning);
						log.Write(strMsg, ELogSeverity.Warning);
						}
					else
						{
						for (int n = 0; n < arrDuplicatedNodes.Count; n++)
							{
							int nArrElem = (int)arrDuplicatedNodes[n];

							// Найденный объект из найденного дерева
							sPersonDuplicated = arrDuplicated[n] as SapPerson;

							// A person below the level cutoff has no row, and what would hang
							// under it lies below the cutoff too.
							if (sPersonDuplicated.TableID < 1)
								continue;

							// Объект добавленный в таблицу
							DataRow rowPerson = m_DataTable.Rows[sPersonDuplicated.TableID - 1];

							// The matched row is overwritten with the root person's columns. Only
							// columns that are still null are filled, so the earlier chart's
							// values win.
							if (nArrElem == -1 && sPersonDuplicated != null)
								{
								if (rowPerson != null)
									{
									SapPerson sPerson1 = m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.rootSapObject as SapPerson;
									if (sPerson1 != null)
										{
										AddSapPersonToTableRow(sPerson1, rowPerson);
										}
									}

								for (int j = 0; j < m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.NodesCount; j++)
									{
									//Дубликаты не видны следовательно идёт расширение всех дочерних узлов
									if (m_maxlevels <= 0 || sPersonDuplicated.ChartLevel < (m_maxlevels -1))
										AddSapTreeToTable(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject[j], sPersonDuplicated.TableID, sPersonDuplicated.ChartLevel + 1, log);
									}
								}
							else if (sPersonDuplicated != null)
								{
								if (rowPerson != null)
									{
									SapPerson sPerson1 = m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject[nArrElem].rootSapObject as SapPerson;
									if (sPerson1 != null)
										{
										AddSapPersonToTableRow(sPerson1, rowPerson);
										// The child person now points at the shared row, so its
										// own subordinates report to that row.
										sPerson1.TableID = sPersonDuplicated.TableID;
										}

									SapPerson sPerson2 = m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject.rootSapObject as SapPerson;

									if (sPerson2 != null)
										{
										// Найденный родительский объект
										SapPerson parentPerson = FindParentPerson(sPersonDuplicated, i);
										if (parentPerson != null && parentPerson.TableID > 0)
											{
											DataRow rowPerson2 = m_DataTable.Rows[parentPerson.TableID - 1];

											if (rowPerson2 != null)
												{
												AddSapPersonToTableRow(sPerson2, rowPerson2);
												sPerson2.TableID = parentPerson.TableID;
												}
											}
										}
									}

								for (int j = 0; j < m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject[nArrElem].NodesCount; j++)
									{
									if (m_maxlevels <= 0 || sPersonDuplicated.ChartLevel < (m_maxlevels - 1))
										AddSapTreeToTable(m_arrOneChartTree[m_nCurrChartTree].m_treeSapObject[n][j], sPersonDuplicated.TableID, sPersonDuplicated.ChartLevel + 1, log);
									}
								}
							}
						}
					}
				}

			//----------------------------------
			m_arrOneChartTree = null;

			WriteHeapMemoryAndForceGarbage(log);

			strMsg = m_rm.GetString("IDS_CONVERT_DATA_TABLE");
			WriteLogStr(strMsg, ELogMessage.Info);
			log.Write(strMsg, ELogSeverity.Info);
			//
			// Заполнение поля _Sap_DotRep для повторяющихся персон
			//
			FillDottedReportColumn();
			//
			// Инициализация поля UniqueKey
			//
			FillUniqueKeyColumn();
			//
			// Сквозное удаление столбцов,не содержащих данных об объектах
			//
			DeleteEmptyColumnsInDataTable();
			//
			// На основе эвристических методов конвертируем столбцы из строкового типа в целочисленный
			//
			ConvertColumnsTypes();
			//
			// Добавление предопределённых столбцов
			//
			AddPredefinedColumns();
			//
			// Возвращаем DataTable
			//
			return m_DataTable;
			}

		/// <summary>
		/// Keys each row by its Person_ID, Position_ID and OrgUnit_ID joined by '/', an empty part
		/// left empty, so that the next import gives the same box the same key.
		/// </summary>
		private void FillUniqueKeyColumn()
			{
			DataColumn dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "UniqueKey";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			foreach (DataRow row in m_DataTable.Rows)
				{
				row[dataColumn] = row["Person_ID"].ToString() + '/' + row["Position_ID"].ToString() + '/' + row["OrgUnit_ID"].ToString();
				}
			}

		/// <summary>
		/// Reads each KeyDescription's Key and Description into the current chart, replacing what
		/// was there before. An entry without one of those child elements will throw at
		/// Current.Value.
		/// </summary>
		private void ProcessKeyDescription(XPathNavigator nav)
			{
			XPathNodeIterator iterKeyDescr = nav.Select("//" + m_sKeyDescription);
			// текщая схема предполагает что данные о ключах 
			// будут находится только в первоначальной схеме XML
			// поэтому не происходит чтение данных о ключах во вложенных объектах
			// Хотя возможно первоначальную очистку (выполняемую ниже) осуществлять 
			// не в этом случае

			if (m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription != null)
				m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription.Clear();
			else
				m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription = new NameValueCollection(16);


			if (iterKeyDescr != null && iterKeyDescr.Count > 0)
				{
				while (iterKeyDescr.MoveNext())
					{
					XPathNodeIterator itNode1 = iterKeyDescr.Current.Select(m_sKey);
					itNode1.MoveNext();
					string strKey = itNode1.Current.Value;
					itNode1 = iterKeyDescr.Current.Select(m_sDescription);
					itNode1.MoveNext();
					string strDescr = itNode1.Current.Value;

					m_arrOneChartTree[m_nCurrChartTree].m_KeyDescription[strKey] = strDescr;
					}
				}
			}


		/// <summary>
		/// Column order matters. The first six columns and the three *_ID columns are never removed
		/// or retyped, because m_CFirstColumnForCheckEmpty and m_nFirstCheckForNumberFormat are set
		/// just after them.
		/// </summary>
		private void MakeDataTable()
			{
			// формирование структуры таблицы со всеми необходимыми столбцами

			m_DataTable = new DataTable("SAPTable");

			// первым столбцом для идентификации строки таблицы по PK 
			// является "порядковый номер строки"
			DataColumn dataColumn = new DataColumn();
			dataColumn.DataType = typeof(long);
			dataColumn.AllowDBNull = false;
			dataColumn.ColumnName = "_Sap_Position";
			dataColumn.Caption = dataColumn.ColumnName;
			dataColumn.AutoIncrement = true;
			dataColumn.AutoIncrementSeed = 1;
			dataColumn.AutoIncrementStep = 1;
			dataColumn.Unique = true;
			m_DataTable.Columns.Add(dataColumn);

			// вторым столбцом является идентификатор таблицы
			// описывающий организационную единицу боссом которой
			// выступает объект находящийся в текущей строке столбца
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(long);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "_Sap_ReportTo";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(int);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "_Sap_DotRep";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// Имя - подразделения
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "OrgUnit_Name";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// Имя - позиции
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "Position_Name";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// Имя - персоны
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "Person_Name";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// поле в столбце своего типа хранит id объекта Sap (заранее инвентаризованные)
			// которыми предобарзованы объекты SAP в таблице
			foreach (string s in m_Prefixes)
				{
				dataColumn = new DataColumn();
				dataColumn.DataType = typeof(string);
				dataColumn.AllowDBNull = true;
				dataColumn.ColumnName = s + m_strID;
				dataColumn.Caption = dataColumn.ColumnName;
				m_DataTable.Columns.Add(dataColumn);
				}

			m_nFirstCheckForNumberFormat = m_DataTable.Columns.Count;
			m_CFirstColumnForCheckEmpty = m_DataTable.Columns.Count;

			// поле в столбце своего типа хранит тип связи объекта Sap
			foreach (string s in m_Prefixes)
				{
				dataColumn = new DataColumn();
				dataColumn.DataType = typeof(string);
				dataColumn.AllowDBNull = true;
				dataColumn.ColumnName = s + m_strRelation;
				dataColumn.Caption = dataColumn.ColumnName;
				m_DataTable.Columns.Add(dataColumn);
				}

			// для всех типов данных создаются соответствующие столбцы типа DateTime
			foreach (string s in m_Prefixes)
				{
				foreach (string s1 in m_sDateArr)
					{
					dataColumn = new DataColumn();
					dataColumn.DataType = typeof(DateTime);
					dataColumn.AllowDBNull = true;
					dataColumn.ColumnName = s + s1;
					dataColumn.Caption = dataColumn.ColumnName;
					m_DataTable.Columns.Add(dataColumn);
					}
				}

			// для каждого значения ключа и каждого типа SAP объекта заводим соответствующий столбец
			if (m_arrOneChartTree[0].m_KeyDescription != null)
				{
				foreach (string s in m_arrOneChartTree[0].m_KeyDescription.Keys)
					{
					// имя столбца соответствует имени ключа
					// в префиксе указывается к какого типа sap объекту относится занчение в данном столбце

					foreach (string p in m_Prefixes)
						{
						dataColumn = new DataColumn();
						dataColumn.DataType = typeof(string);
						dataColumn.AllowDBNull = true;
						dataColumn.ColumnName = p + s;
						dataColumn.Caption = dataColumn.ColumnName;
						m_DataTable.Columns.Add(dataColumn);
						}
					}
				}

			//
			// Job 
			// 
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "Job_Name";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "Job_ID";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "Job_Relation";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// Cost Center
			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "CostCenter_Name";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "CostCenter_ID";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.AllowDBNull = true;
			dataColumn.ColumnName = "CostCenter_Relation";
			dataColumn.Caption = dataColumn.ColumnName;
			m_DataTable.Columns.Add(dataColumn);

			// для всех типов данных создаются соответствующие столбцы типа DateTime
			foreach (string s in m_PrefixesOnlyJob)
				{
				foreach (string s1 in m_sDateArr)
					{
					dataColumn = new DataColumn();
					dataColumn.DataType = typeof(DateTime);
					dataColumn.AllowDBNull = true;
					dataColumn.ColumnName = s + s1;
					dataColumn.Caption = dataColumn.ColumnName;
					m_DataTable.Columns.Add(dataColumn);
					}
				}

			// для каждого значения ключа и каждого типа SAP объекта заводим соответствующий столбец
			if (m_arrOneChartTree[0].m_KeyDescription != null)
				{
				foreach (string s in m_arrOneChartTree[0].m_KeyDescription.Keys)
					{
					// имя столбца соответствует имени ключа
					// в префиксе указывается к какого типа sap объекту относится занчение в данном столбце

					foreach (string p in m_PrefixesOnlyJob)
						{
						dataColumn = new DataColumn();
						dataColumn.DataType = typeof(string);
						dataColumn.AllowDBNull = true;
						dataColumn.ColumnName = p + s;
						dataColumn.Caption = dataColumn.ColumnName;
						m_DataTable.Columns.Add(dataColumn);
						}
					}
				}

			// Setting the key on the autoincrement column lets Rows.Contains and Rows.Find look up
			// rows by TableID.
			m_DataTable.PrimaryKey = new DataColumn[] { m_DataTable.Columns["_Sap_Position"] };
			}

		protected void DumpTable(DataTable dataTable)
			{
			if (dataTable != null)
				{
				// Выводим Captions колонок
				System.Diagnostics.Trace.WriteLine("Captions:");
				foreach (DataColumn column in dataTable.Columns)
					System.Diagnostics.Trace.Write(string.Format("{0} |", column.Caption));

				// Выводим имена колонок
				System.Diagnostics.Trace.WriteLine("\nColumnNames:");
				foreach (DataColumn column in dataTable.Columns)
					System.Diagnostics.Trace.Write(string.Format("{0} |", column.ColumnName));

				// Выводим строки таблицы
				System.Diagnostics.Trace.WriteLine("\nRows");
				foreach (DataRow row in dataTable.Rows)
					{
					foreach (DataColumn column in dataTable.Columns)
						System.Diagnostics.Trace.Write(string.Format("{0} |", row[column.ColumnName].ToString()));
					System.Diagnostics.Trace.WriteLine("");
					}
				}
			else
				System.Diagnostics.Trace.WriteLine("Dumping DataTable: is empty");
			}

		private DataTable GetKeyDescriptions()
			{
			DataTable table = new DataTable("KeyDescriptions");

			DataColumn dataColumn;
			DataRow dataRow;

			string strKey = m_sKey;
			string strDescr = m_sDescription;

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.ColumnName = strKey;
			dataColumn.Caption = dataColumn.ColumnName;
			table.Columns.Add(dataColumn);

			dataColumn = new DataColumn();
			dataColumn.DataType = typeof(string);
			dataColumn.ColumnName = strDescr;
			dataColumn.Caption = dataColumn.ColumnName;
			table.Columns.Add(dataColumn);

			if (m_FirstXmlKeyDescription != null)
				{
				foreach (string s in m_FirstXmlKeyDescription.Keys)
					{
					dataRow = table.NewRow();
					dataRow[strKey] = s;
					dataRow[strDescr] = m_FirstXmlKeyDescription[s];
					table.Rows.Add(dataRow);
					}
				}

			return table;
			}

		/// <summary>
		/// Columns are scanned from the end so that RemoveAt does not shift the indexes still to be
		/// checked.
		/// </summary>
		private void DeleteEmptyColumnsInDataTable()
			{
			if (m_CFirstColumnForCheckEmpty != -1)
				{
				// Удаление пустых столбцов
				DataColumnCollection columns = m_DataTable.Columns;

				// Удаляем пустые столбцы
				for (int i = columns.Count - 1; i >= m_CFirstColumnForCheckEmpty; i--)
					{
					bool bCanBeDeleted = true;

					foreach (DataRow row in m_DataTable.Rows)
						{
						if (!row.IsNull(i))
							{
							bCanBeDeleted = false;
							break;
							}
						}

					if (bCanBeDeleted)
						columns.RemoveAt(i);
					}

				m_DataTable.AcceptChanges();
				}
			}

		/// <summary>
		/// A string column becomes int only when every non-empty value parses as an integer and
		/// none starts with '0'. Leading zeros such as "00012345" stay strings so they are not
		/// lost.
		/// </summary>
		private bool CheckNeedConvertToNumberType(int nColumn)
			{
			if (m_DataTable.Columns[nColumn].DataType != typeof(string))
				return false;

			try
				{
				for (int i = 0; i < m_DataTable.Rows.Count; i++)
					{
					if (m_DataTable.Rows[i][nColumn] != null)
						{
						string s = m_DataTable.Rows[i][nColumn] as string;
						if (s != null && s != string.Empty)
							{
							// int.Parse is used only as a test; any parse error or overflow is
							// caught and means no conversion.
							int.Parse(s, NumberStyles.Integer);
							if (s[0] == '0')
								return false;
							}
						}
					}
				}
			catch (Exception)
				{
				return false;
				}

			return true;
			}

		private void ConvertColumnsTypes()
			{
			int nColumns = m_DataTable.Columns.Count;
			bool bNeedRebuildTable = false;

			bool[] arrBool = new bool[nColumns];

			int i;
			for (i = 0; i < nColumns; i++)
				{
				arrBool[i] = false;
				}

			for (i = m_nFirstCheckForNumberFormat; i < nColumns; i++)
				{
				if (CheckNeedConvertToNumberType(i))
					{
					bNeedRebuildTable = true;

					arrBool[i] = true;
					}
				}

			if (!bNeedRebuildTable)
				return;

			// Clone copies the schema but no rows, so each column's type can be changed before any
			// data is added.
			DataTable dataTableNew = m_DataTable.Clone();

			for (i = m_nFirstCheckForNumberFormat; i < nColumns; i++)
				{
				if (arrBool[i])
					{
					dataTableNew.Columns[i].DataType = typeof(int);
					}
				}

			while (m_DataTable.Rows.Count > 0)
				{
				DataRow rowOld = m_DataTable.Rows[0];
				DataRow rowNew = dataTableNew.NewRow();
				for (i = 0; i < nColumns; i++)
					{
					if (arrBool[i])
						{
						// строковые типы данных конвертируем в целочисленные там где это возможно
						string sVal = rowOld[i] as string;
						if (sVal != null && sVal != string.Empty)
							{
							rowNew[i] = int.Parse(sVal);
							}
						}
					else
						rowNew[i] = rowOld[i];
					}

				dataTableNew.Rows.Add(rowNew);
				// Each row is removed as soon as it is copied, so the old table shrinks while the
				// new one grows and index 0 is always the next row.
				m_DataTable.Rows.Remove(rowOld);
				}

			m_DataTable = dataTableNew;
			}

		/// <summary>
		/// The settings string lists XML sources separated by '*'. Example: "a.xml * b.xml" gives
		/// two entries. An empty entry, such as one from a trailing '*', fails the whole import.
		/// </summary>
		protected bool ParseXmlFilesString(string sXmlFilesString, out string[] arrXmlFilesNames)
			{
			string[] xmlFiles = sXmlFilesString.Split('*');
			int nCount = xmlFiles.Length;
			if (nCount == 0)
				{
				arrXmlFilesNames = xmlFiles;
				return false;
				}

			int i;
			for (i = 0; i < nCount; i++)
				xmlFiles[i] = xmlFiles[i].Trim();

			for (i = 0; i < nCount; i++)
				if (xmlFiles[i] == string.Empty)
					{
					arrXmlFilesNames = xmlFiles;
					return false;
					}

			arrXmlFilesNames = xmlFiles;
			return true;
			}

		private void WriteHeapMemoryToLogs(CImportLog log)
			{
			string strMsg = string.Format(m_rm.GetString("IDS_HEAP_MEMORY"), GC.GetTotalMemory(false));
			log.Write(strMsg, ELogSeverity.Debug);
			WriteLogStr(strMsg, ELogMessage.Info);
			}

		private void ForceGarbageCollection(CImportLog log)
			{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			}

		private void WriteHeapMemoryAndForceGarbage(CImportLog log)
			{
			WriteHeapMemoryToLogs(log);
			ForceGarbageCollection(log);
			WriteHeapMemoryToLogs(log);
			}

		/// <summary>
		/// Removes from chart nChartFrom every key whose description is missing in the other chart
		/// or differs from it. Each removal is logged.
		/// </summary>
		private void ExcludeUnnecessaryFields(int nChartFrom, int nChartCompareWith, CImportLog log)
			{
			StringCollection arrFieldsNeedExcluded = new StringCollection();
			foreach (string s in m_arrOneChartTree[nChartFrom].m_KeyDescription)
				{
				if (m_arrOneChartTree[nChartCompareWith].m_KeyDescription.Get(s) == null ||
					m_arrOneChartTree[nChartFrom].m_KeyDescription[s] != m_arrOneChartTree[nChartCompareWith].m_KeyDescription[s])
					{
					arrFieldsNeedExcluded.Add(s);
					}
				}

			foreach (string s in arrFieldsNeedExcluded)
				{
				string sMsg = string.Format("Abbreviation Descriptions from Chart {0}: \nKey={1}, Description={2} \nnot present in chart {3}. \nExcluded from resulting chart", nChartFrom + 1, s, m_arrOneChartTree[nChartFrom].m_KeyDescription[s], nChartCompareWith + 1);
				log.Write(sMsg, ELogSeverity.Warning);
				WriteLogStr(sMsg, ELogMessage.Warning);

				m_arrOneChartTree[nChartFrom].m_KeyDescription.Remove(s);
				}
			}

		/// <summary>
		/// IntersectAdditionalFields
		/// устраняет атрибуты, не являющиеся общими для всех AdditionalData каждой из проимпортированных 
		/// структур Organization Entity
		/// </summary>
		private void IntersectAdditionalFields(CImportLog log)
			{
			if (m_arrOneChartTree.Length > 1)
				{
				for (int i = 1; i < m_arrOneChartTree.Length; i++)
					{
					ExcludeUnnecessaryFields(0, i, log);
					ExcludeUnnecessaryFields(i, 0, log);
					}
				}
			}

		/// <summary>
		/// AddAdditionalFields
		/// Функция добавляющая строки соответствующие AdditionalTag дерева, находящегося по индексу nChartFrom
		/// в соответствующую коллекцию дерева находящегося по индексу nChartTo
		/// </summary>
		private void AddAdditionalFields(int nChartFrom, int nChartTo)
			{
			foreach (string s in m_arrOneChartTree[nChartFrom].m_KeyDescription)
				{
				if (m_arrOneChartTree[nChartTo].m_KeyDescription.Get(s) == null)
					{
					m_arrOneChartTree[nChartTo].m_KeyDescription.Add(s, m_arrOneChartTree[nChartFrom].m_KeyDescription[s]);
					}
				}
			}

		/// <summary>
		/// UnionAdditionalFields
		/// Функция добавляющая структуре по индексу nChartTo атрибуты всех остальных структур
		/// </summary>
		private void UnionAdditionalFields(int nChartTo)
			{
			for (int i = 0; i < m_arrOneChartTree.Length; i++)
				{
				if (i != nChartTo)
					AddAdditionalFields(i, nChartTo);
				}
			}

		/// <summary>
		/// CheckForDuplicate
		/// Функция проверки двух переданных в неё объектов на совпадение ID и имени
		/// </summary>
		private bool CheckForDuplicate(SapObject sObjectFrom, NameValueCollection keyDescrFrom, SapObject sObjectTo, NameValueCollection keyDescrTo)
			{
			if (sObjectFrom.StrID != sObjectTo.StrID)
				return false;

			// Names are compared without case, but ids must match exactly. A null Name would throw
			// here.
			if (sObjectFrom.Name.ToLower() != sObjectTo.Name.ToLower())
				return false;

			return true;
			}

		/// <summary>
		/// Searches the leaves of the first chart for a person equal to sPerson in both directions.
		/// Inner nodes are not checked themselves, only their leaves.
		/// </summary>
		private SapPerson CheckForDuplicate(TreeSapObject treeFromFirstChart, NameValueCollection keyDescrFirstChart, SapPerson sPerson, NameValueCollection keyDescr)
			{
			if (treeFromFirstChart.NodesCount == 0)
				{
				SapPerson sPersonTmp = treeFromFirstChart.rootSapObject as SapPerson;
				if (sPersonTmp == null)
					return null;

				if (!CheckForDuplicate(sPersonTmp, keyDescrFirstChart, sPerson, keyDescr))
					return null;

				// Второе условие определяет, что параметры совпадают не только для sPersonTmp == sPerson
				// но и для sPerson == sPersonTmp
				if (!CheckForDuplicate(sPerson, keyDescr, sPersonTmp, keyDescrFirstChart))
					return null;

				return sPersonTmp;
				}
			else
				{
				for (int i = 0; i < treeFromFirstChart.NodesCount; i++)
					{
					SapPerson sPersonDuplicated = CheckForDuplicate(treeFromFirstChart[i], keyDescrFirstChart, sPerson, keyDescr);
					if (sPersonDuplicated != null)
						return sPersonDuplicated;
					}
				}

			return null;
			}

		/// <summary>
		/// Помощник для объединения деревьев
		/// </summary>
		private SapPerson FindDuplicateBoxHelper(int nChartFrom, SapPerson sPersonFrom, int nChartTo, TreeSapObject treeObjectTo)
			{
			NameValueCollection keyDescrFrom = m_arrOneChartTree[nChartFrom].m_KeyDescription;
			NameValueCollection keyDescrTo = m_arrOneChartTree[nChartTo].m_KeyDescription;

			if (treeObjectTo.NodesCount == 0)
				{
				SapPerson sPersonTmp = treeObjectTo.rootSapObject as SapPerson;
				if (sPersonTmp == null)
					return null;

				// Поиск совпадения sPersonFrom с первым sPersonTmp из ветки  
				// Проверка Person
				if (CheckForDuplicate(sPersonTmp, keyDescrTo, sPersonFrom, keyDescrFrom))
					{
					// Второе условие определяет, что параметры совпадают не только для sPersonTmp == sPerson
					// но и для sPerson == sPersonTmp
					if (CheckForDuplicate(sPersonFrom, keyDescrFrom, sPersonTmp, keyDescrTo))
						return sPersonTmp;
					}
				else
					{
					// если текущий объект fake, то производится поиск
					// совпадения sPersonFrom с позицией объекта sPersonTmp
					// основывающийся на следующих принципах
					// если sPersonFrom.ref == ppp  В то время как sPersonTmp fake = true мы получаем 
					// объект позиции из отображения  m_arrOneChartTree[nChartFrom].m_PositionHash 
					// соответствующий строковому ключу ppp и сравниваем его KeyDescr с соответствующим ему массивом из ветви от куда производся поиск
					// по аналогии проверяется соответствие объекта организации
					// в случае если объекты оказываются одинаковыми - выполняется соответствующее отображение в DataTable
					if (sPersonTmp.Fake)
						{
						SapPosition sPositionFrom = m_arrOneChartTree[nChartFrom].m_PositionHash[sPersonFrom.RefPositionString] as SapPosition;
						if (sPositionFrom == null)
							return null;

						SapPosition sPositionTmp = m_arrOneChartTree[nChartTo].m_PositionHash[sPersonTmp.RefPositionString] as SapPosition;
						if (sPositionTmp == null)
							return null;

						// Поиск совпадения sPositionFrom с первым sPositionTmp из ветки 
						// Проверка Position + 
						if (CheckForDuplicate(sPositionTmp, keyDescrTo, sPositionFrom, keyDescrFrom))
							{
							// Второе условие определяет, что параметры совпадают не только для sPersonTmp == sPerson
							// но и для sPerson == sPersonTmp
							if (CheckForDuplicate(sPositionFrom, keyDescrFrom, sPositionTmp, keyDescrTo))
								return sPersonTmp;
							}
						else
							{
							if (sPositionTmp.Fake)
								{
								SapOrgUnit sOrgUnitFrom = m_arrOneChartTree[nChartFrom].m_OrgUnitHash[sPositionFrom.RefObjectString] as SapOrgUnit;
								if (sOrgUnitFrom == null)
									return null;

								SapOrgUnit sOrgUnitTmp = m_arrOneChartTree[nChartTo].m_OrgUnitHash[sPositionTmp.RefObjectString] as SapOrgUnit;
								if (sOrgUnitTmp == null)
									return null;

								// Поиск совпадения sOrgUnitFrom с первым sOrgUnitTmp из ветки 
								// Проверка OrgUnit
								if (CheckForDuplicate(sOrgUnitTmp, keyDescrTo, sOrgUnitFrom, keyDescrFrom))
									{
									// Второе условие определяет, что параметры совпадают не только для sPersonTmp == sPerson
									// но и для sPerson == sPersonTmp
									if (CheckForDuplicate(sOrgUnitFrom, keyDescrFrom, sOrgUnitTmp, keyDescrTo))
										return sPersonTmp;
									}
								}
							}
						}
					}

				return null;
				}
			else
				{
				for (int i = 0; i < treeObjectTo.NodesCount; i++)
					{
					SapPerson sPersonDuplicated = FindDuplicateBoxHelper(nChartFrom, sPersonFrom, nChartTo, treeObjectTo[i]);
					if (sPersonDuplicated != null)
						{
						return sPersonDuplicated;
						}
					}
				}

			return null;
			}

		private SapPerson FindDuplicatedBoxMergeCharts(int nChartFrom, int nChartTo)
			{
			SapPerson sPersonFrom1 = m_arrOneChartTree[nChartFrom].m_treeSapObject.rootSapObject as SapPerson;
			if (sPersonFrom1 == null)
				return null;

			return FindDuplicateBoxHelper(nChartFrom, sPersonFrom1, nChartTo, m_arrOneChartTree[nChartTo].m_treeSapObject);
			}

		/// <summary>
		/// Returns the person directly above sPerson in the tree, found by reference rather than by
		/// id, or null when it is the root or absent.
		/// </summary>
		private SapPerson FindParentPerson(SapPerson sPerson, TreeSapObject treeSapObject)
			{
			for (int i = 0; i < treeSapObject.NodesCount; i++)
				{
				SapPerson sPersonThis = treeSapObject[i].rootSapObject as SapPerson;
				if (sPerson == sPersonThis)
					{
					return treeSapObject.rootSapObject as SapPerson;
					}
				}

			for (int i = 0; i < treeSapObject.NodesCount; i++)
				{
				SapPerson sPersonDuplicated = FindParentPerson(sPerson, treeSapObject[i]);
				if (sPersonDuplicated != null)
					{
					return sPersonDuplicated;
					}
				}

			return null;
			}

		/// <summary>
		///  FindParentPerson в соответствующем дереве 
		/// </summary>
		private SapPerson FindParentPerson(SapPerson sPerson, int nChart)
			{
			if (nChart >= 0 && nChart < m_arrOneChartTree.Length)
				return FindParentPerson(sPerson, m_arrOneChartTree[nChart].m_treeSapObject);

			return null;
			}

		private SapPerson FindDuplicatedBoxMergeChartsLevel2(int nChartFrom, int nChartTo, int nStartNodeChartFrom)
			{
			//Проверка корректности индексов в функции FindDuplicateBoxHelper
			int nFromCount = m_arrOneChartTree[nChartFrom].m_treeSapObject.NodesCount;
			if (nFromCount >= 1 && nStartNodeChartFrom >= 0 && nStartNodeChartFrom < nFromCount)
				{
				SapPerson sPersonFrom1 = m_arrOneChartTree[nChartFrom].m_treeSapObject[nStartNodeChartFrom].rootSapObject as SapPerson;

				if (sPersonFrom1 != null)
					{
					SapPerson sPersonFind = FindDuplicateBoxHelper(nChartFrom, sPersonFrom1, nChartTo, m_arrOneChartTree[nChartTo].m_treeSapObject);
					if (sPersonFind != null)
						{
						return sPersonFind;
						}
					}
				}

			return null;
			}

		private void WriteDataTableInfoToLog(DataTable dt, CImportLog log)
			{
			string strMsg = m_rm.GetString("IDS_DUMPING_DATA_TABLE");
			WriteLogStr(strMsg, ELogMessage.Info);

			log.Write(strMsg, ELogSeverity.Info);

			string strMsgRec = m_rm.GetString("IDS_COUNT_RECORDS");
			strMsg = string.Format(strMsgRec, dt.Rows.Count);
			WriteLogStr(strMsg, ELogMessage.Info);
			log.Write(strMsg, ELogSeverity.Info);

			string strMsgCol = m_rm.GetString("IDS_COUNT_COLUMNS");
			strMsg = string.Format(strMsgCol, dt.Columns.Count);
			WriteLogStr(strMsg, ELogMessage.Info);
			log.Write(strMsg, ELogSeverity.Info);

			foreach (DataColumn dc in dt.Columns)
				{
				WriteLogStr(dc.ColumnName, ELogMessage.Info);
				log.Write(dc.ColumnName, ELogSeverity.Info);
				}
			}

		/// <summary>
		/// The position-hierarchy variant of DeleteDuplicatesAndSetHashes. Every repeated position
		/// is kept under a _DuplPos key, whatever its relation. Org units, jobs and cost centres
		/// stay in the tree for PH_ProcessOrgUnitTree.
		/// </summary>
		private void PH_DeleteDuplicatesAndSetHashes(TreeSapObject tTree)
			{
			// проход по всем объектам типа TreeSapObject значения tag которых - идентичны, а именно:
			//
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				bool bDeleted = false;	// признак того что элемент был затем удален 

				SapObject sapObject = tTree[i].rootSapObject;
				if (sapObject == null)
					return;

				SapObject treeFindObj = null;

				ESapObjectType ESapType = sapObject.GetSapObjectType();
				switch (ESapType)
					{
					case ESapObjectType.eOrgUnit:
						{
						if (!m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.Contains(sapObject.StrID))
							m_arrOneChartTree[m_nCurrChartTree].m_OrgUnitHash.Add(sapObject.StrID, sapObject);
						}
						break;
					case ESapObjectType.ePosition:
						{
						bool bNeedDeleteNode = false;
						string strNewElem = sapObject.StrID;
						int t = 0;
						while (FindSapObjectInTree(ESapType, strNewElem, out treeFindObj))
							{
							t++;
							if (t > 100)
								{
								bNeedDeleteNode = true;
								break;
								}

							// В случае если найден повтор, то ищется новый не занятый ключ
							strNewElem += m_sDuplPos;
							}

						if (bNeedDeleteNode)
							{
							tTree.DeleteNode(i);
							i--;
							bDeleted = true;
							}
						else
							{
							sapObject.StrID = strNewElem;
							m_arrOneChartTree[m_nCurrChartTree].m_PositionHash.Add(strNewElem, sapObject);
							}

						}
						break;
					case ESapObjectType.ePerson:
						{
						SapPerson sPerson = sapObject as SapPerson;
						if (FindSapObjectInTree(ESapType, sapObject.StrID, out treeFindObj))
							sPerson.Duplicated = true;
						else
							m_arrOneChartTree[m_nCurrChartTree].m_PersonHash.Add(sapObject.StrID, sapObject);
						}
						break;

					case ESapObjectType.eJob:
						{
						if (!m_arrOneChartTree[m_nCurrChartTree].m_JobHash.Contains(sapObject.StrID))
							m_arrOneChartTree[m_nCurrChartTree].m_JobHash.Add(sapObject.StrID, sapObject);
						}
						break;

					case ESapObjectType.eCostCenter:
						{
						if (!m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.Contains(sapObject.StrID))
							m_arrOneChartTree[m_nCurrChartTree].m_CostCenterHash.Add(sapObject.StrID, sapObject);
						}
						break;
					default:
						break;
					}

				// продолжение рекурсии для дочерних объектов элемента если элемент не был удалён
				if (!bDeleted)
					{
					PH_DeleteDuplicatesAndSetHashes(tTree[i]);
					}
				}
			}

		/// <summary>
		/// For a position hierarchy: takes the org unit, job and cost centre children off each
		/// position and keeps them as references. Only child positions are recursed into.
		/// </summary>
		private void PH_ProcessOrgUnitTree(TreeSapObject tTree, CImportLog log)
			{
			// In table relations - type_OrgUnit ==> type_Position ==> type_Person.
			// Relation b012 specifies Chief
			if (tTree.rootSapObject.GetSapObjectType() == ESapObjectType.ePosition)
				{
				// Для текущих объект Position должен существовать только один непосредственный потомок:
				// отношения связи
				//Анализ не обязательно завершить для всех потомков, а следует просто завершить 
				//полученный массив ссылок в чётном случае или пустой ссылкой
				SapPosition sPosition = tTree.rootSapObject as SapPosition;
				for (int i = 0; i < tTree.NodesCount; i++)
					{
					switch (tTree[i].rootSapObject.GetSapObjectType())
						{
						case ESapObjectType.ePosition:
							PH_ProcessOrgUnitTree(tTree[i], log);
							break;
						case ESapObjectType.eOrgUnit:
							{
							// Only the first org unit under a position is linked. Later ones are
							// logged and dropped, together with their children.
							if (tTree.rootSapObject.RefObjectString != string.Empty)
								{
								string strMsg = string.Format(m_rm.GetString("IDS_POSITION_MORE_ORGUNITS"), tTree.rootSapObject.StrID);
								log.Write(strMsg, ELogSeverity.Warning);
								}
							else
								{
								SetRefObjectString(sPosition, tTree[i].rootSapObject.StrID);
								//Обработка дочерних элементов
								for (int j = 0; j < tTree[i].NodesCount; j++)
									{
									SapObject sapTree = tTree[i][j].rootSapObject;
									if (sapTree.GetSapObjectType() == ESapObjectType.eJob)
										{
										sPosition.RefJobString = sapTree.StrID;
										}
									else if (sapTree.GetSapObjectType() == ESapObjectType.eCostCenter)
										{
										sPosition.RefCostCenterString = sapTree.StrID;
										}
									else
										{
										// Если встретился тип SapType отличный от Job или CostCenter
										// - то отбросить её
										// может оказаться undefrel
										string msg = string.Format(m_rm.GetString("IDS_ORGUNIT_CHILD_FORBIDDEN_TYPE"), tTree[i][j].rootSapObject.StrID);
										log.Write(msg, ELogSeverity.Warning);
										}
									}
								}

							//Удаляется дочерний элемент (первоначальный отбрасывается)
							tTree.DeleteNode(i);
							i--;
							}
							break;
						case ESapObjectType.eCostCenter:
							{
							sPosition.RefCostCenterString = tTree[i].rootSapObject.StrID;
							//Удаляется дочерний элемент (первоначальный отбрасывается)
							tTree.DeleteNode(i);
							i--;
							break;
							}
						case ESapObjectType.eJob:
							{
							sPosition.RefJobString = tTree[i].rootSapObject.StrID;
							//Удаляется дочерний элемент (первоначальный отбрасывается)
							tTree.DeleteNode(i);
							i--;
							break;
							}
						default:
							// All other types here:
							break;
						}
					}
				}
			}

		/// <summary>
		/// Promotes the first person child of each position to be the node's root. Any further
		/// persons become that person's siblings.
		/// </summary>
		private void PH_ProcessPositionTree(TreeSapObject tTree)
			{
			// если корневой объект position
			if (tTree.rootSapObject.GetSapObjectType() == ESapObjectType.ePosition)
				{
				// проверить все дочерние узлы на наличие объектов типа Person
				// в корень поднимается первый найденный
				bool bPersonFound = false;
				int nIndex = -1;
				for (int i = 0; i < tTree.NodesCount; i++)
					{
					if (tTree[i].rootSapObject.GetSapObjectType() == ESapObjectType.ePerson)
						{
						if (!bPersonFound)
							{
							nIndex = i;
							bPersonFound = true;
							}
						else
							{
							break;
							}
						}
					}

				if (bPersonFound)
					{
					// удаление Position Tree Chief из соответствующего массива подчиненных объектов
					TreeSapObject t1 = tTree.DeleteNode(nIndex);
					SapPerson sPerson = t1.rootSapObject as SapPerson;
					if (sPerson != null)
						{
						// в Person задать RefPositionString тесульший StrID
						SetRefPositionString(sPerson, tTree.rootSapObject.StrID);

						// Сделать корневым удалённый от потомка объект типа TreeSapObject
						tTree.rootSapObject = t1.rootSapObject;

						// добавление освободившихся дочерних объектов к родительскому узлу
						tTree.AddNodesToNodes(t1);
						}
					}
				else
					{
					// Если Position Tree Chief корневой объект отсутствует
					// создать fake объект Person типа SapPerson
					SapPerson sPerson = CreateFakePerson();
					// Задать сылку на объект оранизации StrID
					sPerson.RefPositionString = tTree.rootSapObject.StrID;
					tTree.rootSapObject = sPerson;
					}
				}

			// Вызвать функцию обработки дочерних узлов 
			for (int i = 0; i < tTree.NodesCount; i++)
				{
				PH_ProcessPositionTree(tTree[i]);
				}
			}

		/// <summary>
		/// The input is pairs in parentheses, such as "(B012,A$$$)(B012,b012)". The map goes from
		/// the right value to the left, so A$$$ and b012 are then treated as B012. Malformed pairs
		/// are skipped.
		/// </summary>
		protected void ParseRelationSubst(IDictionary settings)
			{
			// визарду может не передаваться значение Relationship Substitution 
			if (settings.Contains("Relationship Substitution"))
				{
				string str = settings["Relationship Substitution"].ToString();

				// Обработка subst-строки
				string[] arr1 = str.Split(new char[] { '(', ')' });

				if (arr1 == null || arr1.Length == 0)
					{
					return;
					}

				foreach (string s in arr1)
					{
					try
						{
						// s - строка между скобками
						// sl - подстрока до запятой
						// sr - подстрока после запятой
						int nSepPos = s.IndexOf(',');

						if (nSepPos <= 0)
							continue;

						string sl = s.Substring(0, nSepPos);
						sl = sl.Trim();
						string sr = s.Substring(nSepPos + 1);
						sr = sr.Trim();

						if (sl == string.Empty || sr == string.Empty)
							continue;

						// sl -> sr
						m_RelationSubst.Add(sr, sl);
						}
					catch
						{
						// ловим все exceptions в случае некорректного ввода subst-строки 
						}
					}
				}
			}

		/// <summary>
		/// Each comma-separated name must start with one of the object prefixes, such as "Person_"
		/// or "Job_". Any other name fails the import. Empty entries are allowed and later skipped.
		/// </summary>
		protected bool ParseUndefRels(IDictionary settings, CImportLog log)
			{
			if (settings.Contains("Undefined Relationships"))
				{
				m_arrUndefRels = settings["Undefined Relationships"].ToString().Split(new char[] { ',' });

				// Обрезка начало — конец строки
				for (int i = 0; i < m_arrUndefRels.Length; i++)
					{
					m_arrUndefRels[i] = m_arrUndefRels[i].Trim();
					}

				// Проверка correctness
				foreach (string s in m_arrUndefRels)
					{
					if (s != string.Empty)
						{
						bool bPrefixCorrect = false;
						foreach (string pref in m_PrefixesWithJob)
							{
							if (s.StartsWith(pref))
								{
								bPrefixCorrect = true;
								break;
								}
							}
						if (!bPrefixCorrect)
							{
							log.Write(m_rm.GetString("IDS_UNDEF_RELATIONSHIPS_OBJECTS"), ELogSeverity.Error);
							return false;
							}
						}
					}
				}

			return true;
			}

		/// <summary>
		/// Adds a string column for each undefined relation name that is not already a column,
		/// compared without regard to case. Since this runs last, these columns survive even when
		/// empty.
		/// </summary>
		protected void AddPredefinedColumns()
			{
			foreach (string s in m_arrUndefRels)
				{
				if (s == string.Empty)
					continue;

				bool bAdd = true;
				foreach (DataColumn dc in m_DataTable.Columns)
					{
					if (string.Compare(dc.ColumnName, s, true) == 0)
					// Найден столбец в undefined — не добавлять
						{
						bAdd = false;
						break;
						}
					}

				// Добавляем новый столбец в таблицу
				if (bAdd)
					{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = typeof(string);
					dataColumn.AllowDBNull = true;
					dataColumn.ColumnName = s;
					dataColumn.Caption = dataColumn.ColumnName;
					m_DataTable.Columns.Add(dataColumn);
					}
				}

			m_DataTable.AcceptChanges();
			}

		public abstract class SapObject
			{
			protected string m_StrID = string.Empty;
			protected NameValueCollection m_DataHash = new NameValueCollection();
			protected string m_RelationString = string.Empty;
			protected string m_sName = string.Empty;
			protected string m_sRefObjectString = string.Empty;
			protected Hashtable m_DateDataHash = new Hashtable();

			public SapObject(string _StrID, string _sRelationString, string _sName)
				{
				m_StrID = _StrID;
				m_RelationString = _sRelationString;
				m_sName = _sName;
				}

			public abstract ESapObjectType GetSapObjectType();

			public abstract bool IsFake();

			public string StrID
				{
				get { return m_StrID; }
				set { m_StrID = value; }
				}

			public string RelationString
				{
				get { return m_RelationString; }
				set { m_RelationString = value; }
				}

			public string Name
				{
				get { return m_sName; }
				}

			public string RefObjectString
				{
				get { return m_sRefObjectString; }
				set { m_sRefObjectString = value; }
				}

			/// <summary>
			/// Only the first value for a key is kept, so a later AdditionalData entry with the
			/// same key is ignored.
			/// </summary>
			public void AddData(string StrKey, string StrValue)
				{
				if (m_DataHash[StrKey] == null)
					m_DataHash.Add(StrKey, StrValue);
				}

			public void AddDateData(string StrKey, DateTime dt)
				{
				if (m_DateDataHash[StrKey] == null)
					m_DateDataHash.Add(StrKey, dt);
				}

			public NameValueCollection DataHash
				{
				get { return m_DataHash; }
				}

			public Hashtable DateDataHash
				{
				get { return m_DateDataHash; }
				}
			}

		private class SapOrgUnit : SapObject
			{
			public SapOrgUnit(string _StrID, string _RelationString, string _sName)
				: base(_StrID, _RelationString, _sName)
				{
				}

			public override ESapObjectType GetSapObjectType()
				{
				return ESapObjectType.eOrgUnit;
				}

			public override bool IsFake()
				{
				return false;
				}
			}

		/// <summary>
		/// SapPosition derives from SapOrgUnit, and SapPerson from SapPosition. Checks with "as
		/// SapPosition" therefore also match persons, and checks with "as SapOrgUnit" match
		/// positions and persons. Type checks that must be exact use GetSapObjectType or GetType.
		/// </summary>
		private class SapPosition : SapOrgUnit
			{
			private bool m_bFake;
			private string m_sRefPositionString = string.Empty;
			private string m_sRefJobString = string.Empty;
			private string m_sRefCostCenterString = string.Empty;

			public SapPosition(string _StrID, string _RelationString, string _sName)
				: base(_StrID, _RelationString, _sName)
				{
				}

			public string RefPositionString
				{
				get { return m_sRefPositionString; }
				set { m_sRefPositionString = value; }
				}

			public string RefJobString
				{
				get { return m_sRefJobString; }
				set { m_sRefJobString = value; }
				}

			public string RefCostCenterString
				{
				get { return m_sRefCostCenterString; }
				set { m_sRefCostCenterString = value; }
				}

			public bool Fake
				{
				get { return m_bFake; }
				set { m_bFake = value; }
				}

			public override ESapObjectType GetSapObjectType()
				{
				return ESapObjectType.ePosition;
				}

			public override bool IsFake()
				{
				return Fake;
				}
			}

		private class SapJob : SapObject
			{
			public SapJob(string _StrID, string _RelationString, string _sName)
				: base(_StrID, _RelationString, _sName)
				{
				}

			public override ESapObjectType GetSapObjectType()
				{
				return ESapObjectType.eJob;
				}

			public override bool IsFake()
				{
				return false;
				}
			}

		private class SapCostCenter : SapObject
			{
			public SapCostCenter(string _StrID, string _RelationString, string _sName)
				: base(_StrID, _RelationString, _sName)
				{
				}

			public override ESapObjectType GetSapObjectType()
				{
				return ESapObjectType.eCostCenter;
				}

			public override bool IsFake()
				{
				return false;
				}
			}

		private class SapPerson : SapPosition
			{
			private bool m_bDuplicated;
			private bool m_bChief;
			protected int m_TableID = -1;
			protected int m_nChartLevel = -1;

			public SapPerson(string _StrID, string _RelationString, string _sName)
				: base(_StrID, _RelationString, _sName)
				{
				}

			public bool Duplicated
				{
				get { return m_bDuplicated; }
				set { m_bDuplicated = value; }
				}

			public int TableID
				{
				get { return m_TableID; }
				set { m_TableID = value; }
				}

			public int ChartLevel
				{
				get { return m_nChartLevel; }
				set { m_nChartLevel = value; }
				}

			public bool Chief
				{
				get { return m_bChief; }
				set { m_bChief = value; }
				}

			public override ESapObjectType GetSapObjectType()
				{
				return ESapObjectType.ePerson;
				}
			}

		/// <summary>
		/// A node holds one object and an ordered list of child subtrees. Replacing the root object
		/// keeps the children, which is how the reshaping passes turn unit and position nodes into
		/// person nodes.
		/// </summary>
		public class TreeSapObject
			{
			private SapObject m_rootSapObject;
			private ArrayList m_TreeNodesList = new ArrayList();

			public TreeSapObject(SapObject sObject)
				{
				m_rootSapObject = sObject;
				}

			public SapObject rootSapObject
				{
				get { return m_rootSapObject; }
				set { m_rootSapObject = value; }
				}

			public TreeSapObject this[int nNode]
				{
				get { return m_TreeNodesList[nNode] as TreeSapObject; }
				}

			public int NodesCount
				{
				get { return m_TreeNodesList.Count; }
				}

			public void AddNode(SapObject sObject)
				{
				m_TreeNodesList.Add(new TreeSapObject(sObject));
				}

			public void AddNode(TreeSapObject t)
				{
				m_TreeNodesList.Add(t);
				}

			/// <summary>
			/// An index out of range returns null instead of throwing.
			/// </summary>
			public TreeSapObject DeleteNode(int nNode)
				{
				if (nNode < NodesCount && nNode >= 0)
					{
					TreeSapObject tNode = this[nNode];
					m_TreeNodesList.RemoveAt(nNode);
					return tNode;
					}

				return null;
				}

			/// <summary>
			/// The subtrees are appended after the existing children and are shared, not copied.
			/// </summary>
			public void AddNodesToNodes(TreeSapObject t)
				{
				for (int i = 0; i < t.NodesCount; i++)
					{
					AddNode(t[i]);
					}
				}
			}
		}
	}
