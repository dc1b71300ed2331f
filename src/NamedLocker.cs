/*
 * Hands out one NamedLockerObject per name, held in a static dictionary guarded by a private lock
 * object. GetLock returns the existing object for a known name or registers a new one. Disposing
 * that object removes the name, so the next GetLock for it creates a fresh instance.
 */
using System;
using System.Collections.Generic;

namespace SMSPanel.Common
{
    public class NamedLockerObject : IDisposable
    {
        private readonly string _lockName;

        public NamedLockerObject(string lockName)
        {
            _lockName = lockName;
        }

        public void Dispose()
        {
            // Removes the entry by name, even if another caller still holds the same object from
            // GetLock.
            NamedLocker.RemoveLock(_lockName);
        }
    }

    public static class NamedLocker
    {
        #region Fields

        private static readonly object SyncLock = new object();

        private static readonly Dictionary<string, NamedLockerObject> LockDictionary =
            new Dictionary<string, NamedLockerObject>();

        #endregion

        #region Methods

        public static NamedLockerObject GetLock(string name)
        {
            lock (SyncLock)
            {
                NamedLockerObject retVal;
                // Lookup and insert happen inside one lock, so two callers asking for the same
                // name get the same instance.
                if (LockDictionary.TryGetValue(name, out retVal))
                {
                    return retVal;
                }
                retVal = new NamedLockerObject(name);
                LockDictionary.Add(name, retVal);
                return retVal;
            }
        }

        public static void RemoveLock(string name)
        {
            lock (SyncLock)
            {
                // Removing a name that is not present does nothing.
                LockDictionary.Remove(name);
            }
        }

        #endregion
    }
}
