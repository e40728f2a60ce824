using System;
using System.Collections.Generic;
using System.Linq;
using SerializationLib;
using StreamingDataProviderLib;
using Xunit;

namespace ProgramTests
{
    public class SerializationAndProviderTests
    {
        [Serializable]
        public class Sample
        {
            public string Name { get; set; }
            public int[] Values { get; set; }
        }

        private class Proxy : IClientProxy
        {
            public readonly List<object> Received = new List<object>();
            public string Key { get; set; }
            public bool IsValid { get; set; } = true;
            public bool Throws { get; set; }

            public void Notify(object data)
            {
                if (Throws)
                    throw new InvalidOperationException();
                lock (Received)
                    Received.Add(data);
            }

            public bool IsEqual(IClientProxy clientProxy) => clientProxy is Proxy p && p.Key == Key;
        }

        [Fact]
        public void StringBytesEx_JsonToObjectAndNestedProperty()
        {
            var bytes = new { Action = "RegisterClient", Args = new { clientId = "c1" } }.JSerialize().ToBytes().ToList();

            Assert.Equal("RegisterClient", bytes.JGetProperty<string>("Action"));
            Assert.Equal("c1", bytes.JGetProperty<string>("Args", "clientId"));
            Assert.Null(bytes.JGetProperty<string>("Args", "missing"));
            Assert.Null(bytes.JGetProperty<string>("Missing", "clientId"));
            Assert.Equal(new[] { 3 }, new Sample { Values = new[] { 3 } }.JSerialize().ToBytes().ToList().ToObject<Sample>().Values);
            Assert.Null(((string)null).ToBytes());
            Assert.Equal("Grüße 你好", new { Name = "Grüße 你好" }.JSerialize().ToBytes().ToList().JGetProperty<string>("Name"));
        }

        [Fact]
        public void SerializationBin_RoundTrip()
        {
            var bytes = SerializationBin.Serialize(new Sample { Name = "s", Values = new[] { 1, 2 } });
            var back = SerializationBin.Deserialize<Sample>(bytes);

            Assert.Equal("s", back.Name);
            Assert.Equal(new[] { 1, 2 }, back.Values);
        }

        [Fact]
        public void Provider_RefusesDuplicates_NotifiesAll_RemovesByEquality()
        {
            var provider = new StreamingDataProvider<int>();
            var a = new Proxy { Key = "a" };
            var b = new Proxy { Key = "b" };
            Assert.True(provider.Add(a));
            Assert.False(provider.Add(a));
            Assert.False(provider.Add(new Proxy { Key = "a" }));
            Assert.True(provider.Add(b));

            provider.Current = 1;
            Assert.True(provider.Remove(new Proxy { Key = "a" }));
            Assert.False(provider.Remove(new Proxy { Key = "a" }));
            provider.Current = 2;

            Assert.Equal(new object[] { 1 }, a.Received);
            Assert.Equal(new object[] { 1, 2 }, b.Received);
        }

        [Fact]
        public void Provider_DropsInvalidAndThrowingProxies()
        {
            var provider = new StreamingDataProvider<int>();
            var invalid = new Proxy { Key = "invalid", IsValid = false };
            var thrower = new Proxy { Key = "thrower", Throws = true };
            var ok = new Proxy { Key = "ok" };
            provider.Add(invalid);
            provider.Add(thrower);
            provider.Add(ok);

            provider.Current = 1;
            invalid.IsValid = true;
            thrower.Throws = false;
            provider.Current = 2;

            Assert.Empty(invalid.Received);
            Assert.Empty(thrower.Received);
            Assert.Equal(new object[] { 1, 2 }, ok.Received);
        }
    }
}
