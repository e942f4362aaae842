using System;

namespace SapSupport
{
	/// <summary>
	/// The RFC return structure handed out by SAPProxyForAdapter's methods.
	/// </summary>
	[Serializable]
	public class BAPIRET1
	{
		private string m_type;
		private string m_id;
		private string m_number;
		private string m_message;

		/// <summary>Message type: S, E, W, I or A.</summary>
		public string Type
		{
			get{return m_type;}
			set{m_type = value;}
		}

		/// <summary>Message class.</summary>
		public string Id
		{
			get{return m_id;}
			set{m_id = value;}
		}

		/// <summary>Message number.</summary>
		public string Number
		{
			get{return m_number;}
			set{m_number = value;}
		}

		public string Message
		{
			get{return m_message;}
			set{m_message = value;}
		}
	}
}
