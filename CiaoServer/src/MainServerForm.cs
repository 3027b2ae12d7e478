using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using CiaoStuff;
using CSockets;

namespace CiaoServer
{
	/// <summary>
	/// The server's main window: runs the Ciao server, lists its connected clients and takes their error reports.
	/// </summary>
	public class MainServerForm : Form
	{
		private ServerConfiguration	configuration;
		private Server				server;
		private ListView			clientList;
		private NotifyIcon			notifyIcon;

		public MainServerForm()
		{
			// A null result leads to the default configuration.
			configuration = (ServerConfiguration)Serializer.LoadObject("conf.xml", Serializer.FormatterType.SOAP);
			if (configuration == null)
				configuration = new ServerConfiguration();

			Text = "Ciao Server";
			ClientSize = new Size(400, 250);
			clientList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			clientList.Columns.Add("User", 120);
			clientList.Columns.Add("Address", 150);
			clientList.Columns.Add("Encryption", 120);
			Controls.Add(clientList);
			notifyIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = Text };
			notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);

			// The port is fixed at 9000, the same as the client's default.
			server = new Server(9000, new PacketHandler(HandlePacket));
			server.ClientChange += new ClientEventHandler(server_ClientChange);

			Load += new EventHandler(MainServerForm_Load);
			Resize += new EventHandler(MainServerForm_Resize);
			FormClosed += new FormClosedEventHandler(MainServerForm_FormClosed);
		}

		private void MainServerForm_Load(object sender, EventArgs e)
		{
			// Starting in Load means the window handle exists before ClientChange handlers call
			// BeginInvoke.
			server.Start();
		}

		private void MainServerForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Unsubscribe before Stop, so Stop's Disconnected events do not BeginInvoke onto a
			// closed form.
			server.ClientChange -= new ClientEventHandler(server_ClientChange);
			server.Stop();
			notifyIcon.Dispose();
		}

		private void server_ClientChange(object sender, ClientEventArgs e)
		{
			// ClientChange is raised on socket and thread-pool threads, so the list is changed on
			// the UI thread.
			BeginInvoke(new MethodInvoker(delegate
			{
				if (e.ClientState == ClientEvent.Connected)
				{
					ConnectedClient client = new ConnectedClient(e.ClientSocket);
					ListViewItem row = new ListViewItem(new string[] { client.ConnectedUser.Name, ((IPEndPoint)e.ClientSocket.RemoteEndPoint).Address.ToString(), client.EncryptedConnection });
					row.Tag = client;
					clientList.Items.Add(row);
					return;
				}
				foreach (ListViewItem row in clientList.Items)
				{
					// Rows are matched by socket reference.
					if (((ConnectedClient)row.Tag).ConnectedSocket == e.ClientSocket)
					{
						clientList.Items.Remove(row);
						break;
					}
				}
			}));
		}

		/// <summary>
		/// Saves each error report that a client sends and, when so configured, mails it.
		/// </summary>
		private List<Packet> HandlePacket(Packet NewPacket)
		{
			// Packets whose ObjectBuffer is not an Exception produce no report.
			Exception report = NewPacket.ObjectBuffer as Exception;
			if (report != null)
			{
				string fileName = Report.SaveReport(report);
				if (configuration.ReportError)
					Report.SendReportToMail(fileName, configuration.EMail, configuration.EMail, configuration.SmtpServer,
						configuration.UseAuthentication ? configuration.UserName : null,
						configuration.UseAuthentication ? configuration.Password : null);
			}
			// An empty list sends nothing back. It must not be null, because SendPackets reads
			// Count.
			return new List<Packet>();
		}

		private void MainServerForm_Resize(object sender, EventArgs e)
		{
			// Showing a minimized window resizes it too: only a window that is not yet in the tray hides.
			if (WindowState == FormWindowState.Minimized && configuration.HideWhenMinimized && !notifyIcon.Visible)
			{
				Hide();
				notifyIcon.Visible = true;
			}
		}

		private void notifyIcon_DoubleClick(object sender, EventArgs e)
		{
			// While the icon is still visible, the Resize handler will not hide the window again.
			Show();
			WindowState = FormWindowState.Normal;
			notifyIcon.Visible = false;
		}
	}
}
