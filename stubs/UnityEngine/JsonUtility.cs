// Stand-in for Unity's UnityEngine.JsonUtility on System.Text.Json: like Unity it reads
// fields (public ones, and private ones marked [SerializeField]; not [NonSerialized] ones), never
// properties. Enums may be written by name or number.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_options = Options(false);

		static JsonSerializerOptions Options(bool _indented)
		{
			var options = new JsonSerializerOptions
			{
				WriteIndented = _indented,
				IncludeFields = true,
				NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
				TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
			};
			options.Converters.Add(new JsonStringEnumConverter());
			return options;
		}

		static void FieldsOnly(JsonTypeInfo _info)
		{
			// Non-object kinds such as dictionaries keep System.Text.Json's handling, though Unity
			// skips dictionaries; nested classes need no [Serializable] here, unlike in Unity.
			if (_info.Kind != JsonTypeInfoKind.Object)
				return;
			for (int i = _info.Properties.Count - 1; i >= 0; i--)
			{
				ICustomAttributeProvider member = _info.Properties[i].AttributeProvider;
				if (!(member is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute)))
					_info.Properties.RemoveAt(i);
			}
			for (Type t = _info.Type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.GetCustomAttribute<SerializeField>() == null)
						continue;
					JsonPropertyInfo p = _info.CreateJsonPropertyInfo(f.FieldType, f.Name);
					p.Get = f.GetValue;
					p.Set = f.SetValue;
					_info.Properties.Add(p);
				}
			}
		}

		public static T FromJson<T>(string _json) { return JsonSerializer.Deserialize<T>(_json, s_options); }
	}
}
