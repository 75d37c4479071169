/*
 * Implements ICache as a cache that keeps nothing. Add, Update and Delete only validate their
 * arguments. Lookups report a miss: Exists returns false, GetDate returns null and GetFile returns
 * an empty array. Clear and Dispose do nothing.
 */
using System;
using System.Diagnostics.Contracts;

namespace RobotRules.Cache
{
    class NoCache :ICache
    {
        public void Add(Uri url, string[] content)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");
            // The same check as MemoryCache: a null array or one with no lines is rejected.
            if (!(content != null && content.Length > 0)) throw new ArgumentException("content cannot be null or empty");
        }

        public void Delete(Uri url)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");

        }

        public DateTime? GetDate(Uri url)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");
            // No date exists, because nothing is ever stored.
            return null;
        }

        public void Update(Uri url, string[] content)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");
            // Update rejects the same input as Add.
            if (!(content != null && content.Length > 0)) throw new ArgumentException("content cannot be null or empty");
        }


        public bool Exists(Uri url)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");
            // This is false even straight after Add, since Add keeps no data.
            return false;
        }

        public string[] GetFile(Uri url)
        {
            if (url == null) throw new ArgumentNullException("url cannot be null");
            Contract.Ensures(Contract.Result<string[]>() != null);
            // Returning an empty array rather than null keeps the Ensures postcondition true.
            return new string[0];
        }

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
