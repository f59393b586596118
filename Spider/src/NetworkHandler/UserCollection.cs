/*
 * Keeps the users of one channel in insertion order and raises an event around each change: added
 * after Add, removed after Remove or RemoveAt, and a clearing/cleared pair around Clear. Lookup is
 * by position or by nick, ignoring case.
 */
using System;
using System.Collections;

namespace NetworkHandler
{
 /// <summary>
 /// A collection of users in this channel
 /// </summary>
 public class UserCollection : IEnumerable
 {
  private ArrayList users;

  #region Properties
  public int Count
  {
   get { return users.Count; }
  }
  /// <summary>
  /// Return the user by index id
  /// </summary>
  public User this[int index]
  {
   get 
   {
    return users[index] as User;
   }
  }
  /// <summary>
  /// Return the user by nick
  /// </summary>
  public User this[string nick]
  {
   get 
   {
     // Compares upper-cased nicks and returns the first match, so "Bob" finds a user stored as
     // "BOB"; returns null when none matches, while a null nick or a user with a null Nick throws.
     foreach( User user in users)
     if(user.Nick.ToUpper() == nick.ToUpper())
       return user;
    return null;
   }
  }
  #endregion

  #region Events
  private UserEventHandler userAdded;
  private UserEventHandler userRemoved;

   private UsersClearingEventHandler usersClearing;
   private UsersClearedEventHandler usersCleared;

  public event UserEventHandler OnUserAdded
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ userAdded = (UserEventHandler) Delegate.Combine(userAdded,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ userAdded = (UserEventHandler) Delegate.Remove(userAdded,value);}
  }

  public event UserEventHandler OnUserRemoved
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ userRemoved = (UserEventHandler) Delegate.Combine(userRemoved,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ userRemoved = (UserEventHandler) Delegate.Remove(userRemoved,value);}
  }

  public event UsersClearingEventHandler OnUsersClearing
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ usersClearing = (UsersClearingEventHandler) Delegate.Combine(usersClearing,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ usersClearing = (UsersClearingEventHandler) Delegate.Remove(usersClearing,value);}
  }

  public event UsersClearedEventHandler OnUsersCleared
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ usersCleared = (UsersClearedEventHandler) Delegate.Combine(usersCleared,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ usersCleared = (UsersClearedEventHandler) Delegate.Remove(usersCleared,value);}
  }
  #endregion
  public UserCollection()
  {
   users = new ArrayList();
  }
  
  public void Add(User user)
  {
   // There is no duplicate check, so adding the same user twice stores it twice and fires the
   // event twice.
   users.Add(user);
   
   if(userAdded != null)
    userAdded(user);
  }

  public void Remove(User user)
  {
   // Removes only the first occurrence and does nothing if the user is absent, yet the removed
   // event still fires in that case.
   users.Remove(user);
   if(userRemoved != null)
    userRemoved(user);
  }

  public void RemoveAt(int index)
  {
   // The user is read before removal so the event can pass it on; an out-of-range index throws
   // here, before the list or any handler is touched.
   User user = (User)users[index];
   users.RemoveAt( index );

   if(userRemoved != null)
    userRemoved(user);
  }

  public void Clear()
  {
   // Fires before the list is emptied so handlers can still enumerate the users; no per-user
   // removed event is raised for a clear.
   if(usersClearing != null)
    usersClearing();

   users.Clear();

   if(usersCleared != null)
    usersCleared();
  }

  /// <summary>
  /// We don't directly implement the IEnumerator Interface
  /// but we return the internal ArrayList enumerator instance
  /// </summary>
  public IEnumerator GetEnumerator()
  {
   return users.GetEnumerator();
  }
 }
}
