using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;

namespace RobotRules
{
    #region RobotException

    /// <summary>
    /// This is the base class for all the RobotRules exceptions.
    /// </summary>
    [Serializable]
    public abstract class RobotException : ApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected RobotException() { }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected RobotException( string message )
            : base( message ) { }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        protected RobotException( string message, Exception inner )
            : base( message, inner ) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected RobotException( SerializationInfo info, StreamingContext context )
            : base( info, context ) { }
    }

    #endregion

    #region ContentTypeException

    /// <summary>
    /// This exceptions is thrown if the content type is not valid.
    /// </summary>
    [Serializable]
    public class ContentTypeException : RobotException
    {
        #region Member Variables

        /// <summary>
        /// Used as the message by the constructors that take no message argument.
        /// </summary>
        private const string DEFAULT_MESSAGE = "The content type is not valid.";

        #endregion

        #region Properties

        /// <summary>
        /// The value of the content type.
        /// </summary>
        public string ContentType { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        public ContentTypeException( string contentType )
            : base( DEFAULT_MESSAGE ) 
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public ContentTypeException( string contentType, Exception inner ) 
            : base( DEFAULT_MESSAGE, inner ) 
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        public ContentTypeException( string message, string contentType ) 
            : base( message ) 
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public ContentTypeException( string message, string contentType, Exception inner ) 
            : base( message, inner ) 
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Deserialization constructor: reads ContentType back from the key GetObjectData writes.
        /// </summary>
        protected ContentTypeException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            ContentType = info.GetString( "ContentType" );
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Writes ContentType into the serialized data before the base fields. A matching
        /// deserialization must read it back under the same key, "ContentType".
        /// </summary>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // Checked here because the value is written into info before the base call runs.
            Contract.Requires(info != null);

            info.AddValue( "ContentType", ContentType );
            base.GetObjectData( info, context );
        }

        #endregion
    }

    #endregion

    #region DownloadFailedException

    /// <summary>
    /// This exception is thrown when the "robots.txt" download task fails.
    /// </summary>
    [Serializable]
    public class DownloadFailedException : RobotException
    {
        #region Member Variables

        private const string DEFAULT_MESSAGE = "The download failed.";

        #endregion

        #region Properties

        /// <summary>
        /// May be null when the parameterless constructor is used. The message then ends with an
        /// empty line.
        /// </summary>
        public Uri Address { get; private set; }

        public override string Message
        {
            get
            {
                Contract.Ensures( Contract.Result<string>() != null );

                // Appends the address on its own line to whatever base message was supplied. For
                // example, "The download failed." followed by a new line and the address.
                return base.Message + Environment.NewLine + Address;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DownloadFailedException() 
            : base( DEFAULT_MESSAGE ) 
        {
            Address = null;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="address">
        /// The download address.
        /// </param>
        public DownloadFailedException( Uri address ) 
            : base( DEFAULT_MESSAGE ) 
        {
            Address = address;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="address">
        /// The download address.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public DownloadFailedException( Uri address, Exception inner ) 
            : base( DEFAULT_MESSAGE, inner ) 
        {
            Address = address;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="address">
        /// The download address.
        /// </param>
        public DownloadFailedException( string message, Uri address ) 
            : base( message ) 
        {
            Address = address;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="address">
        /// The download address.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public DownloadFailedException( string message, Uri address, Exception inner ) 
            : base( message, inner ) 
        {
            Address = address;
        }

        /// <summary>
        /// Deserialization constructor: reads Address back from the key GetObjectData writes.
        /// </summary>
        protected DownloadFailedException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            Address = (Uri)info.GetValue( "Address", typeof( Uri ) );
        }

        #endregion

        #region Serialization

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            Contract.Requires(info != null);

            // The value is stored with an explicit Uri type so that a null address still
            // serializes with a known type under the key "Address".
            info.AddValue( "Address", Address, typeof( Uri ) );
            base.GetObjectData( info, context );
        }

        #endregion
    }

    #endregion

    #region HtmlMetaParseException
    /// <summary>
    /// This exception is thrown if the HTML META tags are not properly 
    /// formatted in the document and causes an error while parsing it.
    /// </summary>
    [Serializable]
    public class HtmlMetaParseException : RobotException
    {
        #region Construction

        /// <summary>
        /// Parameterless and message-only constructors exist so the exception can be raised without
        /// extra data. This type adds no fields to serialize.
        /// </summary>
        public HtmlMetaParseException() { }
        public HtmlMetaParseException( string message ) 
            : base( message ) { }
        public HtmlMetaParseException( string message, Exception inner ) 
            : base( message, inner ) { }
        protected HtmlMetaParseException( SerializationInfo info, StreamingContext context )
            : base( info, context ) { }

        #endregion
    }
    #endregion

    #region InvalidUserAgentException
    /// <summary>
    /// This exception is thrown if the user agent token is invalid. 
    /// </summary>
    [Serializable]
    public class InvalidUserAgentException : RobotException
    {
        #region Member Variables

        private const string DEFAULT_MESSAGE = "The user agent token is invalid.";

        #endregion

        #region Properties

        /// <summary>
        /// The token that was rejected. It is appended to Message and can be null, which leaves the
        /// second line empty.
        /// </summary>
        public string UserAgent { get; set; }

        public override string Message
        {
            get
            {
                Contract.Ensures( Contract.Result<string>() != null );

                // For example, the default message followed by a new line and the rejected token.
                return base.Message + Environment.NewLine + UserAgent;
            }
        }

        #endregion

        #region Construction
        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="userAgent">
        /// The user agent token.
        /// </param>
        public InvalidUserAgentException( string userAgent ) 
            : base( DEFAULT_MESSAGE ) 
        {
            UserAgent = userAgent;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="userAgent">
        /// The user agent token.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public InvalidUserAgentException( string userAgent, Exception inner ) 
            : base( DEFAULT_MESSAGE, inner ) 
        {
            UserAgent = userAgent;
        }
        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="userAgent">
        /// The user agent token.
        /// </param>
        public InvalidUserAgentException( string message, string userAgent ) 
            : base( message ) 
        {
            UserAgent = userAgent;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="userAgent">
        /// The user agent token.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public InvalidUserAgentException( string message, string userAgent, Exception inner ) 
            : base( message, inner ) 
        {
            UserAgent = userAgent;
        }

        /// <summary>
        /// Deserialization constructor: reads UserAgent back from the key GetObjectData writes.
        /// </summary>
        protected InvalidUserAgentException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            UserAgent = info.GetString( "UserAgent" );
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes UserAgent under the key "UserAgent" before the base fields, mirroring the other
        /// exception types.
        /// </summary>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            Contract.Requires(info != null);

            info.AddValue( "UserAgent", UserAgent );
            base.GetObjectData( info, context );
        }

        #endregion
    }
    #endregion
}
