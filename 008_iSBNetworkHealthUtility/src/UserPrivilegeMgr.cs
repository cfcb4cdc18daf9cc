/*
 * Answers two privilege questions about the current user through a single instance created on
 * first request under a lock. Neither answer is cached, so each call reads the settings or the
 * Windows identity again.
 */
using System;
using System.Windows;
using MelsaVex.Helper.Setting;
using System.Security.Principal;

namespace iSBNetworkHealthUtility
{
    public class UserPrivilegeMgr
    {
           #region singleton
        private static UserPrivilegeMgr m_UserPrivilegeMgr = null;  //ensure UserPrivilegeMgr could only exist one object
        private static object m_objLocker = new object();           //for lock instance
        //protect constructor, so this object could not be newed.
        private UserPrivilegeMgr(){}

       
        public static UserPrivilegeMgr GetUserPrivilegeMgr()
        {
            //far lock instance critical section
            lock (m_objLocker)
            {
                if (m_UserPrivilegeMgr == null)
                {
                    m_UserPrivilegeMgr = new UserPrivilegeMgr();
                }
            }
            return m_UserPrivilegeMgr;
        }

        #endregion
        /// <summary>
        /// Every user counts as owner unless privileges are active and the mode is StandardMode. In
        /// that case the lowercased logon name must equal the lowercased SB_Owner, so "Admin"
        /// matches "admin".
        /// </summary>
        public bool IsSBOwner()
        {
            bool IsOwner = true;
            HVPrivilegeSetting hvPri = new HVPrivilegeSetting();
            if (hvPri.IsPrivilegeActived && (hvPri.UserMode == HVPUserMode.StandardMode))
            {
                string username = MelsaVex.Helper.Utility.ISBNHUUtility.GetCurrentLogonUserNameInLower();
                IsOwner = username == hvPri.SB_Owner.ToLower();
            }
            return IsOwner;
        }

        /// <summary>
        /// Checks whether the current process token is in the built-in Administrators role.
        /// </summary>
        public bool IsAdminGroupUser()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return (principal.IsInRole(WindowsBuiltInRole.Administrator));
        }
 
       
    }
}
