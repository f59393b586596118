/*
 * Runs each connection on a background thread. Connect empties the buffer and starts Run, which
 * resolves the host, connects and then loops on Receive. Each chunk is appended to msArrived under
 * objLock, the same lock GetArrivedData takes to drain it. Every event is raised on that
 * background thread, not the caller's. Close sets bClosing first, so errors caused by tearing the
 * socket down are not reported. RaiseClosed tests and clears bConnected under the lock, so the
 * reader thread and Close cannot both get through.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SocketDotNet
{
	/// <summary>
	/// Our Socket component: an asynchronous TCP client. Connect returns at once and raises
	/// ConnectSuccess or ErrorOccuring; every chunk that arrives is kept and raises DataArrival on
	/// the receiving thread, and each GetArrived... call hands over what arrived since the last one.
	/// Closed is raised once, whether the peer or Close ended the connection.
	/// </summary>
	public class ClientSocket
	{
		public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

		public class ErrorEventArgs : EventArgs
		{
			private Exception exError;

			public ErrorEventArgs(Exception error)
			{
				exError = error;
			}

			public Exception Error
			{
				get{ return exError; }
			}
		}

		public enum TextEncodingTypes
		{
			Utf8
		}

		public event EventHandler ConnectSuccess;
		public event EventHandler DataArrival;
		public event EventHandler Closed;
		public event ErrorEventHandler ErrorOccuring;

		private Socket sckClient;
		private string strHost;
		private int intPort;
		private System.IO.MemoryStream msArrived = new System.IO.MemoryStream();
		private bool bConnected = false;
		private bool bClosing = false;
		private object objLock = new object();

		public ClientSocket()
		{
		}

		public bool Connected
		{
			get{ return bConnected; }
		}

		public string LocalHost
		{
			get{ return Dns.GetHostName(); }
		}

		public void Connect(string host, int port)
		{
			bClosing = false;
			lock(objLock)
				msArrived.SetLength(0);
			sckClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			strHost = host;
			intPort = port;
			Thread thrConnect = new Thread(new ThreadStart(Run));
			thrConnect.IsBackground = true;
			thrConnect.Start();
		}

		/// <summary>
		/// Connects, then reads until the connection ends, on a thread of its own.
		/// </summary>
		private void Run()
		{
			// Run works on copies of the socket, host and port, so a later Connect that replaces
			// the fields does not change what this thread uses.
			Socket sck = sckClient;
			string host = strHost;
			int port = intPort;
			try
			{
				IPAddress address;
				if(!IPAddress.TryParse(host, out address))
				{
					address = null;
					// The socket is IPv4 only, so the first IPv4 address is taken. A host with
					// none ends in HostNotFound, which is reported through ErrorOccuring.
					foreach(IPAddress a in Dns.GetHostAddresses(host))
						if(a.AddressFamily == AddressFamily.InterNetwork)
						{
							address = a;
							break;
						}
					if(address == null)
						throw new SocketException((int)SocketError.HostNotFound);
				}
				sck.Connect(new IPEndPoint(address, port));
			}
			catch(Exception ex)
			{
				if(ErrorOccuring != null && !bClosing)
					ErrorOccuring(this, new ErrorEventArgs(ex));
				return;
			}

			bConnected = true;
			if(ConnectSuccess != null)
				ConnectSuccess(this, new EventArgs());

			byte[] buffer = new byte[8192];
			while(true)
			{
				int intRead;
				try
				{
					intRead = sck.Receive(buffer);
				}
				catch(Exception ex)
				{
					if(!bClosing && ErrorOccuring != null)
						ErrorOccuring(this, new ErrorEventArgs(ex));
					break;
				}
				// Receive returns 0 when the peer has closed its side.
				if(intRead <= 0)
					break;

				lock(objLock)
					msArrived.Write(buffer, 0, intRead);
				if(DataArrival != null)
					DataArrival(this, new EventArgs());
			}

			// Closed is raised only if no newer Connect has replaced the socket this thread was
			// reading.
			if(sck == sckClient)
				RaiseClosed();
		}

		private void RaiseClosed()
		{
			lock(objLock)
			{
				// If the connect never succeeded, or Closed was already raised, nothing more
				// happens.
				if(!bConnected)
					return;
				bConnected = false;
			}
			try{ sckClient.Close(); } catch{}
			if(Closed != null)
				Closed(this, new EventArgs());
		}

		public void Close()
		{
			bClosing = true;
			if(sckClient != null)
			{
				// Shutdown throws on a socket that never connected; the exception is ignored so
				// the close still goes on.
				try{ sckClient.Shutdown(SocketShutdown.Both); } catch{}
				RaiseClosed();
			}
		}

		public void SendText(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			sckClient.Send(data);
		}

		public byte[] GetArrivedData()
		{
			lock(objLock)
			{
				byte[] data = msArrived.ToArray();
				// Emptying the stream means the next call returns only bytes that arrived after
				// this one.
				msArrived.SetLength(0);
				return data;
			}
		}

		public string GetArrivedText(bool removeNulls)
		{
			// Encoding.Default is the system's ANSI code page.
			return GetText(removeNulls, Encoding.Default);
		}

		public string GetArrivedText(bool removeNulls, TextEncodingTypes encoding)
		{
			return GetText(removeNulls, Encoding.UTF8);
		}

		private string GetText(bool removeNulls, Encoding encoding)
		{
			string text = encoding.GetString(GetArrivedData());
			if(removeNulls)
				text = text.Replace("\0", "");
			return text;
		}
	}
}
