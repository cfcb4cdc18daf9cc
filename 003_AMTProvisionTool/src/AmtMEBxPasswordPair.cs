/*
 * Pairs the current and new MEBx passwords, both preset by the constructor to fixed strings.
 */
using System;


namespace AMTProvisionTool
{
	public class AmtMEBxPasswordPair
	{
		public String currentMePassword;
		public String newMePassowrd;
		public AmtMEBxPasswordPair()
		{
            currentMePassword = "admin";
            newMePassowrd = "<NEW_MEBX_PASSWORD>";
		}
	}
}
