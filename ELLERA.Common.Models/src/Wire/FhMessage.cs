/*
 * One request/reply message as it travels over the practice websocket: a JSON text frame holding
 * the Id, the Type (the message name on a request, "OK" on a successful reply), the ordered
 * arguments, and on a failed reply the error origin, code, message and data. Arguments are kept as
 * JSON and turned into the caller's type when read, so models, arrays, DateTime, decimal, Version
 * and Tuple values arrive as they were sent; enums travel by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FhirHose
{
	[JsonObject(MemberSerialization.OptIn)]
	public class FhMessage
	{
		static long s_lastId;

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			DateParseHandling = DateParseHandling.None,				// a date stays text until read as DateTime
			FloatParseHandling = FloatParseHandling.Decimal,
			ContractResolver = new WireContractResolver(),
			Converters = { new VersionConverter(), new StringEnumConverter() }
		};
		static readonly JsonSerializer s_serializer = JsonSerializer.Create(s_settings);

		[JsonProperty] public long Id { get; private set; }
		[JsonProperty] public string Type { get; private set; }
		[JsonProperty] public string ErrOrigin { get; private set; }
		[JsonProperty] public string ErrCode { get; private set; }
		[JsonProperty] public string ErrMessage { get; private set; }
		[JsonProperty] List<JToken> Args = new List<JToken>();
		[JsonProperty("ErrData")] List<JToken> ErrDataList = new List<JToken>();

		public int ArgCount { get { return Args.Count; } }
		public int ErrDataCt { get { return ErrDataList.Count; } }

		public static FhMessage MakeRequest(string type)
		{
			var msg = new FhMessage { Type = type };
			msg.AllocNewId();
			return msg;
		}

		/// <summary>
		/// The successful reply to request id; arguments follow through PushArg.
		/// </summary>
		public static FhMessage MakeReply(long id)
		{
			return new FhMessage { Id = id, Type = "OK" };
		}

		/// <summary>
		/// With no data the format is the message as is; otherwise it is formatted with the data,
		/// which also becomes ErrData.
		/// </summary>
		public static FhMessage MakeError(long id, string origin, string errCode, string format, params object[] data)
		{
			var msg = new FhMessage { Id = id, Type = "ERROR", ErrOrigin = origin, ErrCode = errCode };
			msg.ErrMessage = data == null || data.Length == 0 ? format : string.Format(format, data);
			foreach (var d in data ?? new object[0])
				msg.ErrDataList.Add(ToToken(d));
			return msg;
		}

		public void AllocNewId()
		{
			Id = Interlocked.Increment(ref s_lastId);
		}

		public void PushArg(object arg)
		{
			Args.Add(ToToken(arg));
		}

		public T GetArg<T>(int i)
		{
			return GetArg<T>(i, default(T));
		}

		public T GetArg<T>(int i, T defaultValue)
		{
			if (i < 0 || i >= Args.Count || Args[i] == null || Args[i].Type == JTokenType.Null)
				return defaultValue;
			return Args[i].ToObject<T>(s_serializer);
		}

		public object ErrData(int i)
		{
			var tok = ErrDataList[i];
			return tok is JValue v ? v.Value : tok;
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(this, s_settings);
		}

		public static FhMessage Deserilize(string data)
		{
			return JsonConvert.DeserializeObject<FhMessage>(data, s_settings);
		}

		static JToken ToToken(object o)
		{
			return o == null ? JValue.CreateNull() : JToken.FromObject(o, s_serializer);
		}

		/// <summary>
		/// Leaves out computed values (get-only properties of plain types on types built without
		/// constructor arguments): the receiver could not set them and works them out itself.
		/// </summary>
		class WireContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var prop = base.CreateProperty(member, memberSerialization);
				if (!prop.Writable && (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string))
					&& member.DeclaringType.GetConstructor(System.Type.EmptyTypes) != null)
					prop.ShouldSerialize = o => false;
				return prop;
			}
		}
	}
}
