// Stand-in for the Odnoklassniki Unity SDK's API response (Odnoklassniki.HTTP.Response).
using System.Collections;

namespace Odnoklassniki.HTTP
{
	/// <summary>
	/// An API answer: its list, or an error.
	/// </summary>
	public class Response
	{
		public ArrayList Array = new ArrayList();
		public string Error;
	}
}
