using System.Collections.Concurrent;
using SerializationLib;

namespace TcpHelperLib
{
    /// <summary>
    /// What the processing function sends back
    /// </summary>
    public class ProcessingResult
    {
        public string StringToSendBack { get; set; }

        public byte[] BytesToSendBack => StringToSendBack.ToBytes();
    }

    /// <summary>
    /// Message of a command's response or of streamed data
    /// </summary>
    public class ResponseOnCommandRemoteCall
    {
        public string CommandId { get; set; }
        public object Data { get; set; }
    }

    /// <summary>
    /// Properties handed on to the processing function
    /// </summary>
    public class StateProperties : ConcurrentDictionary<string, object>
    { }
}
