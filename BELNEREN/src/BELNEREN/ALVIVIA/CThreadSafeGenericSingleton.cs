/*
 * Gives each calling thread its own T, keyed by that thread's hash code. GetGeneric creates the
 * value on a thread's first call and returns the stored value after that. A lock on the dictionary
 * guards its reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BELNEREN.ALVIVIA
{
    public abstract class CThreadSafeGenericSingleton<T> where T : new()
    {
        private Dictionary<int, T> moThreadHashToVariableCollection;
        protected CThreadSafeGenericSingleton()
        {
            moThreadHashToVariableCollection = new Dictionary<int, T>();
        }

        public T GetGeneric()
        {
            lock (moThreadHashToVariableCollection)
            {
                int lnCurrentThreadHash = Thread.CurrentThread.GetHashCode();
                T loGenericObject;
                if (moThreadHashToVariableCollection.ContainsKey(lnCurrentThreadHash))
                {
                    loGenericObject = moThreadHashToVariableCollection[lnCurrentThreadHash];
                }
                else
                {
                    // A non-nullable value type uses its default, so int gives 0. A reference
                    // type's default is null, so a new instance is created instead, such as an
                    // empty List.
                    loGenericObject = default(T) != null ? default(T) : Activator.CreateInstance<T>();
                    // Entries are never removed, so the dictionary keeps one value per thread that
                    // has ever called this method.
                    moThreadHashToVariableCollection.Add(lnCurrentThreadHash, loGenericObject);
                }
                return loGenericObject;
            }
        }
    }
}
