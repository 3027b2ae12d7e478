using System;

namespace CiaoClient
{
	/// <summary>
	/// Serializable so it can be stored in and loaded from conf.xml.
	/// </summary>
	[Serializable]
	public class ClientConfiguration
	{
		private string	reportServer;
		private string	reportPort;

		public string ReportServer
		{
			get { return reportServer; }
			set { reportServer = value; }
		}
		public string ReportPort
		{
			get { return reportPort; }
			set { reportPort = value; }
		}

		public ClientConfiguration()
		{
			ReportServer = "localhost";
			// The port is kept as text. Program converts it with Convert.ToInt32 when a report is
			// sent.
			ReportPort = "9000";
		}
	}
}
