/*
 * Asks an update service, on a background thread, whether a newer version than the given one
 * exists, and tells the user through message boxes. Either constructor stores the version and
 * starts the thread at once. The thread runs BeginCheck, which fetches the reply through
 * GetDataFromServer and switches on its first space-separated word. The shared bError flag carries
 * a request failure from GetDataFromServer back to BeginCheck.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace Spider.Components
{
	public class CheckForNewVersion
	{
		string checkForVersion;
		
		/// <summary>
		/// Set only in GetDataFromServer's catch block, and read by BeginCheck right after that
		/// call on the same thread.
		/// </summary>
		bool bError;
		
		/// <summary>
		/// When true, NO and ERROR outcomes are also shown; otherwise only a YES reply produces a
		/// dialog.
		/// </summary>
		bool bResponse=false;

		public CheckForNewVersion(string version)
		{
			checkForVersion = version;

			this.Start();
		}

		public CheckForNewVersion(string version, bool response)
		{
			checkForVersion = version;
			bResponse = response;

			this.Start();
		}

		private void Start()
		{
			Thread th = new Thread(new ThreadStart(BeginCheck));
			// A background thread does not keep the process alive once the foreground threads have
			// ended.
			th.IsBackground = true;
			th.Name = "BeginCheckThread";
			th.Start();
		}

		private void BeginCheck()
		{
			// With no version to send, no request is made and nothing is shown.
			if (checkForVersion == null || checkForVersion == "")
				return;
			
			string s = this.GetDataFromServer("http://www.updates.example/newversion.aspx?version="+checkForVersion);
			
			// On failure GetDataFromServer returns the exception text and flags the error; a check
			// created with response set to true then answers as for the service's own ERROR, and
			// any other check stays silent.
			if (bError == true)
				s = "ERROR";
			if (bError == false || bResponse == true)
			{
				// For a reply of "YES 2.1", words[0] selects the YES case and words[1] is "2.1",
				// the offered version; a first word other than YES, NO or ERROR shows nothing.
				string[] words = s.Split(' ');
				
				switch(words[0])
				{
					case "YES":
					
						string newVersion = words[1];

						DialogResult dr = MessageBox.Show("There is a newer version ["+newVersion+"] of this software available for download, would you like to download it now?",
						"Spider.NET - New version available...", 
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Information);

						if (dr == DialogResult.Yes)
						{
							Process.Start("http://www.updates.example/download.aspx?version="+newVersion+"&go=ddl");
						}
						break;
					case "NO":
						if (bResponse == true)
						{
							MessageBox.Show("You already have the latest version of this software.","Spider.NET - No new version available...",MessageBoxButtons.OK, MessageBoxIcon.Information);
						}

						break;
					case "ERROR":					

						if (bResponse == true)
						{
							dr = MessageBox.Show("There has been an error while trying to communicate with the server, would you like to visit the website for more information?",
							"Spider.NET - Error communicating with server...", 
								MessageBoxButtons.YesNoCancel, 
								MessageBoxIcon.Information);
							if (dr == DialogResult.Yes)
							{
								Process.Start("http://www.updates.example");
							}
						}
						break;
				}
			}
		}
		
		public string GetDataFromServer(string WebAddress)
		{
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			Stream stream = null;
			byte[] byteBuffer = null;
			string sResult = "";

			try
			{	
				request = (HttpWebRequest)(WebRequest.Create(WebAddress));
				response = (HttpWebResponse)(request.GetResponse()); 
				stream = response.GetResponseStream();
				// The body is read in 16-byte chunks and decoded as ASCII; sResult stays empty for
				// an empty body.
				byteBuffer = new byte[16];
				int n = 0;

				while((n = stream.Read(byteBuffer, 0, 16)) != 0)
				{		
					sResult += System.Text.Encoding.ASCII.GetString(byteBuffer, 0, n);
				}

				if (sResult != null)
					sResult = sResult.Trim();

				stream.Flush();
				stream.Close();
			}
			catch (Exception ex)
			{
				// The message text is returned in place of a body, so callers must check bError to
				// tell the two apart.
				sResult = ex.Message;
				bError = true;
			}

			return sResult;
		}
	}
}
