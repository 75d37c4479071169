using System;
using System.Diagnostics.Contracts;

namespace RobotRules.Cache
{
    /// <summary>
    /// Keeps nothing: nothing is ever reported as cached, so every lookup falls through to a fresh
    /// download.
    /// </summary>
    class NoCache :ICache
    {
        public void Add(Uri url, string content)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");
            // IsNullOrWhiteSpace already rejects null and empty, so the Length check adds nothing;
            // whitespace-only content also fails.
            Contract.Requires<ArgumentException>(!string.IsNullOrWhiteSpace(content) && content.Length != 0, "content cannot be null or empty");
        }

        public void Delete(Uri url)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");

        }

        public DateTime? GetDate(Uri url)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");
            // Null means no stored date.
            return null;
        }

        public void Update(Uri url, string content)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");
            Contract.Requires<ArgumentException>(!string.IsNullOrWhiteSpace(content) && content.Length != 0, "content cannot be null or empty");
        }


        public bool Exists(Uri url)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");
            return false;
        }

        public string[] GetFile(Uri url)
        {
            Contract.Requires<ArgumentNullException>(url != null, "url cannot be null");
            // Callers may rely on a non-null array, so an empty array stands for no file.
            Contract.Ensures(Contract.Result<string[]>() != null);
            return new string[0];
        }

        public void Clear()
        {
        }
    }
}
