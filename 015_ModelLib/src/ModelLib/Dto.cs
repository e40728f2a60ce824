namespace ModelLib
{
    /// <summary>
    /// Data object streamed by TcpSvc and the SignalR hub
    /// </summary>
    public class Dto
    {
        public string ClientId { get; set; }
        public int Data { get; set; }
    }
}
