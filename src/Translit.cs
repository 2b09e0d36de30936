using System.Text;

/// <summary>
/// Writes Russian Cyrillic in Latin letters for players of other locales; other characters stay
/// as they are. A capital gives a capital first letter: "Щука Ёж" gives "Shchuka Yozh".
/// </summary>
public static class Translit
{
	private const string CYRILLIC = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
	private static readonly string[] LATIN = {
		"a", "b", "v", "g", "d", "e", "yo", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p",
		"r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya" };

	public static string Transliterate(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		StringBuilder result = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			char lower = char.ToLowerInvariant(c);
			int index = CYRILLIC.IndexOf(lower);
			if (index < 0)
			{
				result.Append(c);
			}
			else if (lower != c && LATIN[index].Length > 0)
			{
				result.Append(char.ToUpperInvariant(LATIN[index][0])).Append(LATIN[index], 1, LATIN[index].Length - 1);
			}
			else
			{
				result.Append(LATIN[index]);
			}
		}
		return result.ToString();
	}
}
