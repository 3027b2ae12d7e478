using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CSockets;

namespace CiaoClient
{
	/// <summary>
	/// The client's main window: connects to a Ciao server and shows whether the client is connected.
	/// </summary>
	public class MainClientForm : Form
	{
		private TextBox	hostBox;
		private TextBox	portBox;
		private Button	connectButton;
		private Label	stateLabel;
		private Client	client;

		public MainClientForm()
		{
			Text = "Ciao Client";
			ClientSize = new Size(300, 110);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;

			Controls.Add(new Label { Text = "Server:", Location = new Point(10, 13), AutoSize = true });
			hostBox = new TextBox { Name = "host", Text = "localhost", Location = new Point(60, 10), Width = 140 };
			Controls.Add(hostBox);
			Controls.Add(new Label { Text = "Port:", Location = new Point(205, 13), AutoSize = true });
			portBox = new TextBox { Name = "port", Text = "9000", Location = new Point(240, 10), Width = 50 };
			Controls.Add(portBox);
			connectButton = new Button { Text = "Connect", Location = new Point(10, 45), Width = 280 };
			connectButton.Click += new EventHandler(connectButton_Click);
			Controls.Add(connectButton);
			stateLabel = new Label { Text = "Not connected", Location = new Point(10, 82), AutoSize = true };
			Controls.Add(stateLabel);

			FormClosing += new FormClosingEventHandler(MainClientForm_FormClosing);
		}

		/// <summary>
		/// Tells whether the text is an IP address.
		/// </summary>
		public static bool IsIP(string text)
		{
			IPAddress address;
			// TryParse accepts both IPv4 and IPv6 text.
			return IPAddress.TryParse(text, out address);
		}

		/// <summary>
		/// Resolves a host name to its IPv4 address.
		/// </summary>
		/// <returns>The address, or null when the name can't be resolved</returns>
		public static IPAddress Resolve(string hostName)
		{
			try
			{
				// The first IPv4 address is returned, since Client sockets are InterNetwork only.
				// A name with only IPv6 addresses gives null.
				foreach (IPAddress address in Dns.GetHostAddresses(hostName))
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
						return address;
				}
			}
			catch (SocketException)
			{
			}
			// A SocketException from a failed lookup also ends here with null.
			return null;
		}

		private void connectButton_Click(object sender, EventArgs e)
		{
			// The one button toggles: when connected, it disconnects.
			if (client != null && client.IsConnected)
			{
				client.Disconnect();
				return;
			}

			IPAddress serverAddress = IsIP(hostBox.Text) ? IPAddress.Parse(hostBox.Text) : Resolve(hostBox.Text);
			if (serverAddress == null)
			{
				MessageBox.Show("Could not resolve server host name", "Error");
				return;
			}

			int port;
			// The range is checked here so the Client Port setter does not throw.
			if (!int.TryParse(portBox.Text, out port) || port < 1 || port > 65535)
			{
				MessageBox.Show("Port must be between 1 and 65535.", "Error");
				return;
			}

			// Each attempt builds a new Client with its own PropertyChange subscription.
			client = new Client(serverAddress, port);
			client.PropertyChange += new PropertyChangedEventHandler(client_PropertyChange);
			stateLabel.Text = "Connecting...";
			client.Connect();
		}

		private void client_PropertyChange(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsConnected")
				BeginInvoke(new MethodInvoker(ShowState));
		}

		private void ShowState()
		{
			stateLabel.Text = client.IsConnected ? "Connected" : "Not connected";
			connectButton.Text = client.IsConnected ? "Disconnect" : "Connect";
		}

		private void MainClientForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (client != null)
			{
				// Unsubscribe before Disconnect, so the false state does not BeginInvoke onto a
				// closing form.
				client.PropertyChange -= new PropertyChangedEventHandler(client_PropertyChange);
				client.Disconnect();
			}
		}
	}
}
