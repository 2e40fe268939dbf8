/*
 * A plain list of User, as returned by the user queries.
 */
using System.Collections.Generic;

namespace WebForums.WebForumsObjects
{
	public class UserCollection : List<User> {}
}
