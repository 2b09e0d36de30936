using System;
using System.Reflection;

namespace CyroNor.Social
{
	/// <summary>
	/// Calls the handlers of the social layer's events, each with a DataEventArgs.
	/// </summary>
	public class EventDispatcher
	{
		/// <summary>
		/// The text goes to the handlers as the data's "text" member.
		/// </summary>
		public void DispatchEvent(Delegate handler, string text)
		{
			ExpandoObject data = new ExpandoObject();
			data["text"] = text;
			DispatchEvent(handler, data);
		}

		public void DispatchEvent(Delegate handler, ExpandoObject data = null)
		{
			if (handler != null)
			{
				handler.DynamicInvoke(new DataEventArgs(data));
			}
		}

		/// <summary>
		/// Dispatches the SocialNetwork event of that name; an unknown name does nothing.
		/// </summary>
		public void DispatchEvent(string event_name, ExpandoObject data)
		{
			FieldInfo field = typeof(SocialNetwork).GetField(event_name, BindingFlags.Public | BindingFlags.Static);
			if (field != null)
			{
				DispatchEvent((Delegate)field.GetValue(null), data);
			}
		}
	}
}
