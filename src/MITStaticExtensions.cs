/// <summary>
/// String helpers for the log.
/// </summary>
public static class MITStaticExtensions
{
	/// <summary>
	/// Wraps a log line in Unity rich-text tags from a "key:value;" list: color and size give
	/// their tags, and style gives one tag per letter (b bold, i italic). For example
	/// "color:red;style:b" gives "&lt;color=red&gt;&lt;b&gt;text&lt;/b&gt;&lt;/color&gt;".
	/// </summary>
	public static string SetFormating(this string text, string format)
	{
		if (string.IsNullOrEmpty(format))
			return text;

		string open = string.Empty;
		string close = string.Empty;
		foreach (string pair in format.Split(';'))
		{
			int p = pair.IndexOf(':');
			if (p < 0)
				continue;
			string key = pair.Substring(0, p).Trim();
			string value = pair.Substring(p + 1).Trim();
			if (key == "color" || key == "size")
			{
				open += "<" + key + "=" + value + ">";
				close = "</" + key + ">" + close;
			}
			else if (key == "style")
			{
				foreach (char tag in value)
				{
					open += "<" + tag + ">";
					close = "</" + tag + ">" + close;
				}
			}
		}
		return open + text + close;
	}
}
