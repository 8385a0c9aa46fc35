/*
 * Holds two small JSON-mapped records: a provider's initials with user type, user id and full
 * name, and a user id paired with a separate id.
 */
namespace BLUE.Abstract.Generic
{
	public class ProviderInitials
	{
		[Newtonsoft.Json.JsonProperty("_pi1")] public string FullName;
		[Newtonsoft.Json.JsonProperty("_pi2")] public string Initials;
		[Newtonsoft.Json.JsonProperty("_pi3")] public UserTypes UserType;
		[Newtonsoft.Json.JsonProperty("_pi4")] public int UserId;
		public ProviderInitials(string iInitials, UserTypes iUserType, int iUserId, string iFullName)
		{
			this.Initials = iInitials;
			this.UserType = iUserType;
			this.UserId = iUserId;
			this.FullName = iFullName;
		}

	}
	public class UserIds
	{
		[Newtonsoft.Json.JsonProperty("_ui1")] public int UserId;
		/// <summary>
		/// Starts at -1; no constructor here assigns it.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("_ui2")] public int id = -1;
		public UserIds(int iUserId)
		{
			this.UserId = iUserId;
		}
	}
}
