using System;

namespace RobotRules.Cache
{
    /// <summary>
    /// A store of downloaded robots.txt files, keyed by the address of each file.
    /// </summary>
    internal interface ICache : IDisposable
    {
        #region Cache Members

        /// <summary>
        /// Stores the lines of a file unless the address is already cached.
        /// </summary>
        void Add( Uri url, string[] content );

        /// <summary>
        /// Removes the file of an address.
        /// </summary>
        void Delete( Uri url );

        /// <summary>
        /// The time a file was stored, or null when none is.
        /// </summary>
        DateTime? GetDate( Uri url );

        /// <summary>
        /// Stores the lines of a file, replacing any cached ones.
        /// </summary>
        void Update( Uri url, string[] content );

        /// <summary>
        /// Whether a file is cached for an address.
        /// </summary>
        bool Exists( Uri url );

        /// <summary>
        /// The cached lines of an address.
        /// </summary>
        string[] GetFile( Uri url );

        /// <summary>
        /// Removes every cached file.
        /// </summary>
        void Clear();

        #endregion
    }
}
