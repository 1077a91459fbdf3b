/*
 * Holds proxy connection settings as plain, unvalidated string properties; even Port is text.
 */
using Torrarix.LM.Model;

namespace Torrarix.LM.Model
{
	public class ProxyInformation
	{
		public string HostName
		{
			get;
			set;
		}
		public string Port
		{
			get;
			set;
		}
		public string UserName
		{
			get;
			set;
		}
		public string Password
		{
			get;
			set;
		}
		public string Domain
		{
			get;
			set;
		}
	}
}
