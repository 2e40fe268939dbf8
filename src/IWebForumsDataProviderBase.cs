/*
 * Declares the user and moderator operations the forum needs from storage. PostgreSqlDataProvider
 * implements every member, and DataProvider.Instance hands that implementation out.
 */
using WebForums.WebForumsObjects;

namespace WebForums
{
	public interface IWebForumsDataProviderBase
	{
		User GetUserInfo(string Username);
		/// <summary>
		/// In PostgreSqlDataProvider this is true only when a row was updated, which needs the
		/// current password to match.
		/// </summary>
		bool UpdateUserInfo(User user, string NewPassword);
		UserCollection GetUsersByFirstCharacter(string FirstCharacter);
		void UpdateUserInfoFromAdminPage(User user);
		ModeratedForumCollection GetForumsModeratedByUser(string Username);
		ModeratedForumCollection GetForumsNotModeratedByUser(string Username);
		void AddModeratedForumForUser(ModeratedForum forum);
		void RemoveModeratedForumForUser(ModeratedForum forum);
		bool ValidUser(User user);
		CreateUserStatus CreateNewUser(User user);
		int TotalNumberOfUserAccounts();
	}
}
