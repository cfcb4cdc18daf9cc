/*
 * Exception whose message always starts with the strAmtException resource text, with any caller
 * message appended after a space.
 */
using System;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    public class AmtProvisionException : Exception
    {
        public AmtProvisionException() : base( Resources.strAmtException ) { }

        public AmtProvisionException(String msg) : base(
            String.Format( "{0} {1}" ,Resources.strAmtException, msg ) ) { }
    }
}
