/*
 * Builds and sends a notification mail to one forum user. The address and name come from
 * Users.GetUserInfo, the subject and body come from the email type, and SmtpClient sends the
 * result.
 */
using System.Net.Mail;
using WebForums.WebForumsObjects;

namespace WebForums
{
	public class Emails
	{
		// The SMTP host, port and sender come from the mailSettings of the config file
		public static void SendEmail(string Username, EmailTypeEnum EmailType)
		{
			User user = Users.GetUserInfo(Username);
			MailMessage message = new MailMessage();
			message.To.Add(user.Email);

			// Only the two enum values are handled; any other value leaves Subject and Body unset,
			// and the message is still sent.
			switch (EmailType)
			{
				case EmailTypeEnum.ChangedPassword:
					message.Subject = "Your password has been changed";
					message.Body = "Hello " + user.Username + ",\n\nThe password of your forum account has been changed.\n";
					break;
				case EmailTypeEnum.NewUserAccountCreated:
					message.Subject = "Your new forum account";
					// The new-account body lists the stored password, which UsersTests reads back
					// from the saved mail.
					message.Body = "Hello " + user.Username + ",\n\nYour forum account has been created.\nUsername: " + user.Username + "\nPassword: " + user.Password + "\n";
					break;
			}

			new SmtpClient().Send(message);
		}
	}
}
