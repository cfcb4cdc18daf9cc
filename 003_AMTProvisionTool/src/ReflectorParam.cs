/*
 * Mutable pair of a url string and an integer port, both set by the constructor and replaceable
 * through the properties.
 */
using System;

namespace AMTProvisionTool
{
	public class ReflectorParam
	{
		private String url;
		private int port;
		public ReflectorParam(String u, int p)
		{
			url = u;
			port = p;
		}
		public String Url
		{
			get
			{
				return url;
			}
			set
			{
				url = value;
			}
		}
		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}
	}
}
