/*
 * Holds the user's identity as a serializable record: user name, nicknames, default nickname,
 * email, country, speed text and GUID. Each setter re-runs CheckValidity, and so does each read of
 * IsValid. The flag is therefore recomputed from the current fields rather than trusted from
 * storage.
 */
using System;

namespace Spider
{	
	[Serializable]
	public class Profile
	{
		/// <summary>
		/// Empty strings and an empty array leave a new profile invalid until the required fields
		/// are filled. MaxSpeed starts as the text "0 Kb/s", not as a number.
		/// </summary>
		public Profile()
		{
			strUserName="";
			strNickNames=new string[]{};
			strDefaultNickName="";
			strEmailAddress="";
			strCountry="";
			strMaxSpeed="0 Kb/s";
			strGuid="";

			bIsValid=false;
		}

		/// <summary>
		/// Valid only when user name, default nickname, email and GUID are all non-null and
		/// non-empty, and the nickname array holds at least one entry. Country and MaxSpeed never
		/// affect the result.
		/// </summary>
		private void CheckValidity()
		{
			bIsValid=false;
			if(strUserName!="" && strUserName!=null)
				if(strNickNames!=null)
					if(strDefaultNickName!="" && strDefaultNickName!=null)
						if(strEmailAddress!="" && strEmailAddress!=null)
							if(strGuid!="" && strGuid!=null)
								if(strNickNames.Length!=0)
									bIsValid=true;
		}

		private string strUserName;

		public string UserName
		{
			get 
			{
				return this.strUserName;
			}
			set
			{
				strUserName=value;
				CheckValidity();
			}
		}

		private string[] strNickNames;

		public string[] NickNames
		{
			get
			{
				return this.strNickNames;
			}
			set
			{
				strNickNames=value;
				CheckValidity();
			}
		}

		private string strDefaultNickName;

		public string DefaultNickName
		{
			get
			{
				return this.strDefaultNickName;
			}
			set
			{
				strDefaultNickName=value;
				CheckValidity();
			}
		}

		private string strEmailAddress;

		public string EmailAddress
		{
			get
			{
				return this.strEmailAddress;
			}
			set
			{
				strEmailAddress=value;
				CheckValidity();
			}
		}

		private string strCountry;

		public string Country
		{
			get
			{
				return this.strCountry;
			}
			set
			{
				strCountry=value;
				CheckValidity();
			}
		}

		private string strMaxSpeed;

		public string MaxSpeed
		{
			get
			{
				return this.strMaxSpeed;
			}
			set
			{
				strMaxSpeed=value;
				CheckValidity();
			}
		}

		private string strGuid;

		public string GUID
		{
			get
			{
				return this.strGuid;
			}
			set
			{
				strGuid=value;
				CheckValidity();
			}
		}
		#region Read-only Properites


		private bool bIsValid;

		public bool IsValid
		{
			get
			{
				CheckValidity();
				return bIsValid;
			}
		}
		#endregion
	}

}
