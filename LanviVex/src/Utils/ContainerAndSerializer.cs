/*
 * Serializes any object to an XML string with DataContractSerializer by wrapping it in Container,
 * whose untyped Object member needs the runtime type declared as a known type. A new serializer is
 * built per call from KnownTypes plus that one type. The extension methods share one static
 * Serializer whose KnownTypes list stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace LanviVex.Utils
{
    [DataContract]
    public class Container
    {
        [DataMember]
        public Object Object { get; set; }   
    }

    public static class SerializerExtensions
    {
        private static readonly Serializer _Serializer = new Serializer();

        public static string Serialize<T>(this T obj)
        {
            return _Serializer.Serialize(obj);
        }

        public static T Deserialize<T>(this string content)
        {
            return _Serializer.Deserialize<T>(content);
        }
    }
    
    public class Serializer
    {
        public Serializer()
        {
            this.KnownTypes = new List<Type>();
        }

        public IList<Type> KnownTypes { get; private set; }

        public String Serialize<T>(T obj)
        {
            var container = new Container();
            var ser = new DataContractSerializer(typeof(Container), this.GetKnownTypes(obj == null ? null : obj.GetType()));
            container.Object = obj;

            MemoryStream stream = new MemoryStream();
            ser.WriteObject(stream, container);
            stream.Position = 0;

            var reader = new StreamReader(stream);
            return reader.ReadToEnd();
            
        }

        /// <summary>
        /// Returns a copy, so the extra type never accumulates in KnownTypes; a null type returns
        /// the list itself.
        /// </summary>
        private IEnumerable<Type> GetKnownTypes(Type type)
        {
            if (type == null) { return this.KnownTypes; }
            var newList = KnownTypes.ToList();
            if (!newList.Contains(type))
            {
                newList.Add(type);
            }
            return newList;
        }

        public T Deserialize<T>(String content)
        {
            // Only T and KnownTypes are declared, so a stored object of any other runtime type,
            // such as a subclass of T, cannot be read.
            var ser = new DataContractSerializer(typeof(Container), this.GetKnownTypes(typeof(T)));

            // convert string to stream
            var stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(content);
            writer.Flush();
            stream.Position = 0;

            var container = (Container)ser.ReadObject(stream);
            // Throws InvalidCastException if the stored object is not a T.
            return (T)container.Object;
        }
    }
}
