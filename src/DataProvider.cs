/*
 * Instance builds a fresh PostgreSqlDataProvider on every call, typed as
 * IWebForumsDataProviderBase.
 */
namespace WebForums
{
	public class DataProvider
	{
		public static IWebForumsDataProviderBase Instance()
		{
			return new PostgreSqlDataProvider();
		}
	}
}
