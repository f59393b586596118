/*
 * Decides once, at construction, whether the application is licensed or still in trial, from
 * registry state under HKEY_LOCAL_MACHINE and a signed license file. The constructor first updates
 * two one-time flags in a fixed key. It then reads an embedded resource that gives a second key
 * path and two value names, and creates a first-run date and a product code there when they are
 * absent. That product code goes to Verify to check License.xml, and only on failure is the trial
 * dialog shown. Results are exposed through read-only properties.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace Registration
{
	public class Register
	{
		bool bIsRegistered = false;
		bool bIsTrialOver = false;
		bool bServeyTaken = false;
		bool bThankUser = false;

		string strLicenseFile = "License.xml";
		string strRegisteredTo;
		string strRegisteredEmail;
		string strProductCode;
		string strKeyLocatoin = ""; 
		string strPV = ""; 
		string strDV = ""; 

		public bool IsRegistered
		{
			get { return bIsRegistered; }
		}
		public bool IsTrialOver
		{
			get{ return bIsTrialOver; }
		}
		public bool SurveyTaken
		{
			get{ return bServeyTaken; }
		}
		public string RegisteredTo
		{
			get { return strRegisteredTo; }
		}
		public string RegisteredEmail
		{
			get { return strRegisteredEmail; }
		}
		public string ProductCode
		{
			get { return strProductCode; }
		}
		public bool ThankUser
		{
			get{ return bThankUser; }
		}
		public Register()
		{
			CheckRegistry();

			ReadInfo(out strKeyLocatoin, out strPV, out strDV);
            
			RegistryKey oReg = Registry.LocalMachine.OpenSubKey(strKeyLocatoin, true);
			if(oReg == null) oReg = Registry.LocalMachine.CreateSubKey(strKeyLocatoin);

			DateTime srtDV = DateTime.MinValue;
			string strPCode = null;


			//Get Date value
			if( oReg.GetValue(strDV) == null) oReg.SetValue(strDV, new byte[0]);
			// An empty byte array is the marker for first run: the current time is then stored as
			// ASCII text, and on later runs it is parsed back with DateTime.Parse, so both steps
			// depend on the current culture's date format.
			if(oReg.GetValue(strDV) != null)
			{
				byte[] bytDV = (byte[]) oReg.GetValue(strDV);
                if(bytDV.Length == 0)
				{
					srtDV = DateTime.Now;
					string temp = srtDV.ToString();
					bytDV = System.Text.Encoding.ASCII.GetBytes(temp);
					oReg.SetValue(strDV, bytDV);
				}
				else
				{
					string temp = System.Text.Encoding.ASCII.GetString(bytDV);
					srtDV = DateTime.Parse(temp);
				}
			}

			//Get Product Code
			if(oReg.GetValue(strPV) == null) oReg.SetValue(strPV, new byte[0]);
			if(oReg.GetValue(strPV) != null)
			{
				byte[] bytPV = (byte[]) oReg.GetValue(strPV);
                if (bytPV.Length == 0)
				{
					Guid oGUID = Guid.NewGuid();
					string temp = oGUID.ToString();
					string[] split = temp.Split(new Char [] {'-'});
					// Keeps the middle three groups of a new GUID, so
					// "aaaaaaaa-1b2c-3d4e-5f6a-bbbbbbbbbbbb" becomes "1B2C-3D4E-5F6A", 14
					// characters.
					strPCode = (split[1] + "-" + split[2] + "-" + split[3]).ToUpper();
					
					bytPV = System.Text.Encoding.ASCII.GetBytes(strPCode);
					oReg.SetValue(strPV, bytPV);
				}
				else strPCode = System.Text.Encoding.ASCII.GetString(bytPV);

				strProductCode = strPCode;
			}

			//Check if registered
			if (File.Exists(strLicenseFile))
			{
				Registration.Verification.Verify ver = new Registration.Verification.Verify(strLicenseFile, strProductCode);
				if(ver.Verified)
				{
					bIsRegistered = true;

					// Verify succeeds only when the license's code equals the local one, so this
					// keeps the same code and adds the licensed name and email.
					strProductCode = ver.ProductCode;
					strRegisteredEmail = ver.RegisteredEmail;
					strRegisteredTo = ver.RegisteredTo;
				}
				else bIsRegistered = false;
			}
			else bIsRegistered = false;

			//Show Trail form
			if(!bIsRegistered)
			{
				// Gets the first-run date and product code, and blocks until the user closes it.
				Forms.frmTrailNotification frmTrailNotification = new Forms.frmTrailNotification(srtDV, strProductCode);
				frmTrailNotification.ShowDialog();
				bIsTrialOver = frmTrailNotification.TrialOver;
			}
		}
		private void CheckRegistry()
		{
			RegistryKey oReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BelteRio\\Spider.NET\\v1.0", true);
			if(oReg == null) oReg = Registry.LocalMachine.CreateSubKey("SOFTWARE\\BelteRio\\Spider.NET\\v1.0");	

			//Thank User
			if(oReg.GetValue("wzReg") == null) oReg.SetValue("wzReg", 0);
			if(oReg.GetValue("wzReg") != null)
			{
				// The first call finds 0, reports false and writes 1, so ThankUser is false only
				// on the first run and true on every later one; wzSur below follows the same
				// pattern.
				int nWZReg = (int) oReg.GetValue("wzReg");
				if(nWZReg == 0)
				{
					bThankUser = false;
					oReg.SetValue("wzReg", 1);
				}
				else bThankUser = true;
			}

			//Do Survery
			if(oReg.GetValue("wzSur") == null) oReg.SetValue("wzSur", 0);
			if(oReg.GetValue("wzSur") != null)
			{
				int nWZSur = (int) oReg.GetValue("wzSur");
				if(nWZSur == 0)
				{
					bServeyTaken = false;
					oReg.SetValue("wzSur", 1);
				}
				else bServeyTaken = true;
			}
		}
		private void ReadInfo(out string keyloc, out string val1, out string val2)
		{
			Stream s = typeof(Registration.Register).Assembly.GetManifestResourceStream("Registration.RegInfo");
			// Exactly 76 Base64 characters decode to at most 57 bytes, and the three fields take
			// bytes 0–23, 24–38 and 39–54; any shorter read leaves all three outputs empty.
			byte[] data = new byte[76];
			int nRead = s.Read(data, 0, data.Length);
			s.Close();
			if( nRead == data.Length )
			{
				string strBase64 = System.Text.Encoding.ASCII.GetString(data);
				byte[] dataRegInfo = Convert.FromBase64String(strBase64);

				keyloc = System.Text.Encoding.ASCII.GetString(dataRegInfo, 0, 24);
				val1 = System.Text.Encoding.ASCII.GetString(dataRegInfo, 24, 15);
				val2 = System.Text.Encoding.ASCII.GetString(dataRegInfo, 39, 16);
			}
			else
			{
				keyloc = "";
				val1 = "";
				val2 = "";
			}
		}
	}
}
