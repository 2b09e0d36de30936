// Stand-in for the Facebook SDK for Unity's result types (Facebook.Unity).
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
		IEnumerable<string> To { get; }
	}

	/// <summary>
	/// An answer: the raw JSON text, or the error; an app request's recipients.
	/// </summary>
	internal class Result : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string RawResult { get; private set; }
		public string Error { get; private set; }
		public IEnumerable<string> To { get; private set; }

		public Result(string raw_result, string error, IEnumerable<string> to = null)
		{
			RawResult = raw_result;
			Error = error;
			To = to;
		}
	}
}
