namespace StreamingDataProviderLib
{
    /// <summary>
    // generic inteface of StreamingDataProvide
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IStreamingDataProvider<T>
    {
        /// <summary>
        /// Setting this pushes the value to every registered client proxy.
        /// </summary>
        T Current { set; }
        bool Add(IClientProxy clientProxy);
        bool Remove(IClientProxy clientProxy);
    }
}
