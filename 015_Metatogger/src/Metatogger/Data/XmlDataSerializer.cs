/*
 * Converts objects to and from XML strings with XmlSerializer. One serializer per type is kept in
 * a thread-safe cache that both directions share.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace Metatogger.Data
{
	public static class XmlDataSerializer
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> _xmlSerializerCache = new ConcurrentDictionary<Type, XmlSerializer>();

		private static XmlSerializer GetXmlSerializer(Type type)
		{
			return _xmlSerializerCache.GetOrAdd(type, t => new XmlSerializer(t));
		}

		public static string Serialize<T>(T data)
		{
			// The serializer is chosen by the static type T, not by the runtime type of data.
			XmlSerializer formatter = GetXmlSerializer(typeof(T));

			using (TextWriter stream = new StringWriter())
			{
				formatter.Serialize(stream, data);
				return stream.ToString();
			}
		}

		public static T Deserialize<T>(string data)
		{
			XmlSerializer formatter = GetXmlSerializer(typeof(T));
			using (StringReader stream = new StringReader(data))
			{
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
