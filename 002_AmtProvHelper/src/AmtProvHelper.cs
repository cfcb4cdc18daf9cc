using System;
using MelsaVex.Helper.Utility;
using ManageabilityStack;

namespace AmtProvHelper
{
    /// <summary>
    /// The enumAmtProvState and enumAmtProvError enums are not used in this file.
    /// </summary>
    public enum enumAmtProvState
    {
        /// <summary>
        /// no start
        /// </summary>
        notStarted,
        /// <summary>
        /// doing reset ITD password
        /// </summary>
        resettingItdPassword,
        /// <summary>
        /// doing reflector registeration
        /// </summary>
        registeringReflector,
        /// <summary>
        /// connecting amt
        /// </summary>
        connectingAmt,
        /// <summary>
        /// resetting password
        /// </summary>
        resettingPassword,
        /// <summary>
        /// disconnecting amt
        /// </summary>
        disconnectingAmt,
        /// <summary>
        /// process finished
        /// </summary>
        finished
    }; 

    public enum enumAmtProvError
    {
        /// <summary>
        /// no error
        /// </summary>
        ok,
        /// <summary>
        /// this machine has no vpro chip
        /// </summary>
        noVproErr,
        /// <summary>
        /// cannot find ITD remote access user account info
        /// </summary>
        noITDAccountInfoErr,
        /// <summary>
        /// cannot find remote access config user account
        /// </summary>
        noConfigAccountErr,
        /// <summary>
        /// reflector registeration error
        /// </summary>
        registeringReflectorErr,
        /// <summary>
        /// connect AMT error
        /// </summary>
        connectingAmtErr,
        /// <summary>
        /// reset AMT password error
        /// </summary>
        resettingPasswordErr,
        /// <summary>
        /// Disconnect Amt error
        /// </summary>
        disconnectingAmtErr,
        /// <summary>
        /// get local AMT info error
        /// </summary>
        noLocalAmtInfoErr,
        regFlagInfoErr,
        /// <summary>
        /// reset AMT password error
        /// </summary>
        resettingItdPasswordErr,
        /// <summary>
        /// user cancel
        /// </summary>
        userCancel
    };

    /// <summary>
    /// Each run moves through these in order: notStarted, connectingAmt, retrievingPassword,
    /// decryptingPassword, then finished. The backup path goes from notStarted straight to
    /// finished.
    /// </summary>
    public enum enumAmtRetrievePasswordState
    {
        /// <summary>
        /// no start
        /// </summary>
        notStarted,
        /// <summary>
        /// connecting amt
        /// </summary>
        connectingAmt,
        /// <summary>
        /// retrieving password from hc
        /// </summary>
        retrievingPassword,
        /// <summary>
        /// disconnecting amt
        /// </summary>
        disconnectingAmt,
        /// <summary>
        /// decrypting password
        /// </summary>
        decryptingPassword,
        /// <summary>
        /// process finished
        /// </summary>
        finished
    }; 

    /// <summary>
    /// parameterErr is also set when no retrieval applies, for example when the admin password is
    /// not protected.
    /// </summary>
    public enum enumAmtRetrievePasswordError
    {
        /// <summary>
        /// no error
        /// </summary>
        ok,
        /// <summary>
        /// user cancel
        /// </summary>
        userCancel,
        /// <summary>
        /// connect AMT error
        /// </summary>
        connectAmtErr,
        /// <summary>
        /// retrieve password error
        /// </summary>
        retrievePasswordErr,
        /// <summary>
        /// decrypt password error
        /// </summary>
        decryptPasswordErr,
        /// <summary>
        /// Disconnect Amt error
        /// </summary>
        disconnectAmtErr,
        /// <summary>
        /// parameter error
        /// </summary>
        parameterErr,
        /// <summary>
        /// Get backup password info from apsettings err
        /// </summary>
        amtBackupInfoErr,
        /// <summary>
        /// others error
        /// </summary>
        otherErr
    };

    /// <summary>
    /// These values identify the device storage application and block that hold the blob. The code
    /// compares them with case-sensitive Equals.
    /// </summary>
    public class Constant
    {
        public Constant ()
        {
        }
 
        public static String Pds_enterprise = "Intel";
        public static String Pds_vendor = "Ssg";
        public static String Pds_application = "ITDirector";
        public static String Pds_blockMEBx = "MEBx";
        /// <summary>
        /// This is the maximum number of bytes read from a block.
        /// </summary>
        public static int Pds_maxBlockSize = 4096;
    }

    /// <summary>
    /// The handler of amt state changed event
    /// </summary>
    public delegate void AmtResetPasswordStateChangedHandler(AmtResetPasswordHelper helper);
    /// <summary>
    /// The handler of amt admin password retrieve state changed event
    /// </summary>
    public delegate void AmtRetrievePasswordStateChangedHandler(AmtRetrievePasswordHelper helper);
}
