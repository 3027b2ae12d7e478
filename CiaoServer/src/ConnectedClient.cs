/*
 * Holds per-connection state for one client of the server: its socket, the user it acts as, and
 * the key strings used for encryption. A new instance starts as an anonymous user with no keys.
 * EncryptedConnection then reports which directions are covered, based on whichever keys have
 * since been set.
 */
using System;
using System.Net.Sockets;

namespace CiaoServer
{
	public enum UserLevel
	{
		Administrator,
		User,
		Anonymous
	}

	public class ConnectedClient
	{
		private Socket	connectedSocket;
		private User	connectedUser;
		/// <summary>
		/// Public RSA key for encryption
		/// </summary>
		private string publicKey;

		/// <summary>
		/// Private RSA key for encryption
		/// </summary>
		private string privateKey;

		/// <summary>
		/// Temporary key used while exchanging keys with the client.
		/// </summary>
		private string tempKey;
		
		public Socket ConnectedSocket
		{
			get	{ return connectedSocket; }
			set	{ connectedSocket = value; }

		}

		public User ConnectedUser
		{
			get { return connectedUser; }
			set { connectedUser = value; }
		}

		public string PublicKey 
		{
			get { return publicKey; }
			set { publicKey = value; }
		}
		public string PrivateKey 
		{
			get { return privateKey; }
			set { privateKey = value; }
		}
		public string TempKey
		{
			get { return tempKey; }
			set { tempKey = value; }
		}
		/// <summary>
		/// The result depends only on which keys are non-null: both set gives "Full", only
		/// PublicKey gives "Server-&gt;Client", only PrivateKey gives "Client-&gt;Server", and
		/// neither gives "None".
		/// </summary>
		public string EncryptedConnection
		{
			get
			{
				if ( this.PublicKey != null && this.PrivateKey != null )
					return "Full";
				else if ( this.PublicKey != null )
					return "Server->Client";
				else if ( this.PrivateKey != null )
					return "Client->Server";
				else
					return "None";
			}
		}

		public ConnectedClient ( Socket client )
		{
			ConnectedSocket		= client;
			// ConnectedUser is therefore non-null right after construction, stamped with the local
			// time at which the connection object was created.
			ConnectedUser		= new User ( "Anonymous", "Anonymous@ciao.server", "", DateTime.Now );
		}
	}
}
