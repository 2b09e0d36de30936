using System;
using UnityEngine;

namespace CyroNor.Social
{
	/// <summary>
	/// A user's profile on a social network: every provider fills it, and the game reads it and
	/// sends it to the server (ToObject) or builds it from the server's data (FromObject).
	/// </summary>
	public class SocialUserProfile
	{
		public string id;
		public SocialNetworkType network_type;
		public string first_name;
		public string last_name;
		public string link;
		public string photo_small;
		public string photo_medium;
		public string photo_big;
		public int gender;
		public bool online;
		public Texture2D loaded_photo_small;

		public SocialUserProfile(string id, SocialNetworkType network_type)
		{
			this.id = id;
			// A profile without a network (a bot's) reads as NONE, so network_type is never null.
			this.network_type = (network_type != null ? network_type : new SocialNetworkType(SocialNetworkType.NONE));
		}

		/// <summary>
		/// A full name, split at its first space into the first and the last name.
		/// </summary>
		public string name
		{
			set
			{
				int space = value.IndexOf(' ');
				first_name = (space < 0 ? value : value.Substring(0, space));
				last_name = (space < 0 ? string.Empty : value.Substring(space + 1));
			}
		}

		/// <summary>
		/// The id behind the network's short code, e.g. "VK1001", so ids of different networks
		/// never clash.
		/// </summary>
		public string CombinedUserID
		{
			get { return network_type.StringID + id; }
		}

		public void LoadPhotoMedium(Action<Texture2D> callback)
		{
			CyroNor.Utils.SimpleImageLoader.Load(photo_medium, callback);
		}

		/// <summary>
		/// The profile under the names of the server's network info (DC_NetworkInfo).
		/// </summary>
		public ExpandoObject ToObject()
		{
			ExpandoObject data = new ExpandoObject();
			data["id"] = id;
			data["networktype"] = network_type.StringID;
			data["first_name"] = first_name;
			data["last_name"] = last_name;
			data["link"] = link;
			data["photo_small"] = photo_small;
			data["photo_medium"] = photo_medium;
			data["photo_big"] = photo_big;
			data["gender"] = gender;
			data["online"] = online;
			return data;
		}

		public static SocialUserProfile FromObject(ExpandoObject data)
		{
			SocialUserProfile profile = new SocialUserProfile(Convert.ToString(data["id"]), SocialNetworkType.FromStringID(data["networktype"] as string));
			profile.first_name = data["first_name"] as string;
			profile.last_name = data["last_name"] as string;
			profile.link = data["link"] as string;
			profile.photo_small = data["photo_small"] as string;
			profile.photo_medium = data["photo_medium"] as string;
			profile.photo_big = data["photo_big"] as string;
			profile.gender = Convert.ToInt32(data["gender"]);
			profile.online = Convert.ToBoolean(data["online"]);
			return profile;
		}
	}
}
