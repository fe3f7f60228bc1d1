/*
 * Sends each request as one UDP datagram and waits for one reply datagram, both encoded as UTF-16
 * via Encoding.Unicode. Open asks for the peer address through InputForm and hands a non-empty
 * entry to the base Open.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using RENMENO.WebBox.RPC.Forms;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for UDPConnection.
	/// </summary>
	public class UDPConnection : Connection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UDPConnection()
		{
		}

		public override bool Open()
		{
			string parameter = InputForm.Input("Connect via UDP", "Enter IP-Adress:", _parameter);
			if (parameter != String.Empty) return Open(parameter);
			else return false;
		}

		protected override string PerformRequest(string request)
		{
			int port = 34268;
			string response = String.Empty;
			// Each request opens a new socket bound locally to the same port number it sends to.
			UdpClient udpClient = new UdpClient(port);
			try
			{
				// The target must be a literal IP address; otherwise Parse throws a
				// FormatException, which Request logs as an error without retrying.
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(_parameter), port);
				byte[] requestArray = Encoding.Unicode.GetBytes(request);
				udpClient.Send(requestArray, requestArray.Length, endPoint);
				IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
				// Blocks until a datagram arrives and fills remoteEndPoint with its sender.
				byte[] responseArray = udpClient.Receive(ref remoteEndPoint);
				response = Encoding.Unicode.GetString(responseArray);
			}
			finally
			{
				// Closing, even after a failure, frees the port for the next request.
				udpClient.Close();
			}
			return response;
		}

	}
}
