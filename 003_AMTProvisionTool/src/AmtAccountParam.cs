/*
 * Read-only bundle of an account type, user name and password, set once by the constructor and
 * read back through get-only properties.
 */
using System;

namespace AMTProvisionTool
{
	public class AmtAccountParam
	{
		private enumAccountType _type;
		private String _name;
		private String _password;

		public AmtAccountParam(enumAccountType type, String name, String password)
		{
			_type = type;
			_name = name;
			_password = password;
		}
		public enumAccountType Type
		{
			get
			{
				return _type;
			}
		}
		public String Name
		{
			get
			{
				return _name;
			}
		}
		public String Password
		{
			get
			{
				return _password;
			}
		}
	}
}
