/*
 * Exercises the user profile page of the running site over HTTP. The tests view alice's profile
 * and post the edit form, then check what was stored and mailed through Users and the UsersTests
 * helpers. Each test starts from empty tables and creates alice itself.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WebForums.WebForumsObjects;
using Xunit;

namespace WebForums.Tests
{
	// Through the site that start.sh serves
	public class SiteTests
	{
		private const string Page = "http://127.0.0.1:8080/Default.aspx?username=alice";

		public SiteTests()
		{
			// xUnit builds a new instance for each test, so the tables are cleared before every
			// one.
			UsersTests.ClearTables();
		}

		// Fills in the edit form as a browser does and posts it back
		private static string PostEditForm(string Password, string NewPassword, string ConfirmNewPassword)
		{
			WebClient client = new WebClient();
			// The form is fetched first because an ASP.NET postback must send back the page's
			// __VIEWSTATE and __EVENTVALIDATION values.
			string html = client.DownloadString(Page + "&mode=edit");
			NameValueCollection form = new NameValueCollection();
			form["__VIEWSTATE"] = Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
			form["__EVENTVALIDATION"] = Regex.Match(html, "id=\"__EVENTVALIDATION\" value=\"([^\"]*)\"").Groups[1].Value;
			// The submit button's generated name is found by its caption; posting that name with
			// its value is what raises the update click.
			form[Regex.Match(html, "name=\"([^\"]*)\" value=\"Update User Information\"").Groups[1].Value] = "Update User Information";
			form["userInfo$txtPassword"] = Password;
			form["userInfo$txtEmail"] = "alice@example.org";
			form["userInfo$txtFakeEmail"] = "alice@fake.example";
			form["userInfo$txtUrl"] = "http://alice.example/";
			form["userInfo$txtSignature"] = "Hi<script>alert(1)</script>";
			// This selects item 2 of the Forum View list, which the edit test expects back as
			// Threaded.
			form["userInfo$lstForumView"] = "2";
			form["userInfo$lstTimeZone"] = "9";
			form["userInfo$chkEmailTracking"] = "on";
			form["userInfo$txtNewPassword"] = NewPassword;
			form["userInfo$txtConfirmNewPassword"] = ConfirmNewPassword;
			return Encoding.UTF8.GetString(client.UploadValues(Page + "&mode=edit", form));
		}

		[Fact]
		public void ViewShowsTheProfileAndSendsUnknownUsersAway()
		{
			User user = UsersTests.NewUser("alice");
			user.FakeEmail = "alice@fake.example";
			user.Url = "http://alice.example/";
			user.Signature = "Alice's <b>signature</b>";
			Users.UpdateUserInfoFromAdminPage(user);

			string html = new WebClient().DownloadString(Page);
			Assert.Contains("href=\"mailto:alice@fake.example\"", html);
			Assert.Contains("href=\"http://alice.example/\"", html);
			// The signature must come back HTML-encoded, with the quote and the tags encoded.
			Assert.Contains("Alice&#39;s &lt;b&gt;signature&lt;/b&gt;", html);
			Assert.Contains("User Since:", html);
			// Appending bob turns the username into alicebob, an account that does not exist.
			Assert.Contains("does not exist", new WebClient().DownloadString(Page + "bob"));
		}

		[Fact]
		public void EditSavesTheProfileAndMailsTheNewPassword()
		{
			User user = UsersTests.NewUser("alice");
			Assert.Contains("has been updated", PostEditForm(user.Password, "secret", "secret"));

			User stored = Users.GetUserInfo("alice");
			// Reading the stored row back shows that every posted field was saved and the script
			// tag was stripped from the signature.
			Assert.Equal("secret", stored.Password);
			Assert.Equal("alice@example.org", stored.Email);
			Assert.Equal("alice@fake.example", stored.FakeEmail);
			Assert.Equal("http://alice.example/", stored.Url);
			Assert.Equal("Hi", stored.Signature);
			Assert.Equal(ForumViewOptions.Threaded, stored.ForumView);
			Assert.Equal(9, stored.Timezone);
			Assert.True(stored.TrackPosts);
			Assert.Contains("password has been changed", UsersTests.MailTo(stored));
		}

		[Fact]
		public void EditIsRefusedWithAWrongOrMissingPasswordOrAnUnconfirmedNewOne()
		{
			User user = UsersTests.NewUser("alice");
			Assert.Contains("You have entered an incorrect password", PostEditForm("wrong", "", ""));
			Assert.Contains("You must enter your password to make any changes", PostEditForm("", "", ""));
			Assert.Contains("Your new password and confirmed password are not equal", PostEditForm(user.Password, "secret", "other"));
			// The email is still the one NewUser set, so none of the three refused posts saved
			// anything.
			Assert.Equal("alice@example.com", Users.GetUserInfo("alice").Email);
		}
	}
}
