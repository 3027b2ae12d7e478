using System;

namespace CiaoServer
{
	/// <summary>
	/// A plain data holder. No value is checked, so null or empty strings are stored as given.
	/// </summary>
	public class User
	{
		private string		name;
		private string		eMail;
		private string		password;
		private DateTime	registered;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string EMail
		{
			get { return eMail; }
			set { eMail = value; }
		}
		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		public DateTime Registered
		{
			get { return registered; }
			set { registered = value; }
		}

		public User(string name, string eMail, string password, DateTime registered)
		{
			Name = name;
			EMail = eMail;
			Password = password;
			Registered = registered;
		}
	}
}
