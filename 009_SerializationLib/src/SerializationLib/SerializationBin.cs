/*
 * Turns any object into a byte array and back using BinaryFormatter over an in-memory stream. The
 * generic Deserialize runs the untyped one and then checks the result's type.
 */
using System;

namespace SerializationLib
{
    public static class SerializationBin
    {
        public static byte[] Serialize(Object t)
        {

            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            //序列化对象
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(buffer, t);//从对象转化为字节. 
            //从内存缓冲区转化为字节数组
            buffer.Position = 0;
            Byte[] b = new Byte[buffer.Length];
            buffer.Read(b, 0, b.Length);
            buffer.Close();
            return b;
        }

        public static T Deserialize<T>(byte[] bytes)
        {
            // A null result, or one of another type, yields default(T) instead of an invalid-cast
            // exception.
            if(Deserialize(bytes) is T t)
            {
                return t;
            }
            return default(T);
        }

        public static Object Deserialize(byte[] bytes)
        {
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            buffer.Write(bytes, 0, bytes.Length);
            // Write leaves the position after the last byte, so rewinding lets the formatter read
            // from the start.
            buffer.Position = 0;
            //反序列化对象
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Object t = formatter.Deserialize(buffer);//从字节转化为对象
            buffer.Close();
            return t;
        }
    }
}
