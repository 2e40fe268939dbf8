/*
 * A plain list of ModeratedForum, as returned by the forum queries.
 */
using System.Collections.Generic;

namespace WebForums.WebForumsObjects
{
	public class ModeratedForumCollection : List<ModeratedForum> {}
}
