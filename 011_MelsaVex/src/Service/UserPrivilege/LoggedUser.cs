namespace MelsaVex.Service.UserPrivilege
{
	/// <summary>
	/// The working mode of the service, following the privilege setting and the logged-on users.
	/// </summary>
	public enum ServiceWorkingMode
	{
		Unknown = 0,
		Advance,
		Standard
	}

	/// <summary>
	/// The login status of a tray program user; Stale means the user logged off.
	/// </summary>
	public enum UserStatus
	{
		LoggedOn = 0,
		Stale
	}

	/// <summary>
	/// A user logged onto the tray program, keyed by name in HVUserPrivilege.Users.
	/// </summary>
	public class LoggedUser
	{
		public string userName;
		public uint sessionId;
		public int flag;
		public UserStatus status;

		public LoggedUser(string userName, uint sessionId, int flag, UserStatus status)
		{
			this.userName = userName;
			this.sessionId = sessionId;
			this.flag = flag;
			this.status = status;
		}
	}
}
