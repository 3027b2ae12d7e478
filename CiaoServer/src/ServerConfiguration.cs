/*
 * Holds the server's settings: window behaviour, error reporting by e-mail through an SMTP server
 * with optional login, and whether RSA encryption is allowed and requested. The parameterless
 * constructor fills in defaults. The Serializable attribute lets the whole object be written out
 * and read back by .NET serialization.
 */
using System;

namespace CiaoServer 
{
	/// <summary>
	/// Every private field, Password included, is part of the serialized form.
	/// </summary>
	[Serializable]
	public class ServerConfiguration
	{
		private bool	hideWhenMinimized;
		private bool    reportError;
		private string	eMail;
		private string	smtpServer;
		private bool	useAuthentication;
		private string	userName;
		private string	password;
		private bool	allowRsaEncryption;
		private bool	requestRsaEncryption;
				
		public bool HideWhenMinimized
		{
			get { return hideWhenMinimized; }
			set { hideWhenMinimized = value; }
		}
		public bool ReportError 
		{
			get { return reportError; }
			set { reportError = value; }
		}
		public string EMail 
		{
			get { return eMail; }
			set { eMail = value; }
		}
		public string SmtpServer 
		{
			get { return smtpServer; }
			set { smtpServer = value; }
		}
		public bool UseAuthentication 
		{
			get { return useAuthentication; }
			set { useAuthentication = value; }
		}
		public string UserName 
		{
			get { return userName; }
			set { userName = value; }
		}
		public string Password 
		{
			get { return password; }
			set { password = value; }
		}
		public bool AllowRsaEncryption
		{
			get { return allowRsaEncryption; }
			set { allowRsaEncryption = value; }
		}
		public bool RequestRsaEncryption
		{
			get { return requestRsaEncryption; }
			set { requestRsaEncryption = value; }
		}

		/// <summary>
		/// Strings default to empty rather than null, so readers need no null checks. Both RSA
		/// flags start true and error reporting starts off.
		/// </summary>
		public ServerConfiguration() 
		{
			HideWhenMinimized = true;
			ReportError = false;
			EMail = "";
			SmtpServer = "";
			UseAuthentication = false;
			UserName = "";
			Password = "";
			AllowRsaEncryption = true;
			RequestRsaEncryption = true;
		}
	}
}
