/*
 * Most methods here fetch DataProvider.Instance() and pass the call straight through to it, adding
 * work before or after some of them. The AdjustForTimezone overloads instead shift a stored time
 * by the gap between a user's offset and Globals.DBTimezone. Profile updates strip script blocks
 * from the signature and URL and mail the user after a password change. Account creation checks
 * the username's first letter, sets a temporary password and mails the user. Login checks count
 * all accounts first and redirect once there are more than five.
 */
using System;
using System.Text.RegularExpressions;
using WebForums.WebForumsObjects;

namespace WebForums
{
	public class Users
	{
		public static User GetUserInfo(string Username)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();
			
			return data.GetUserInfo(Username);
		}

		/// <summary>
		/// Shifts by whole hours: the offset is the user's zone minus Globals.DBTimezone, so with a
		/// database zone of -8 and a user zone of -5 a stored 10:00 becomes 13:00; this overload
		/// and the int one use the default ToString format, the other two take a format string.
		/// </summary>
		public static string AdjustForTimezone(DateTime dtAdjust, User user)
		{
			int iOffset = user.Timezone - Globals.DBTimezone;
			return dtAdjust.AddHours(iOffset).ToString();
		}
		public static string AdjustForTimezone(DateTime dtAdjust, int TimezoneOffset)
		{
			int iOffset = TimezoneOffset - Globals.DBTimezone;
			return dtAdjust.AddHours(iOffset).ToString();
		}

		public static string AdjustForTimezone(DateTime dtAdjust, User user, string format)
		{
			int iOffset = user.Timezone - Globals.DBTimezone;
			return dtAdjust.AddHours(iOffset).ToString(format);
		}
		public static string AdjustForTimezone(DateTime dtAdjust, int TimezoneOffset, string format)
		{
			int iOffset = TimezoneOffset - Globals.DBTimezone;
			return dtAdjust.AddHours(iOffset).ToString(format);
		}

		/// <summary>
		/// user.Password must hold the current password the user typed; NewPassword is either a new
		/// one or that same value, and the UserInfo control reports a false result as a wrong
		/// password.
		/// </summary>
		public static bool UpdateUserInfo(User user, string NewPassword)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			// Whole script blocks are removed case-insensitively and across line breaks; the lazy
			// match stops at the first closing tag, so two blocks are removed one by one.
			user.Signature = Regex.Replace(user.Signature, "<script((.|\n)*?)</script>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			user.Url = Regex.Replace(user.Url, "<script((.|\n)*?)</script>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// If the new password is not the same as the current password send an email to the user so they know
			// that their password has been changed.
			if (user.Password != NewPassword)
			{
				// The change email goes out only when the password differs and the provider
				// returned true.
				bool retVal = data.UpdateUserInfo(user, NewPassword);
				if (retVal)
					Emails.SendEmail(user.Username, EmailTypeEnum.ChangedPassword);
				return retVal;
			}
			else
				return data.UpdateUserInfo(user, NewPassword);
		}

		public static UserCollection GetUsersByFirstCharacter(string FirstCharacter)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			return data.GetUsersByFirstCharacter(FirstCharacter);
		}

		public static void UpdateUserInfoFromAdminPage(User user)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			data.UpdateUserInfoFromAdminPage(user);
		}

		public static ModeratedForumCollection GetForumsModeratedByUser(string Username)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			return data.GetForumsModeratedByUser(Username);
		}

        public static ModeratedForumCollection GetForumsNotModeratedByUser(string Username)
        {
            IWebForumsDataProviderBase data = DataProvider.Instance();

            return data.GetForumsNotModeratedByUser(Username);
        }

		public static void AddModeratedForumForUser(ModeratedForum forum)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			data.AddModeratedForumForUser(forum);
		}

		public static void RemoveModeratedForumForUser(ModeratedForum forum)
		{
			IWebForumsDataProviderBase data = DataProvider.Instance();

			data.RemoveModeratedForumForUser(forum);
		}

		/// <summary>
		/// Needs a live HTTP request: with 6 or more accounts it redirects to the upgrade page and
		/// returns false without checking the credentials.
		/// </summary>
		public static bool ValidUser(User user)
		{
			// First see if there are more than 5 users - if so redirect to the NeedToUpgrade page
			if (TotalNumberOfUserAccounts() > 5)
			{
				System.Web.HttpContext.Current.Response.Redirect(Globals.MessagesPath + "NeedToUpgrade.aspx?reason=userlogin");
				return false;
			}

			IWebForumsDataProviderBase data = DataProvider.Instance();

			return data.ValidUser(user);
		}

		/// <summary>
		/// The first-character test runs before the provider is touched, so a name like "9lives"
		/// returns InvalidFirstCharacter with nothing stored; only ASCII letters pass.
		/// </summary>
		public static CreateUserStatus CreateNewUser(User user)
		{
			// First make sure that the user's first character of their username is a letter
			if (Regex.IsMatch(user.Username, @"^[A-Za-z].*") == false)
				return CreateUserStatus.InvalidFirstCharacter;

			IWebForumsDataProviderBase data = DataProvider.Instance();

			// Create a temporary password for the user - this password will entered into the DB
			// and emailed to the user
			user.Password = Globals.CreateTemporaryPassword(10);

			// Any password the caller set was replaced by the 10-character temporary one above;
			// the email is sent only for Created, and other statuses return without mail.
			CreateUserStatus status = data.CreateNewUser(user);

			if (status == CreateUserStatus.Created)
				Emails.SendEmail(user.Username, EmailTypeEnum.NewUserAccountCreated);

			return status;
		}

        public static int TotalNumberOfUserAccounts()
        {
			IWebForumsDataProviderBase data = DataProvider.Instance();

			return data.TotalNumberOfUserAccounts();
        }
	}
}
