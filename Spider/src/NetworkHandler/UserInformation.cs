/*
 * Holds a user's nick, user name and host, parsed from or rebuilt as the form nick!user@host.
 */
using System;

namespace NetworkHandler
{
 /// <summary>
 /// This class defines user information
 /// </summary>
 public class UserInformation
 {
  #region Properties
  private string strNick;
  private string strUserHost;
  private string strUserName;
  
  public string Nick
  {
   get { return strNick; }
   set { strNick = value;}
  }

  public string UserName
  {
   get { return strUserName; }
   set { strUserName = value;}
  }

  public string Host
  {
   get { return strUserHost; }
   set { strUserHost = value; }
  }
  #endregion

 public UserInformation( string nick, string username, string host )
 {
  strNick = nick;
  strUserName = username;
  strUserHost = host;
 }

  public UserInformation( string userinfo )
  {
   string []strs = userinfo.Split('!');

   if(strs.Length > 1)
   {
    string userinfoWithoutNick = strs[1];
    string []parts = userinfoWithoutNick.Split('@');
    strNick = strs[0];
    strUserName = parts[0];
    if(parts.Length > 1)
    {
     strUserHost = parts[1];
    }
   }else
   {
    strNick = "";
    strUserName = "";
    strUserHost = "";
   }

  }
  public UserInformation()
  {
   strNick = "";
   strUserName = "";
   strUserHost = "";
  }

  public string ToString()
  {
   // A parsed value that had a host gives back the same string; a null host prints as nothing
   // after '@'.
   return strNick +"!" +strUserName +"@"+ strUserHost;
  }

 }
}
