/*
 * Converts between strings and UTF-8 bytes and between JSON text and objects using Json.NET. It
 * can also read a single value, possibly nested, out of a JSON object held as a byte list. Empty
 * input consistently maps to null or default(T) rather than to empty values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SerializationLib
{
    public static class StringBytesEx
    {
        public static byte[] ToBytes(this String s)
        {
            // An empty string gives null, not a zero-length array, which matches ToStr turning
            // empty input back into null.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            return System.Text.Encoding.UTF8.GetBytes(s);
        }

        public static String ToStr(this byte[] bts)
        {
            if (bts == null || bts.Length == 0)
            {
                return null;
            }
            return System.Text.Encoding.UTF8.GetString(bts);
        }
        public static String ToStr(this List<byte> lstBts)
        {
            if (lstBts == null || lstBts.Count == 0)
            {
                return null;
            }
            return lstBts.ToArray().ToStr();
        }
        /// <summary>
        /// The bytes are decoded as UTF-8 first, then parsed as JSON into T.
        /// </summary>
        public static T ToObject<T>(this List<byte> lstBts)
        {
            if (lstBts == null || lstBts.Count == 0)
            {
                return default(T);
            }
            var jsonStr = lstBts.ToStr();
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }
        public static T ToObject<T>(this String jsonStr)
        {
            if (string.IsNullOrEmpty(jsonStr))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }
        /// <summary>
        /// Returns default(T) when the key is empty, the text is empty, the JSON is not an object,
        /// or the key is absent. Otherwise the token is converted to T.
        /// </summary>
        private static T JGetPropertyInner<T>(this List<byte> lstBts, String key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return default(T);
            }
            var jStr = lstBts.ToStr();
            if (string.IsNullOrEmpty(jStr))
            {
                return default(T);
            }
            // A JSON array or scalar is not a JObject, so the cast gives null.
            var jObject = JsonConvert.DeserializeObject(jStr) as JObject;
            if (jObject == null)
            {
                return default(T);
            }
            JToken jToken;
            if (!jObject.TryGetValue(key, out jToken))
            {
                return default(T);
            }
            return jToken.Value<T>();
        }
        /// <summary>
        /// Each key descends one level. For {"a":{"b":5}} with keys "a","b", the first key yields
        /// the inner object, the loop finds "b" at the last index and returns 5 as T.
        /// </summary>
        public static T JGetProperty<T>(this List<byte> lstBts, params String[] keys)
        {
            if (keys.Length == 1)
            {
                return JGetPropertyInner<T>(lstBts, keys[0]);
            }

            var jObject = JGetPropertyInner<JObject>(lstBts, keys[0]);
            if(jObject == null)
            {
                return default(T);
            }
            for (int i = 1; i < keys.Length; ++i)
            {
                JToken jToken;
                if(!jObject.TryGetValue(keys[i],out jToken))
                {
                    return default(T);
                }
                if(i == keys.Length - 1)
                {
                    return jToken.Value<T>();
                }
                // An intermediate value becomes the object searched by the next key.
                jObject = jToken.Value<JObject>();
            }
            return default(T);
        }
        public static String JSerialize(this object ob)
        {
            // A null object gives null rather than the JSON text "null".
            if(ob == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(ob);
        }
    }
}
