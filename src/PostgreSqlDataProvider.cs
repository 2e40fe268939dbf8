/*
 * Implements the data provider with Npgsql. Every method goes through CreateCommand, which opens
 * its own connection and binds positional values as @p0, @p1 and so on. The caller then disposes
 * the command and that connection with using blocks, so no connection is shared between calls.
 * User rows are mapped by ReadUsers and forum rows by ReadForums, while writes use ExecuteNonQuery
 * and judge success by its row count.
 */
using System;
using System.Configuration;
using Npgsql;
using WebForums.WebForumsObjects;

namespace WebForums
{
	// The data provider for PostgreSQL; WebForums.sql holds its schema
	public class PostgreSqlDataProvider : IWebForumsDataProviderBase
	{
		private const string SetProfile = "UPDATE users SET email = @p1, fakeemail = @p2, url = @p3, signature = @p4, forumview = @p5, timezone = @p6, trackposts = @p7";

		// Opens a connection and binds the values to the parameters @p0, @p1, ...
		private static NpgsqlCommand CreateCommand(string sql, params object[] values)
		{
			NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.AppSettings["connectionString"]);
			connection.Open();

			NpgsqlCommand command = new NpgsqlCommand(sql, connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("p" + i, values[i]);
			return command;
		}

		/// <summary>
		/// Runs one statement and returns the affected row count; the nested using disposes the
		/// connection that CreateCommand opened.
		/// </summary>
		private static int ExecuteNonQuery(string sql, params object[] values)
		{
			using (NpgsqlCommand command = CreateCommand(sql, values))
			using (command.Connection)
				return command.ExecuteNonQuery();
		}

		private static UserCollection ReadUsers(string where, params object[] values)
		{
			UserCollection users = new UserCollection();
			using (NpgsqlCommand command = CreateCommand("SELECT username, password, email, fakeemail, url, signature, forumview, timezone, trackposts, datecreated FROM users " + where, values))
			using (command.Connection)
			using (NpgsqlDataReader reader = command.ExecuteReader())
				while (reader.Read())
				{
					// Columns are read by position, so this order must match the SELECT list;
					// forumview is stored as an int and cast to ForumViewOptions.
					User user = new User();
					user.Username = reader.GetString(0);
					user.Password = reader.GetString(1);
					user.Email = reader.GetString(2);
					user.FakeEmail = reader.GetString(3);
					user.Url = reader.GetString(4);
					user.Signature = reader.GetString(5);
					user.ForumView = (ForumViewOptions) reader.GetInt32(6);
					user.Timezone = reader.GetInt32(7);
					user.TrackPosts = reader.GetBoolean(8);
					user.DateCreated = reader.GetDateTime(9);
					users.Add(user);
				}
			return users;
		}

		// inOrNotIn: "IN" for the forums the user moderates, "NOT IN" for the others
		private static ModeratedForumCollection ReadForums(string inOrNotIn, string Username)
		{
			ModeratedForumCollection forums = new ModeratedForumCollection();
			// inOrNotIn is placed into the SQL text, and the only callers pass the literals IN and
			// NOT IN.
			using (NpgsqlCommand command = CreateCommand("SELECT forumid, name FROM forums WHERE forumid " + inOrNotIn + " (SELECT forumid FROM moderators WHERE username = @p0) ORDER BY name", Username))
			using (command.Connection)
			using (NpgsqlDataReader reader = command.ExecuteReader())
				while (reader.Read())
				{
					ModeratedForum forum = new ModeratedForum();
					forum.ForumID = reader.GetInt32(0);
					forum.ForumName = reader.GetString(1);
					// Forum rows carry no username, so each result is stamped with the username
					// that was asked about.
					forum.Username = Username;
					forums.Add(forum);
				}
			return forums;
		}

		public User GetUserInfo(string Username)
		{
			UserCollection users = ReadUsers("WHERE username = @p0", Username);
			if (users.Count == 0)
				throw new UserNotFoundException();
			return users[0];
		}

		// The current password must be user.Password; the stored one becomes NewPassword
		public bool UpdateUserInfo(User user, string NewPassword)
		{
			// One changed row means the username and current password matched; a wrong password or
			// an unknown user changes nothing and gives false.
			return ExecuteNonQuery(SetProfile + ", password = @p8 WHERE username = @p0 AND password = @p9", user.Username, user.Email, user.FakeEmail, user.Url, user.Signature, (int) user.ForumView, user.Timezone, user.TrackPosts, NewPassword, user.Password) == 1;
		}

		public UserCollection GetUsersByFirstCharacter(string FirstCharacter)
		{
			// The first letter is compared case-insensitively, so "b" and "B" match the same
			// users; an argument longer than one character matches none.
			return ReadUsers("WHERE lower(substr(username, 1, 1)) = lower(@p0) ORDER BY username", FirstCharacter);
		}

		public void UpdateUserInfoFromAdminPage(User user)
		{
			ExecuteNonQuery(SetProfile + " WHERE username = @p0", user.Username, user.Email, user.FakeEmail, user.Url, user.Signature, (int) user.ForumView, user.Timezone, user.TrackPosts);
		}

		public ModeratedForumCollection GetForumsModeratedByUser(string Username)
		{
			return ReadForums("IN", Username);
		}

		public ModeratedForumCollection GetForumsNotModeratedByUser(string Username)
		{
			return ReadForums("NOT IN", Username);
		}

		public void AddModeratedForumForUser(ModeratedForum forum)
		{
			// A row that conflicts with an existing one is skipped instead of raising an error.
			ExecuteNonQuery("INSERT INTO moderators (username, forumid) VALUES (@p0, @p1) ON CONFLICT DO NOTHING", forum.Username, forum.ForumID);
		}

		public void RemoveModeratedForumForUser(ModeratedForum forum)
		{
			ExecuteNonQuery("DELETE FROM moderators WHERE username = @p0 AND forumid = @p1", forum.Username, forum.ForumID);
		}

		public bool ValidUser(User user)
		{
			return ReadUsers("WHERE username = @p0 AND password = @p1", user.Username, user.Password).Count == 1;
		}

		public CreateUserStatus CreateNewUser(User user)
		{
			// A clash with an existing row inserts zero rows, which is reported as
			// DuplicateUsername; this method never returns InvalidFirstCharacter.
			int rows = ExecuteNonQuery("INSERT INTO users (username, email, fakeemail, url, signature, forumview, timezone, trackposts, password) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) ON CONFLICT DO NOTHING", user.Username, user.Email, user.FakeEmail, user.Url, user.Signature, (int) user.ForumView, user.Timezone, user.TrackPosts, user.Password);
			return (rows == 1) ? CreateUserStatus.Created : CreateUserStatus.DuplicateUsername;
		}

		public int TotalNumberOfUserAccounts()
		{
			using (NpgsqlCommand command = CreateCommand("SELECT count(*) FROM users"))
			using (command.Connection)
				return Convert.ToInt32(command.ExecuteScalar());
		}
	}
}
