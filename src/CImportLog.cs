using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Xml.Xsl;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;


namespace SapSupport
{
	/// <summary>
	/// A lightweight CLogRecord class.
	/// </summary>
	[Serializable]
	public class CLogRecord
	{
		/// <summary>Text of the record </summary>
		private	string								m_text; 
			/// <summary>Severity of the record </summary>
		private	ELogSeverity					m_type; 			

		/// <summary>
		/// Stored as an XML attribute so that the report stylesheet can read each record's
		/// severity.
		/// </summary>
		[XmlAttribute]
		public ELogSeverity Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		/// <summary>
		/// Left out of serialisation because it is derived. An enum value outside 0 to 5 throws
		/// IndexOutOfRangeException.
		/// </summary>
		[XmlIgnore]
		public string TypeText
		{
			get
			{
				return LogHelper.LogSeverityLabels[ (int)Type ];
			}
		}
		
		[XmlAttribute]
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CLogRecord() 
			: this( null, ELogSeverity.Warning )
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CLogRecord( string txt, ELogSeverity s )
		{
			m_type	= s;
			m_text	= txt;
		}
	}

	/// <summary>
	/// Summary description for CImportLog.
	/// </summary>
	public class CImportLog
	{
		/// <summary>list of LogRecords</summary>
		private ArrayList								m_arrRecords = new ArrayList();

		/// <summary>
		/// Records with Info severity by default.
		/// </summary>
		public void Write( string str )
		{
			Write( str, ELogSeverity.Info );
		}

		public void Write( string str, ELogSeverity s )
		{
			// Records are kept in arrival order and duplicates are allowed.
			m_arrRecords.Add( new CLogRecord( str, s ) );
		}

		/// <summary>
		/// Scans the records. The first one at Error severity or above returns Error at once;
		/// otherwise any Warning gives Warning. An empty log gives Info.
		/// </summary>
		public ELogMessage GetLogResult()
		{
			ELogMessage result = ELogMessage.Info;

			foreach( Object obj in m_arrRecords )
			{
				CLogRecord rec = obj as CLogRecord;
				if ( rec != null )
				{
					// This relies on the enum ordering Error, Fatal and Emergency above Warning.
					if ( rec.Type >= ELogSeverity.Error )
					{
						return ELogMessage.Error;
					}
					else if ( rec.Type == ELogSeverity.Warning )
					{
						result = ELogMessage.Warning;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Serialises the records to XML in memory, then writes the HTML report through the
		/// stylesheet. Any failure is shown to the user in a message box instead of being thrown.
		/// </summary>
		public void Save( string sFileName )
		{
			try
			{
				// XmlSerializer needs a typed array, so the ArrayList is copied into one first.
				XmlSerializer ser	= new XmlSerializer(typeof(CLogRecord[]));
				StringWriter outSW	= new StringWriter();
				CLogRecord[] records = new CLogRecord[ m_arrRecords.Count ];
				for( int i = 0; i < m_arrRecords.Count; i++ )
				{
					records[i] = m_arrRecords[i] as CLogRecord;
				}
				// Serialize CLogRecords to the StringWriter.
				ser.Serialize( outSW, records );
				// Create a StringReader
				StringReader sr	= new StringReader( outSW.ToString() );
				// Cleanup the memory.
				outSW.Close();
				// Create an XmlDocument.
				XmlDocument xmlDoc = new XmlDocument();
				// Load it from the StringReader.
				xmlDoc.Load(sr);
				// Cleanup the memory.
				sr.Close();
				// The output file is created before the stylesheet loads. If the stylesheet is
				// missing, an empty file is left behind; its writer is closed all the same.
				TextWriter tw				= new StreamWriter(sFileName);
				try
				{
					XslTransform xslTransform	= new XslTransform();
					// The stylesheet is resolved relative to the executable's folder, not the current
					// directory.
					string s					= Application.StartupPath + "\\HTMLData\\table.xslt";
					xslTransform.Load(s);
					xslTransform.Transform(xmlDoc, null, tw,null);
				}
				finally
				{
					tw.Close();
				}
			}
			catch( Exception exc )
			{
				// The message text is looked up here only. If the resource cannot be found, this
				// handler throws in turn.
				ResourceManager res_man = new ResourceManager("SapSupport.SapSupport",Assembly.GetExecutingAssembly());
				string sErrorCaption				= res_man.GetString("IDS_ERROR");
				string sError = res_man.GetString("IDS_ERROR_CREATE_LOG");
				string sMsg					= sError + "\n" + exc.Message;
				MessageBox.Show(Form.ActiveForm,sMsg, sErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
