/*
 * Holds one channel member's nick, previous nick, channel and mode (OP, VOICE or NORMAL), and
 * keeps the nick inside its UserInformation in step whenever Nick is assigned. Assigning Nick or
 * Mode stores the new value first and then raises the matching event with this user, so handlers
 * read the updated value. Channel is fixed at construction.
 */
using System;

namespace NetworkHandler
{
 /// <summary>
 /// This class defines a single user
 /// </summary>
 public class User
 {
  #region Properties
  private string strOldNick;
  private string strNick;
  private string strChannel;
  private UserMode mode;
  private UserInformation userInfo;

  public UserInformation UserInformation
  {
   get { return userInfo; }
   set { userInfo = value; }
  }

  public string OldNick
  {
   get { return strOldNick; }
   // The Nick setter does not touch this, so a caller that wants the previous nick kept must set
   // it before assigning Nick.
   set { strOldNick = value; }
  }
  public string Nick
  {
   get { return strNick; }
   set { 
     strNick = value;
     // userInfo must not be null here, because it is updated before the event fires.
     userInfo.Nick = value;

     if(nickChanged != null)
      nickChanged(this);
   }
  }
  public string Channel
  {
   get   { return strChannel; }
  }
  public UserMode Mode
  {
   get { return mode; }
   set { 
     mode = value;
     if(modeChanged != null)
      modeChanged(this);
   }
  }

  public enum UserMode
  {
   OP,
   VOICE,
   NORMAL
  }
  #endregion


  public User( string nick, UserMode usermode, string channel )
  {
   strChannel = channel;
   strNick = nick;
   mode = usermode;
   userInfo = new UserInformation();
   userInfo.Nick = nick;

  }

  public User( string nick, UserMode usermode, string channel, UserInformation userinfo)
  {
   strChannel = channel;
   strNick = nick;
   mode = usermode;
   // The given information is used as is and its Nick is not set to nick, so the two can differ
   // until Nick is next assigned.
   userInfo = userinfo;
  }

    #region Events

    private UserEventHandler nickChanged;
    private UserEventHandler modeChanged;

    public event UserEventHandler OnUserNickChanged
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add { nickChanged = (UserEventHandler)Delegate.Combine(nickChanged, value); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove { nickChanged = (UserEventHandler)Delegate.Remove(nickChanged, value); }
    }

    public event UserEventHandler OnUserModeChanged
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add { modeChanged = (UserEventHandler)Delegate.Combine(modeChanged, value); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove { modeChanged = (UserEventHandler)Delegate.Remove(modeChanged, value); }
    }
    #endregion
 }
}
