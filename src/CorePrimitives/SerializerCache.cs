using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Keeps one XmlSerializer per type, since building one is slow.
	/// </summary>
	public static class SerializerCache
	{
		private static Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

		public static XmlSerializer GetSerializer(Type type)
		{
			lock (serializers)
			{
				XmlSerializer serializer;
				if (!serializers.TryGetValue(type, out serializer))
				{
					serializer = new XmlSerializer(type);
					serializers.Add(type, serializer);
				}
				return serializer;
			}
		}

		/// <summary>
		/// Deep copy of the serialized members, made by writing the object to XML and reading it back.
		/// </summary>
		public static object CloneUsingXmlSerialization(object source)
		{
			XmlSerializer serializer = GetSerializer(source.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, source);
				stream.Position = 0;
				return serializer.Deserialize(stream);
			}
		}
	}
}
