/*
 * Loads the Profile from Data\Profile.xml, relative to the working directory, by SOAP
 * deserialization when built, and writes it back through SaveProfile. A missing file leaves a
 * fresh, unsaved profile.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

namespace Spider
{
	public class ProfileManager
	{
		private Profile profile;

		public Profile Profile
		{
			get
			{
				return this.profile;
			}
		}

		private string strProfileLocation="Data\\Profile.xml";

		public ProfileManager()
		{
			OpenProfile();
		}

		private void OpenProfile()
		{
			if(File.Exists(strProfileLocation))
			{
				try
				{
					FileStream fs=File.OpenRead(strProfileLocation);
					SoapFormatter formatter=new SoapFormatter();
					profile=(Profile)formatter.Deserialize(fs);
					fs.Close();
				}
				catch
				{
					// An unreadable file is replaced: SaveProfile sees the empty GUID,
					// CreateProfile assigns one, and the blank profile overwrites the old file.
					profile=new Profile();
					SaveProfile();
				}
			}
			else
				profile=new Profile();
		}

		/// <summary>
		/// An empty GUID sends control to CreateProfile, which fills it and calls back here to
		/// write. Write errors are ignored.
		/// </summary>
		public void SaveProfile()
		{
			if(profile.GUID=="")
			{this.CreateProfile(); return;}

			try
			{
				FileStream fs=File.Create(strProfileLocation);
				SoapFormatter formatter=new SoapFormatter();
				formatter.Serialize(fs,profile);
				fs.Close();
			}
			catch{}
		}

		public void CreateProfile()
		{
			if(profile.GUID=="")
			{
				profile.GUID=Guid.NewGuid().ToString();
			}

			SaveProfile();
		}
	}
}
