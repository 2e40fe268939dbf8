/*
 * Holds one user account as stored; the optional text fields start empty rather than null.
 */
using System;

namespace WebForums.WebForumsObjects
{
	public class User
	{
		public string Username;
		public string Password;
		public string Email = "";
		public string FakeEmail = "";
		public string Url = "";
		public string Signature = "";
		public ForumViewOptions ForumView;
		public int Timezone;
		public bool TrackPosts;
		public DateTime DateCreated;
	}
}
