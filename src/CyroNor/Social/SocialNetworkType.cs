/*
 * Wraps a social network identifier as a small mutable object holding one integer code, with a
 * matching two-letter string code and a display name for each network. Every write funnels into
 * mValue through the setID overloads, which turn unknown integers and unmatched strings into NONE,
 * so an instance only ever holds 0 to 10 or 100. The static lookup methods translate between
 * integer codes, string codes and display names with linear if-chains, and the instance properties
 * use them too. The Equals overloads and the == and != operators let an instance be compared with
 * another instance, an int, a string code or any object.
 */
using System;
using UnityEngine;

namespace CyroNor.Social
{
	public class SocialNetworkType
	{
		public const int NONE = 0;
		public const int VKONTAKTE = 1;
		public const int MAILRU = 2;
		public const int ODNOKLASSNIKI = 3;
		public const int FACEBOOK = 4;
		public const int STUDIVZ = 5;
		public const int FOTOSTRANA = 6;
		public const int NEXTGAME = 7;
		public const int NASZA_KLASA = 8;
		public const int KONGREGATE = 9;
		public const int YAHOO_MOBAGE = 10;
		public const int UNITY_SOCIAL_API = 100;
		/// <summary>
		/// Upper bound of the contiguous range accepted by setID(int). UNITY_SOCIAL_API lies
		/// outside it and is let in by a separate check, so a new code above 10 needs this bound
		/// raised as well as an entry in every lookup chain.
		/// </summary>
		private const int MAX_VALUE = 10;
		
		public const string STRING_NONE = "";
		/// <summary>
		/// Two-letter codes paired one to one with the integer constants above. The three static
		/// lookup methods and FromStringID must all be kept in step when a network is added.
		/// </summary>
		public const string STRING_VKONTAKTE = "VK";
		public const string STRING_MAILRU = "MM";
		public const string STRING_ODNOKLASSNIKI = "OD";
		public const string STRING_FACEBOOK = "FB";
		public const string STRING_STUDIVZ = "VZ";
		public const string STRING_FOTOSTRANA = "FS";
		public const string STRING_NEXTGAME = "NG";
		public const string STRING_NASZA_KLASA = "NK";
		public const string STRING_KONGREGATE = "KG";
		public const string STRING_YAHOO_MOBAGE = "YJ";
		public const string STRING_UNITY_SOCIAL_API = "AN";
		
		/// <summary>
		/// Backing integer code. Every write goes through setID or the StringID setter, which keep
		/// it within the accepted set.
		/// </summary>
		private int mValue;
		
		/// <summary>
		/// Goes through the id property and so through setID(int): new SocialNetworkType(7) holds
		/// NEXTGAME, while 11 or -1 becomes NONE.
		/// </summary>
		public SocialNetworkType(int id = 0)
		{
			this.id = id;
		}
		
		/// <summary>
		/// Accepts an instance or a string code. Any other object, including a boxed int, ends up
		/// as NONE because setID(object) has no int branch.
		/// </summary>
		public SocialNetworkType(object id)
		{
			this.setID(id);
		}
		
		public int id
		{
			get { return mValue; }
			set { this.setID(value); }
		}
		
		/// <summary>
		/// Accepts 0 to 10 and 100. Anything else, for example 50, is stored as NONE rather than
		/// rejected.
		/// </summary>
		public void setID(int value)
		{
			if ((value >= 0 && value <= SocialNetworkType.MAX_VALUE) || value == SocialNetworkType.UNITY_SOCIAL_API)
			{
				mValue = value;
			} 
			else
			{
				mValue = SocialNetworkType.NONE;
			}
		}

		/// <summary>
		/// Copies the other instance's code, which is already in the accepted set, so no range
		/// check is repeated.
		/// </summary>
		public void setID(SocialNetworkType value)
		{
			mValue = value.id;
		}
		
		/// <summary>
		/// Unmatched strings, null included, map to NONE through GetIDByStringID.
		/// </summary>
		public void setID(string value)
		{
			StringID = value;
		}
		
		/// <summary>
		/// Dispatches on runtime type: an instance goes to the SocialNetworkType overload and a
		/// string to the string overload. Everything else is cleared to NONE.
		/// </summary>
		public void setID(object value)
		{
			if (value is SocialNetworkType)
			{
				this.setID(value as SocialNetworkType);
			}
			else if (value is string)
			{
				this.setID(value as string);
			}
			else
			{
				mValue = SocialNetworkType.NONE;
			}
		}
		
		/// <summary>
		/// String-code view of the same mValue. Setting "FB" and reading back gives "FB", while
		/// setting an unknown code stores NONE.
		/// </summary>
		public string StringID
		{
			get { return GetNetworkStringID(mValue); }
			set { mValue = GetIDByStringID(value); }
		}
		
		/// <summary>
		/// Compares raw codes, so an out-of-range int never matches. Equals(11) is false even on
		/// new SocialNetworkType(11), which holds NONE.
		/// </summary>
		public bool Equals(int id)
		{
			return (this.id == id);
		}
		
		public bool Equals(SocialNetworkType value)
		{
			return (value != null && this.id == value.id);
		}
		
		/// <summary>
		/// Compares string codes case-sensitively: an instance holding FACEBOOK equals "FB" but not
		/// "fb".
		/// </summary>
		public bool Equals(string id)
		{
			return (this.StringID == id);
		}
		
		/// <summary>
		/// Any argument that is not an instance is turned into a string and compared as a string
		/// code. "KG" matches KONGREGATE, but a boxed int such as 9 becomes "9" and matches
		/// nothing.
		/// </summary>
		public bool Equals(object id)
		{
			if (id == null)
			{
				return false;
			}
			else if (id is SocialNetworkType)
			{
				return this.Equals(id as SocialNetworkType);
			}
			else
			{
				return this.Equals(Convert.ToString(id));
			}
		}
		
		/// <summary>
		/// Yields the two-letter code, not the integer.
		/// </summary>
		public string ToString()
		{
			return this.StringID;
		}
		
		public int ValueOf()
		{
			return this.id;
		}
		
		/// <summary>
		/// Same as constructing from GetIDByStringID's result. Anything unmatched, null included,
		/// yields a new NONE instance rather than null.
		/// </summary>
		public static SocialNetworkType FromStringID(string network_string_id)
		{
			if (network_string_id == STRING_VKONTAKTE)
				return new SocialNetworkType(SocialNetworkType.VKONTAKTE);
			else if (network_string_id == STRING_MAILRU)
				return new SocialNetworkType(SocialNetworkType.MAILRU);
			else if (network_string_id == STRING_ODNOKLASSNIKI)
				return new SocialNetworkType(SocialNetworkType.ODNOKLASSNIKI);
			else if (network_string_id == STRING_FACEBOOK)
				return new SocialNetworkType(SocialNetworkType.FACEBOOK);
			else if (network_string_id == STRING_STUDIVZ)
				return new SocialNetworkType(SocialNetworkType.STUDIVZ);
			else if (network_string_id == STRING_FOTOSTRANA)
				return new SocialNetworkType(SocialNetworkType.FOTOSTRANA);
			else if (network_string_id == STRING_NEXTGAME)
				return new SocialNetworkType(SocialNetworkType.NEXTGAME);
			else if (network_string_id == STRING_NASZA_KLASA)
				return new SocialNetworkType(SocialNetworkType.NASZA_KLASA);
			else if (network_string_id == STRING_KONGREGATE)
				return new SocialNetworkType(SocialNetworkType.KONGREGATE);
			else if (network_string_id == STRING_YAHOO_MOBAGE)
				return new SocialNetworkType(SocialNetworkType.YAHOO_MOBAGE);
			else if (network_string_id == STRING_UNITY_SOCIAL_API)
				return new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API);
			
			return new SocialNetworkType(SocialNetworkType.NONE);
		}
		
		/// <summary>
		/// Exact, case-sensitive match against the string codes. The codes are all distinct, so the
		/// order of the checks does not change the result.
		/// </summary>
		public static int GetIDByStringID(string network_string_id)
		{
			if (network_string_id == STRING_VKONTAKTE)
				return SocialNetworkType.VKONTAKTE;
			else if (network_string_id == STRING_MAILRU)
				return SocialNetworkType.MAILRU;
			else if (network_string_id == STRING_ODNOKLASSNIKI)
				return SocialNetworkType.ODNOKLASSNIKI;
			else if (network_string_id == STRING_FACEBOOK)
				return SocialNetworkType.FACEBOOK;
			else if (network_string_id == STRING_STUDIVZ)
				return SocialNetworkType.STUDIVZ;
			else if (network_string_id == STRING_FOTOSTRANA)
				return SocialNetworkType.FOTOSTRANA;
			else if (network_string_id == STRING_NEXTGAME)
				return SocialNetworkType.NEXTGAME;
			else if (network_string_id == STRING_NASZA_KLASA)
				return SocialNetworkType.NASZA_KLASA;
			else if (network_string_id == STRING_KONGREGATE)
				return SocialNetworkType.KONGREGATE;
			else if (network_string_id == STRING_YAHOO_MOBAGE)
				return SocialNetworkType.YAHOO_MOBAGE;
			else if (network_string_id == STRING_UNITY_SOCIAL_API)
				return SocialNetworkType.UNITY_SOCIAL_API;
			
			return SocialNetworkType.NONE;
		}
		
		/// <summary>
		/// Inverse of GetIDByStringID. Codes outside the known set, such as 42, return
		/// string.Empty.
		/// </summary>
		public static string GetNetworkStringID(int network_type)
		{
			if (network_type == SocialNetworkType.VKONTAKTE)
				return SocialNetworkType.STRING_VKONTAKTE;
			else if (network_type == SocialNetworkType.MAILRU)
				return SocialNetworkType.STRING_MAILRU;
			else if (network_type == SocialNetworkType.ODNOKLASSNIKI)
				return SocialNetworkType.STRING_ODNOKLASSNIKI;
			else if (network_type == SocialNetworkType.FACEBOOK)
				return SocialNetworkType.STRING_FACEBOOK;
			else if (network_type == SocialNetworkType.STUDIVZ)
				return SocialNetworkType.STRING_STUDIVZ;
			else if (network_type == SocialNetworkType.FOTOSTRANA)
				return SocialNetworkType.STRING_FOTOSTRANA;
			else if (network_type == SocialNetworkType.NEXTGAME)
				return SocialNetworkType.STRING_NEXTGAME;
			else if (network_type == SocialNetworkType.NASZA_KLASA)
				return SocialNetworkType.STRING_NASZA_KLASA;
			else if (network_type == SocialNetworkType.KONGREGATE)
				return SocialNetworkType.STRING_KONGREGATE;
			else if (network_type == SocialNetworkType.YAHOO_MOBAGE)
				return SocialNetworkType.STRING_YAHOO_MOBAGE;
			else if (network_type == SocialNetworkType.UNITY_SOCIAL_API)
				return SocialNetworkType.STRING_UNITY_SOCIAL_API;
			
			return string.Empty;
		}
		
		/// <summary>
		/// Display name for each code, some in Cyrillic. UNITY_SOCIAL_API is shown as "Local", and
		/// an unknown code returns string.Empty.
		/// </summary>
		public static string GetFullNetworkName(int networktype)
		{
			if (networktype == SocialNetworkType.VKONTAKTE)
				return "ВКонтакте";
			else if (networktype == SocialNetworkType.MAILRU)
				return "Мой Мир";
			else if (networktype == SocialNetworkType.ODNOKLASSNIKI)
				return "Одноклассники";
			else if (networktype == SocialNetworkType.FACEBOOK)
				return "Facebook";
			else if (networktype == SocialNetworkType.STUDIVZ)
				return "StudiVZ";
			else if (networktype == SocialNetworkType.FOTOSTRANA)
				return "Фотострана";
			else if (networktype == SocialNetworkType.NEXTGAME)
				return "NextGame";
			else if (networktype == SocialNetworkType.NASZA_KLASA)
				return "Nasza Klasa";
			else if (networktype == SocialNetworkType.KONGREGATE)
				return "Kongregate";
			else if (networktype == SocialNetworkType.YAHOO_MOBAGE)
				return "Yahoo! Mobage";
			else if (networktype == SocialNetworkType.UNITY_SOCIAL_API)
				return "Local";
			
			return string.Empty;
		}
		
		/// <summary>
		/// Chains the two lookups: "NG" gives "NextGame", and an unmatched code goes through NONE
		/// to string.Empty.
		/// </summary>
		public static string GetFullNetworkNameByStringID(string network_string_id)
		{
			return GetFullNetworkName(SocialNetworkType.GetIDByStringID(network_string_id));
		}
		
		/// <summary>
		/// The null checks use object.Equals rather than == so they do not re-enter these
		/// overloads. Two nulls are equal, and a non-null left side defers to
		/// Equals(SocialNetworkType).
		/// </summary>
		public static bool operator == (SocialNetworkType x, SocialNetworkType y)
		{
			if (object.Equals(x, null))
			{
				return object.Equals(y, null);
			} 
			else
			{
				return x.Equals(y);
			}
		}
		
		/// <summary>
		/// A null instance is treated as NONE here, so a null reference == 0 is true.
		/// </summary>
		public static bool operator == (SocialNetworkType x, int y)
		{
			if (object.Equals(x, null))
			{
				return (y == SocialNetworkType.NONE);
			} 
			else
			{
				return x.Equals(y);
			}
		}
		
		/// <summary>
		/// Covers comparisons with strings and other objects. With a non-null left side, y's static
		/// type selects Equals(object), so instance == "VK" compares string codes.
		/// </summary>
		public static bool operator == (SocialNetworkType x, object y)
		{
			if (object.Equals(x, null))
			{
				return object.Equals(y, null);
			} 
			else
			{
				return x.Equals(y);
			}
		}
		
		/// <summary>
		/// Negations of the matching == overloads, with the same null handling.
		/// </summary>
		public static bool operator != (SocialNetworkType x, SocialNetworkType y)
		{
			if (object.Equals(x, null))
			{
				return !object.Equals(y, null);
			} 
			else
			{
				return !x.Equals(y);
			}
		}
		
		public static bool operator != (SocialNetworkType x, int y)
		{
			if (object.Equals(x, null))
			{
				return (y != SocialNetworkType.NONE);
			} 
			else
			{
				return !x.Equals(y);
			}
		}
		
		public static bool operator != (SocialNetworkType x, object y)
		{
			if (object.Equals(x, null))
			{
				return !object.Equals(y, null);
			} 
			else
			{
				return !x.Equals(y);
			}
		}
	}
}
