/*
 * Process-wide key-value store held in a lazily created singleton and backed by a concurrent
 * dictionary. Commands read and write it through their helpers, and it also formats log prefixes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace CommandLib
{
    public class State
    {
        static State _instance;
        public static State Instance => _instance ?? (_instance = new State());

        readonly ConcurrentDictionary<string, object> _cdctProperties = new ConcurrentDictionary<string, object>();

        State()
        { }

        public T[] GetAllOfType<T>() => _cdctProperties?.Values.OfType<T>().ToArray();

        public T Get<T>(string key)
        {
            if (string.IsNullOrEmpty(key))
                return default(T);

            // A missing or empty key gives default(T), for example 0 for int. A stored value of
            // another type throws instead.
            if (!_cdctProperties.TryGetValue(key, out var ob))
                return default(T);

            if (ob is T t)
                return t;

            throw new Exception("In State: wrong type of key \"" + key + "\"");
        }

        public object this[string key]
        {
            set
            {
                if (string.IsNullOrEmpty(key))
                    return;

                // Assigning null removes the key, so null is never stored and later reads return
                // default(T).
                if (value == null)
                    _cdctProperties.TryRemove(key, out var oldV);
                else
                    _cdctProperties.AddOrUpdate(key, value, (k, oldV) => value);
            }
        }

        public static string GetLogPrefix(string leadWord, object ob) => "[" + leadWord + ", " + ob.GetType().Name + "] ";

        public static string GetLogPrefix(object ob) => GetLogPrefix("PCF", ob);
    }
}
