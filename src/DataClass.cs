/*
 * Maps ExpandoObject trees onto plain objects by reflection, and turns objects back into JSON
 * through LitJson. Parse<T>(obj) makes a fresh T and hands it to Parse<T>(obj, data), which walks
 * the public fields, converts scalars, and recurses into nested objects and list items, so every
 * nested class is filled the same way. Fields the source lacks keep their current values, which
 * lets callers reuse an existing object for partial updates.
 */
using LitJson;
using CyroNor;
using System;
using UnityEngine;
using Debug = CyroNor.Debug;

public class DataClass
{
	public string type;
	public string errorCode;

	public DataClass()
	{
		type = string.Empty;
		errorCode = string.Empty;
	}

	public static string ToJson<T>(T data)
	{
		return JsonMapper.ToJson(data);
	}

	/// <summary>
	/// Any exception while filling discards the half-filled object and returns a new default T, so
	/// a failed parse looks like an empty one apart from the logged error.
	/// </summary>
	public static T Parse<T>(ExpandoObject obj)
	{
		T ret = (T)Activator.CreateInstance(typeof(T));
		try
		{
			ret = Parse<T>(obj, ret);
		}
		catch (Exception e)
		{
			ret = (T)Activator.CreateInstance(typeof(T));
			Debug.LogError("[DataClass] Parsing error: " + e.Message + "\n" + e.StackTrace);
		}
		return ret;
	}

    public static T Parse<T>(ExpandoObject obj, T data)
	{
        if (data == null)
        {
            Debug.Log("WTF");
        }

        // Reads the runtime type, not T, so recursive calls typed as object still see the real
        // class's fields.
        Type type = data.GetType();
		var fields = type.GetFields();

		foreach (var field in fields)
		{
            if (obj == null)
            {
                Debug.Log("WTF");
            }

            // Only members present in obj are written; absent ones keep their value, which is how
            // UpdateFields applies partial data.
            if (obj.HasMember(field.Name))
			{
				string name = field.Name;

                if(data is DC_QuestTask && name.Equals("value"))
                {
                    (data as DC_QuestTask).value = obj[name];
                }
                else if (field.FieldType == typeof(string))
				{
					field.SetValue(data, Convert.ToString(obj[name]));
				}
				else if (field.FieldType == typeof(int))
				{
					field.SetValue(data, Convert.ToInt32(obj[name]));
				}
				else if (field.FieldType == typeof(float))
				{
					field.SetValue(data, Convert.ToSingle(obj[name]));
				}
				else if (field.FieldType == typeof(double))
				{
					field.SetValue(data, Convert.ToDouble(obj[name]));
				}
				else if (field.FieldType == typeof(bool))
				{
					field.SetValue(data, Convert.ToBoolean(obj[name]));
				}
				else if (field.FieldType == typeof(object[]))
				{
					Debug.Log("========== System.Object[] =============> " + name);
				}
				else if (field.FieldType.Name.IndexOf("List") == 0)
				{
					// Any field type whose name starts with List is treated as a generic list: a
					// new list of its first type argument replaces the old one, built from the
					// source ArrayList.
					Type[] genericTypes = field.FieldType.GetGenericArguments();
					Type genericType = genericTypes[0];
					System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(genericType));

					var list_obj = (System.Collections.ArrayList)obj[name];
					foreach (object val in list_obj)
					{
						object newData = Activator.CreateInstance(genericType);
						// Dictionary-like items recurse into a new instance of the element type;
						// for int, float and bool elements the raw value replaces that instance
						// instead.
						if (val.GetType() == typeof(ExpandoObject))
						{
							newData = Parse((ExpandoObject)val, newData);
						}

						if (genericType == typeof(int) || genericType == typeof(float) || 
							genericType == typeof(bool))
						{
							newData = val;
						}

						list.Add(newData);
					}

                    field.SetValue(data, list);
                }
				else
				{
					if (!obj.HasMember(name) || obj[name] == null) continue;

                    ExpandoObject ex_obj = null;

                    try
                    {
                        ex_obj = obj[name] as ExpandoObject;
                    }
                    catch (Exception e)
                    {
                        ex_obj = null;
                        Debug.LogError("Fail convert (ExpandoObject)obj[\"" + name + "\"]");
                    }

                    // Nested class fields are filled only when the source value is itself an
                    // ExpandoObject; other values leave the field as it was.
                    if (ex_obj != null)
                    {
                        object newData = Activator.CreateInstance(field.FieldType);
                        newData = Parse(ex_obj, newData);
                        field.SetValue(data, newData);
                    }
				}
			}
		}
		return data;
	}
}
