/*
 * Contract for a subscriber that the streaming provider pushes values to.
 */
using System;

namespace StreamingDataProviderLib
{
    public interface IClientProxy
    {
        void Notify(Object data);
        /// <summary>
        /// When false, the provider removes this proxy without notifying it.
        /// </summary>
        bool IsValid { get; }
        bool IsEqual(IClientProxy clientProxy);
    }
}
