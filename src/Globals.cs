/*
 * Static helpers for typed appSettings reads, a random temporary password and a beta notice label
 * for pages.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebForums
{
	public class Globals
	{
		public static int DBTimezone
		{
			// A missing dbTimezone gives 0, and a non-numeric one throws FormatException.
			get { return Convert.ToInt32(ConfigurationManager.AppSettings["dbTimezone"]); }
		}

		public static string MessagesPath
		{
			get { return ConfigurationManager.AppSettings["messagesPath"]; }
		}

		public static string ImagePath
		{
			get { return ConfigurationManager.AppSettings["imagePath"]; }
		}

		public static string CreateTemporaryPassword(int length)
		{
			const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			byte[] bytes = new byte[length];
			new RNGCryptoServiceProvider().GetBytes(bytes);

			char[] password = new char[length];
			for (int i = 0; i < length; i++)
				password[i] = chars[bytes[i] % chars.Length];
			return new string(password);
		}

		public static Control AddBetaMessage()
		{
			Label l = new Label();
			l.CssClass = "normalItalic";
			l.Text = "<br />This is a beta version of WebForums.";
			return l;
		}
	}
}
