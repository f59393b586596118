using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Reflection;

namespace Registration.Verification
{
	public class Verify
	{
		bool bVerified = false;

		string strRegisteredTo;
		string strRegisteredEmail;
		string strProductCode;

		public bool Verified
		{
			get { return bVerified; }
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
		/// <summary>
		/// Verified becomes true only when the signature checks against the embedded RSA public key
		/// and the license's ProductCode equals strPCode.
		/// </summary>
		public Verify(string strLicenseFile, string strPCode)
		{
			// Load the public key from the embedded resource.
			Stream strmKeyData = null;
			string strKeyData = null;
			try
			{ 
				strmKeyData = typeof(Registration.Verification.Verify).Assembly.GetManifestResourceStream("Registration.LicensePubKey.xml");
				StreamReader r = new StreamReader(strmKeyData);
				strKeyData = r.ReadToEnd();
				r.Close();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Error: could not import public key: {0}", ex.Message);
				bVerified = false;
				return;
			}

			// Import the key
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(strKeyData);

			// Create a new XML document.
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external entities and DTDs are not fetched while the license
			// loads.
			xmlDocument.XmlResolver = null;
				
			if (File.Exists(strLicenseFile))
			{
				// Load the passed XML file using it’s name.
				xmlDocument.Load(strLicenseFile);

				// Create a new SignedXml object and pass it the XML document 
				SignedXml signedXml = new SignedXml(xmlDocument);

				// A missing Signature element gives a null node, and LoadXml then throws. That is
				// reported as "no signature found".
				try
				{
					// Find the "Signature" node.
					XmlNode nodeSignature = xmlDocument.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];

					// Load the signature node.
					signedXml.LoadXml((XmlElement) nodeSignature);
				}
				catch 
				{
					Console.Error.WriteLine("Error: no signature found.");
					bVerified = false;
					return;
				}

				// Check the signature and return the result.
				if(signedXml.CheckSignature(rsa))
				{
					// A missing Name, Email or ProductCode element throws inside this block and is
					// swallowed, so Verified stays false.
					try
					{
						//Get the user name
						XmlNode nodeName = xmlDocument.GetElementsByTagName("Name")[0];

						//Get the user Email
						XmlNode nodeEmail = xmlDocument.GetElementsByTagName("Email")[0];
					 
						//Get the product code
						XmlNode nodePCode = xmlDocument.GetElementsByTagName("ProductCode")[0];


						// The fields are filled before the product-code comparison, so they hold
						// the license values even when verification fails.
						strRegisteredTo = nodeName.InnerText;
						strRegisteredEmail = nodeEmail.InnerText;
						strProductCode = nodePCode.InnerText;

						if(strProductCode == strPCode)
						{
							Console.WriteLine("SUCCESS: Signature valid.");
							bVerified = true;
						}
						else
						{
							Console.WriteLine("FAILED: Signature invalid.");
							bVerified = false;
						}
					}
					catch
					{
					}
				}
				else
				{
					Console.WriteLine("FAILED: Signature invalid.");
					bVerified = false;
				}
			}
			else bVerified = false;

		}
	}
}
