using System;

namespace Integrate.SharedFunctions.Exceptions
{
    /// <summary>
    ///  Exception type for functionality that has been deprecated.
    /// </summary>
    public class DeprecatedException : Exception
    {
        /// <summary>
        /// Fixed default message, so callers can throw without supplying text.
        /// </summary>
        public DeprecatedException() : base("Functionality has been deprecated"){}
        public DeprecatedException(string message) : base(message){}
        public DeprecatedException(string message, Exception innerException) : base(message, innerException){}
    }
    
    /// <summary>
    ///  Custom exception type, catch all exceptions thrown before data is passed to the PMS and has been formatted.
    /// </summary>
    public class MalformedDataException : Exception
    {
        public MalformedDataException(){}
        public MalformedDataException(string message) : base(message){}
        public MalformedDataException(string message, Exception innerException) : base(message, innerException){}
    }

    /// <summary>
    ///  Custom exception type, to catch failed attempts to authenticate with the PMS.
    /// </summary>
    public class PmsAuthenticationException : Exception
    {
        public PmsAuthenticationException(){}
        public PmsAuthenticationException(string message) : base(message){}
        public PmsAuthenticationException(string message, Exception ex) : base(message, ex){}
    }

    /// <summary>
    ///  Custom exception type, to catch all usages of explicitly thrown PMS exceptions.
    /// </summary>
    public class PmsException : Exception
    {
        public PmsException(){}
        public PmsException(string message) : base(message){}
        public PmsException(string message, Exception ex) : base(message, ex){}
    }

    /// <summary>
    /// Custom exception type, generally used in instances of errors that should only occur in the CommandCentre.
    /// </summary>
    public class MivabexCommandException : MivabexException
    {
        /// <summary>
        /// Only the overloads that take a Log write to the running log. The base class does the
        /// logging.
        /// </summary>
        public MivabexCommandException(string message) : base(message){}
        public MivabexCommandException(string message, Exception innerException) : base(message, innerException){}
        public MivabexCommandException(string message, Log runningLog, string location)
            : base(message, runningLog, location){}
        public MivabexCommandException(string message, Exception innerException, Log runningLog, string location)
            : base(message, innerException, runningLog, location){}
    }

    /// <summary>
    /// Custom exception type, generally used in instances of errors that should only occur in a MivabexService.
    /// </summary>
    public class MivabexServiceException : MivabexException
    {
        public MivabexServiceException(string message) : base(message){}
        public MivabexServiceException(string message, Exception innerException) : base(message, innerException){}
        public MivabexServiceException(string message, Log runningLog, string location)
            : base(message, runningLog, location){}
        public MivabexServiceException(string message, Exception innerException, Log runningLog, string location)
            : base(message, innerException, runningLog, location){}
    }

    /// <summary>
    /// Abstract implementation for a MivabexException that automatically logs using the runningLog class if passed in.
    /// </summary>
    public abstract class MivabexException : Exception
    {
        /// <summary>
        /// These two overloads never write to a log. Use the Log overloads to record the error.
        /// </summary>
        public MivabexException(string message) : base(message){}
        public MivabexException(string message, Exception innerException) : base(message, innerException){}

        /// <summary>
        /// Logging happens when the exception is constructed, so it is recorded even if the
        /// exception is later caught and never rethrown. A null runningLog skips logging.
        /// </summary>
        public MivabexException(string message, Log runningLog, string location) : base(message)
        {
            // GetType() reports the concrete subclass, e.g. MivabexServiceException, not this
            // abstract base.
            runningLog?.LogError(location,
                Environment.NewLine +
                $@"Exception: {GetType().FullName}{Environment.NewLine}" +
                $@"Message: {message}{Environment.NewLine}"
            );
        }

        /// <summary>
        /// Like the overload above, but the log entry also carries the inner exception and its
        /// stack trace.
        /// </summary>
        public MivabexException(string message, Exception innerException, Log runningLog, string location)
            : base(message, innerException)
        {
            // When runningLog is given, innerException must not be null, because its StackTrace is
            // read here.
            runningLog?.LogError(location,
                Environment.NewLine +
                $@"Exception: {GetType().FullName}{Environment.NewLine}" +
                $@"Message: {message}{Environment.NewLine}" +
                $@"Inner Exception: {innerException}{Environment.NewLine}" +
                $@"Stack Trace: {innerException.StackTrace}{Environment.NewLine}"
            );
        }
    }
}
