/*
 * Tests the Users operations against the PostgreSQL database named in the config file. Every test
 * starts on empty tables, and parallel runs are turned off because all tests share those tables
 * and the mail folder. NewUser creates accounts the way the forum does, Sql runs raw setup
 * statements, and MailTo finds the mail saved for a user. One test runs inside a separate ASP.NET
 * host because the call it checks redirects the current request.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Npgsql;
using WebForums.WebForumsObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebForums.Tests
{
	public class UsersTests
	{
		public UsersTests()
		{
			ClearTables();
		}

		// Each test starts on empty tables, so that the accounts stay within the edition's limit of five
		internal static void ClearTables()
		{
			// moderators is emptied first, ahead of the forums and users that its rows name.
			Sql("DELETE FROM moderators; DELETE FROM forums; DELETE FROM users");
		}

		internal static void Sql(string sql)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.AppSettings["connectionString"]))
			{
				connection.Open();
				new NpgsqlCommand(sql, connection).ExecuteNonQuery();
			}
		}

		// Creates the account as the forum does and answers it as stored, with its temporary password
		internal static User NewUser(string Username)
		{
			User user = new User();
			user.Username = Username;
			user.Email = Username + "@example.com";
			// Asserting Created here stops the test at once if account setup fails.
			Assert.Equal(CreateUserStatus.Created, Users.CreateNewUser(user));
			return Users.GetUserInfo(Username);
		}

		internal static string MailTo(User user)
		{
			string[] files = Directory.GetFiles("/tmp/webforums-mail", "*.eml");
			// Files are sorted by name and scanned from the last, so the last-named mail addressed
			// to the user is returned; the result is null when none matches.
			Array.Sort(files);
			for (int i = files.Length - 1; i >= 0; i--)
			{
				string mail = File.ReadAllText(files[i]);
				if (mail.IndexOf("To: " + user.Email) >= 0)
					return mail;
			}
			return null;
		}

		[Fact]
		public void CreateNewUserMailsThePasswordThatValidUserAccepts()
		{
			User user = NewUser("alice");
			// The temporary password is expected to be 10 characters long.
			Assert.Equal(10, user.Password.Length);
			Assert.Contains("Password: " + user.Password, MailTo(user));

			User login = new User();
			login.Username = "alice";
			login.Password = user.Password;
			Assert.True(Users.ValidUser(login));
			login.Password = "wrong";
			Assert.False(Users.ValidUser(login));
		}

		[Fact]
		public void CreateNewUserRefusesADigitFirstAndATakenUsername()
		{
			User user = new User();
			user.Username = "1alice";
			Assert.Equal(CreateUserStatus.InvalidFirstCharacter, Users.CreateNewUser(user));

			NewUser("alice");
			user.Username = "alice";
			Assert.Equal(CreateUserStatus.DuplicateUsername, Users.CreateNewUser(user));
			// A count of 1 shows that neither refused attempt inserted a row.
			Assert.Equal(1, Users.TotalNumberOfUserAccounts());
		}

		[Fact]
		public void ValidUserRedirectsToNeedToUpgradeWithMoreThanFiveAccounts()
		{
			User user = NewUser("user0");
			// user0 through user5 make six accounts, one more than the limit of five.
			for (int i = 1; i <= 5; i++)
				NewUser("user" + i);

			// ValidUser redirects through the request, so it runs where ASP.NET hosts it
			WebHost host = (WebHost) ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", AppDomain.CurrentDomain.BaseDirectory + "/..");
			Assert.Equal("False /Messages/NeedToUpgrade.aspx?reason=userlogin", host.ValidUserAndRedirect(user.Username, user.Password));
		}

		/// <summary>
		/// Derives from MarshalByRefObject so the test can call into it across the hosted
		/// application's domain.
		/// </summary>
		public class WebHost : MarshalByRefObject
		{
			public string ValidUserAndRedirect(string Username, string Password)
			{
				// A fresh HttpContext with an empty request and a discarded response gives
				// ValidUser a request it can redirect.
				HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
				User user = new User();
				user.Username = Username;
				user.Password = Password;
				// Returns the result and the redirect target as one string, such as "False"
				// followed by the path.
				return Users.ValidUser(user) + " " + HttpContext.Current.Response.RedirectLocation;
			}
		}

		[Fact]
		public void GetUserInfoThrowsForAnUnknownUser()
		{
			NewUser("alice");
			Assert.Equal("alice@example.com", Users.GetUserInfo("alice").Email);
			Assert.Throws<UserNotFoundException>(() => Users.GetUserInfo("bob"));
		}

		[Fact]
		public void GetUsersByFirstCharacterListsThemInOrder()
		{
			NewUser("bob");
			NewUser("alice");
			NewUser("bea");
			UserCollection users = Users.GetUsersByFirstCharacter("b");
			Assert.Equal(2, users.Count);
			// Only the two names starting with b come back, sorted with bea before bob.
			Assert.Equal("bea", users[0].Username);
			Assert.Equal("bob", users[1].Username);
		}

		[Fact]
		public void UpdateUserInfoNeedsThePasswordAndStripsScript()
		{
			User user = NewUser("alice");
			string password = user.Password;
			user.Signature = "Hi<script>alert(1)</script>!";
			user.Password = "wrong";
			Assert.False(Users.UpdateUserInfo(user, "wrong"));
			// The refused update leaves the signature empty, as it was at creation.
			Assert.Equal("", Users.GetUserInfo("alice").Signature);

			user.Password = password;
			// Passing the current password as the new one keeps it unchanged while the profile is
			// saved with the script tag removed.
			Assert.True(Users.UpdateUserInfo(user, password));
			Assert.Equal("Hi!", Users.GetUserInfo("alice").Signature);
		}

		[Fact]
		public void UpdateUserInfoFromAdminPageSavesWithoutPassword()
		{
			User user = NewUser("alice");
			user.Password = null;
			user.Url = "http://example.com/";
			user.ForumView = ForumViewOptions.Threaded;
			user.Timezone = -5;
			Users.UpdateUserInfoFromAdminPage(user);

			User stored = Users.GetUserInfo("alice");
			Assert.Equal("http://example.com/", stored.Url);
			Assert.Equal(ForumViewOptions.Threaded, stored.ForumView);
			Assert.Equal(-5, stored.Timezone);
		}

		[Fact]
		public void ModeratorsAreAddedAndRemoved()
		{
			NewUser("alice");
			Sql("INSERT INTO forums (forumid, name) VALUES (1, 'General'), (2, 'News')");
			ModeratedForum forum = new ModeratedForum();
			forum.Username = "alice";
			forum.ForumID = 2;
			Users.AddModeratedForumForUser(forum);

			Assert.Equal("News", Assert.Single(Users.GetForumsModeratedByUser("alice")).ForumName);
			// Forum 1, General, is the one left unmoderated.
			Assert.Equal("General", Users.GetForumsNotModeratedByUser("alice")[0].ForumName);

			Users.RemoveModeratedForumForUser(forum);
			Assert.Empty(Users.GetForumsModeratedByUser("alice"));
			Assert.Equal(2, Users.GetForumsNotModeratedByUser("alice").Count);
		}

		[Fact]
		public void TotalNumberOfUserAccountsCountsThem()
		{
			NewUser("alice");
			NewUser("bob");
			Assert.Equal(2, Users.TotalNumberOfUserAccounts());
		}

		[Fact]
		public void AdjustForTimezoneShiftsFromTheDatabaseTimezone()
		{
			DateTime time = new DateTime(2004, 6, 1, 12, 0, 0);
			User user = new User();
			user.Timezone = -5;
			Assert.Equal(time.AddHours(-5).ToString(), Users.AdjustForTimezone(time, user));
			// 12:00 shifted by 9 hours formats as 21:00 on the same day.
			Assert.Equal("2004-06-01 21:00", Users.AdjustForTimezone(time, 9, "yyyy-MM-dd HH:mm"));
		}
	}
}
