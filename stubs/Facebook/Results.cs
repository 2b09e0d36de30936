// Stand-in for the Facebook SDK for Unity's result types (Facebook.Unity).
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
	}

	/// <summary>
	/// An answer: the raw JSON text, or the error.
	/// </summary>
	internal class Result : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string RawResult { get; private set; }
		public string Error { get; private set; }

		public Result(string raw_result, string error)
		{
			RawResult = raw_result;
			Error = error;
		}
	}
}
