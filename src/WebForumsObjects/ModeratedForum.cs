/*
 * Pairs one forum, by id and name, with a moderator's username.
 */
namespace WebForums.WebForumsObjects
{
	public class ModeratedForum
	{
		public int ForumID;
		public string ForumName;
		public string Username;
	}
}
