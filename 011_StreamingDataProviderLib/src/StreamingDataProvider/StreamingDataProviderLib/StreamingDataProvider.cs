using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StreamingDataProviderLib
{
    /// <summary>
    /// Implements IStreamingDataProvider
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StreamingDataProvider<T> : IStreamingDataProvider<T>
    {
        // list of clientProxy locked on useage
        List<IClientProxy> _lstClientProxy = new List<IClientProxy>();

        /// <summary>
        /// Current is set only.
        /// 
        /// For each item in the list of clientProxy, run Notify() function in parallel.
        /// If exception caused by Notify(), or IsValid is false (about to be deleted), remove that clientProxy from the list.
        /// </summary>
        public T Current
        {
            set
            {
                // lock the critical section while making a clone of current list
                IClientProxy[] cArr;
                lock (this)
                {
                    // Notify runs on this snapshot, outside the lock. Add and Remove are not
                    // blocked during notification, and removals below do not change the array
                    // being iterated.
                    cArr = _lstClientProxy.ToArray();
                }

                // use Parallel.ForEach() who makes parallel calls to cp.Notify(value)
                Parallel.ForEach(cArr, cp =>
                {
                    // An invalid proxy is never notified and goes straight to removal.
                    Boolean isOK = cp.IsValid;

                    if (isOK == true)
                    {
                        try
                        {
                            cp.Notify(value);
                        }
                        catch
                        {
                            // Any exception from Notify is swallowed and the proxy is dropped, so
                            // one failing client neither stops the others nor escapes the setter.
                            isOK = false;
                        }
                    }

                    if (isOK == false)
                    {
                        // Parallel iterations can remove at the same time, so each removal takes
                        // the lock again.
                        lock (this)
                        {
                            _lstClientProxy.Remove(cp);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Add returns true if no one found that IsEqual(cp), and then add.
        /// Otherwise, false.
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        public Boolean Add(IClientProxy cp)
        {
            // need to lock the critical section
            lock (this)
            {
                // A proxy already registered is rejected without calling IsEqual.
                if (_lstClientProxy.Contains(cp) == true)
                {
                    return false;
                }

                // check whether any client proxy declares it is equal
                if (_lstClientProxy.Any(item => item.IsEqual(cp)) == true)
                {
                    // IsEqual is called on each stored proxy with cp as the argument, not the
                    // other way round.
                    return false;
                }

                _lstClientProxy.Add(cp);
                return true;
            }
        }

        /// <summary>
        /// Remove returns true if found an instance who IsEqual(cp).
        /// Otherwise returns false.
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        public Boolean Remove(IClientProxy cp)
        {
            // need to lock the critical section
            lock (this)
            {
                // retrieve the existing instance who IsEqual(cp)
                IClientProxy proxy = _lstClientProxy.ToArray().FirstOrDefault(item => item.IsEqual(cp));

                // remove the instance found
                if (proxy != null)
                {
                    // Only the first stored proxy whose IsEqual(cp) is true is removed.
                    _lstClientProxy.Remove(proxy);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
