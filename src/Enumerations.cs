using System;

namespace WebForums
{
	public enum EmailTypeEnum { ChangedPassword, NewUserAccountCreated }

	public enum CreateUserStatus { Created, DuplicateUsername, InvalidFirstCharacter }

	// the values are the indexes of UserInfo's Forum View list
	public enum ForumViewOptions { Flat = 0, Mixed = 1, Threaded = 2 }

	public enum UserInfoEditMode { View, Edit }

	public class UserNotFoundException : Exception {}
}
