namespace SapSupport
{
	/// <summary>
	/// Summary description for LogHelper.
	/// </summary>
	public class LogHelper
	{		
		/// <summary>
		/// Indexed by the integer value of ELogSeverity, so the order and count here must match
		/// that enum.
		/// </summary>
		public static readonly string[] LogSeverityLabels 	= {"DBG", "INF", "WRN", "ERR", "FLT", "EMG"};
	}
}
