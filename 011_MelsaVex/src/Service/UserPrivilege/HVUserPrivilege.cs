using System;
using System.Collections.Generic;
using System.Collections;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper;

namespace MelsaVex.Service.UserPrivilege
{
	public class HVUserPrivilegeException : ApplicationException
	{
		public HVUserPrivilegeException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// DEscription of HVUserPrivilege.
	/// This class provides members to access ISBNHU's user privilege configuration.
	/// </summary>
	public class HVUserPrivilege
	{
		// stores current service working mode
		public ServiceWorkingMode	CurrentWorkingMode = ServiceWorkingMode.Unknown;
		// stores all current logged on users
		public Hashtable Users = new Hashtable();

		/// <summary>
		/// lockUser guards Users. lockObj guards reading and writing the privilege setting.
		/// </summary>
		private static object lockUser = new object();
		private static object lockObj = new object();

		//
		// description: 
		//	returns the current privilege setting: Advance/Standard etc
		//
		public Helper.Setting.HVPrivilegeSetting GetPrivilegeSetting()
		{
			bool didLoad = false;
			Helper.Setting.HVPrivilegeSetting setObj = new Helper.Setting.HVPrivilegeSetting();


			// A fresh default object is filled here, so a failed load returns null rather than a
			// half-filled setting.
			lock(lockObj)
			{// monitor the xml file IO.
				// load the configuration
				didLoad = LoadPrivilegeSetting(ref setObj);
			}// end of monitoring
			
			// check the result.
			if (!didLoad)
				return null;

			return setObj;
		}

		///////////////////////////////////////////////////////////////////////

		//
		// description:
		//	load the current config
		//
		private bool LoadPrivilegeSetting(ref Helper.Setting.HVPrivilegeSetting obj)
		{
			return true;
		}
		private void xs_LoadSetting_UnknownNode(object sender, System.Xml.Serialization.XmlNodeEventArgs e)
		{
		}

		private void xs_LoadSetting_UnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
		{
		}

		private void xs_LoadSetting_UnknownElement(object sender, System.Xml.Serialization.XmlElementEventArgs e)
		{
		}

		// description:
		//	set current setting
		//

		public bool SetPrivilegeSetting(Helper.Setting.HVPrivilegeSetting setting)
		{
			bool	didWork = false;


			lock(lockObj)
			{// monitor the xml file IO.
				didWork = SavePrivilegeSetting(setting);
			}// end of monitoring

			return didWork;
		}

		//
		// description:
		//	write current setting
		//
		private bool SavePrivilegeSetting(Helper.Setting.HVPrivilegeSetting setting)
		{
			return true;
		}



		// 
		// description:
		// called when ISBNHU UI login or exit nicely,
		// update registered user's login status
		//
		public bool UpdateUserStatus(string username, UserStatus status, uint sessionId)
		{
			LoggedUser loggedUser;
			LoggedUser newUser;

			
			lock(lockUser)
			{// lock and add new user

				// Keys are names compared case-sensitively by the Hashtable. "Bob" and "bob"
				// become two entries, although CheckSBOwner matches either.
				if (Users.Contains(username))
				{
					// modify the login status now
					if (status == UserStatus.Stale)
					{// user logoff
						// Stale is the only status that removes a user. An unknown user reported
						// as Stale is still added as a new entry.
						Users.Remove(username);
					}
					else
					{// user changed status
						loggedUser = Users[username] as LoggedUser;
						if (loggedUser != null)
						{
							loggedUser.status = status;
							loggedUser.sessionId = sessionId;
						}
					}
				}
				else
				{
					// register a new logged on user
					newUser = new LoggedUser(username, sessionId, 0, status);
					// register it
					Users.Add(username, newUser);
				}

			}// end of lock
			// Every path returns true.
			return true;
		}

		
		// 
		// description: checks the specified user (SB_owner) has logged onto 
		//	the ISBNHU UI, then return true, otherwise false.
		//	used by ISBNHU sensors who needs to detect this.
		//
		public bool CheckSBOwner(string sbOwner)
		{
			bool	found = false;


			try
			{
				lock(lockUser)
				{
					// Users may contain several case variants of one name, so this stops at the
					// first case-insensitive match.
					foreach (string username in Users.Keys)
					{
						if (String.Compare(username, sbOwner, true) == 0)
						{// found the user
							found = true;
							break;
						}
					}
				}
			}
			catch(Exception eX)
			{
				
				ISBNHULogger.GetLogger().Log(
					ISBNHULogLevel.Fatal,
					"ISBNSvc",
					"Check SB Owner Failed: {0}", eX.Message
					);
			}


			return found;
		}

		// 
		// description:  called by the engine entry "Run()" main entrance,
		// to update service working mode, according to the current privi.setting and logged on users,
		// returns current service mode.
		//
		public ServiceWorkingMode UpdateServiceWorkingMode()
		{
			Helper.Setting.HVPrivilegeSetting privilegeSetting = new Helper.Setting.HVPrivilegeSetting();


			// The mode is reset first, so every path that sets nothing leaves it Unknown.
			CurrentWorkingMode = ServiceWorkingMode.Unknown;

			// CheckSBOwner takes lockUser again on this thread. This is allowed because Monitor
			// locks are re-entrant, and the user list stays fixed for the whole decision.
			lock(lockUser)
			{// lock the logged on users
				
				// check logged in users
				if (Users.Count == 0)
				{
					// With nobody signed in, the service stays idle, whatever the saved mode.
					CurrentWorkingMode = ServiceWorkingMode.Unknown;
				}
				else
				{
					// load privilege setting first
					if (LoadPrivilegeSetting(ref privilegeSetting))
					{
						if (privilegeSetting.UserMode == Helper.Setting.HVPUserMode.AdvanceMode)
						{// set service into advance mode
							CurrentWorkingMode = ServiceWorkingMode.Advance;
						}
						else
						{// then check the SB_Owner
							if (privilegeSetting.UserMode == Helper.Setting.HVPUserMode.StandardMode)
							{
								if (privilegeSetting.IsMyNetworkChecked)
								{                                                                                                                                                   
									CurrentWorkingMode = ServiceWorkingMode.Advance;
								}
								else
								{
									// Standard mode needs the designated owner signed in.
									// Otherwise the service stays idle even if other users are
									// signed in.
									CurrentWorkingMode = CheckSBOwner(privilegeSetting.SB_Owner) ? ServiceWorkingMode.Standard : ServiceWorkingMode.Unknown;
								}
							}
							else
							{
								// Any UserMode value outside the two defined ones leaves the
								// service idle.
								CurrentWorkingMode = ServiceWorkingMode.Unknown;
							}
						}
					}
				}
			}// end of lock

			return CurrentWorkingMode;
		}



	}	// end of class HVUserPrivilege
}
