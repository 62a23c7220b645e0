/*
 * ErrorCode wraps an Error string with an optional Message and Title, and ErrorCodes holds named
 * instances built through the implicit string conversion. Equality and hashing look only at Error,
 * so codes that differ only in message or title compare equal. WithMessage and WithTitle return
 * new instances and leave the original unchanged. Converting to bool is true only for a code
 * matching SUCCESS. ErrorDetail is the separate short-keyed T/M shape that CoreApiResponse uses
 * for its E field.
 */
using Newtonsoft.Json;
using System;

namespace ObreRo.Model.Ralmenia.response
{
    public class ErrorCode
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft set these properties during deserialization even though
        /// their setters are private.
        /// </summary>
        [JsonProperty]
        public string Error { get; private set; }

        [JsonProperty]
        public string Message { get; private set; }

        [JsonProperty]
        public string Title { get; private set; }

        public ErrorCode()
        {
        }

        public ErrorCode(string code)
        {
            // A null code becomes an empty string, so codes built here always have a non-null
            // Error for ToString and GetHashCode.
            Error = code ?? string.Empty;
        }

        public ErrorCode(ErrorCode baseError, string message)
        {
            // This overload copies only Error from the base, so the base's Title is dropped.
            Error = baseError.Error;
            Message = message;
        }

        public ErrorCode(ErrorCode baseError, string message, string title)
        {
            Error = baseError.Error;
            Message = message;
            Title = title;
        }

        /// <summary>
        /// For example, ErrorCodes.NOT_FOUND.WithMessage("x") yields Error "NOT_FOUND", Message "x"
        /// and NOT_FOUND's Title, which is null.
        /// </summary>
        public ErrorCode WithMessage(string message)
        {
            return new ErrorCode(this, message, Title);
        }

        public ErrorCode WithTitle(string title)
        {
            return new ErrorCode(this, Message, title);
        }

        public override bool Equals(object e)
        {
            ErrorCode other = (ErrorCode)e;
            // Compares the Error strings with string.Equals, which is ordinal and case-sensitive;
            // a null argument gives other?.Error as null, so the result is false.
            return Error.Equals(other?.Error);
        }

        public override int GetHashCode()
        {
            return Error.GetHashCode();
        }

        public override string ToString()
        {
            return Error;
        }

        /// <summary>
        /// This conversion lets the ErrorCodes fields start from string literals and lets a plain
        /// string be passed wherever an ErrorCode is expected.
        /// </summary>
        public static implicit operator ErrorCode(string code)
        {
            return new ErrorCode(code);
        }

        public static explicit operator string(ErrorCode errorCode)
        {
            return errorCode.Error;
        }

        public static implicit operator bool(ErrorCode errorCode)
        {
            // This uses the ErrorCode == ErrorCode operator, so "SUCCESS" converts to true and
            // "FAILED" to false; a null errorCode is false, because the null branch only matches a
            // null SUCCESS.
            return errorCode == ErrorCodes.SUCCESS;
        }

        public static bool operator ==(ErrorCode e1, string e2)
        {
            // With a null left side, e1?.Error is null, so the result is true only when e2 is null
            // as well.
            return e1?.Error == e2;
        }

        public static bool operator !=(ErrorCode e1, string e2)
        {
            return e1?.Error != e2;
        }

        public static bool operator ==(ErrorCode e1, ErrorCode e2)
        {
            // Casting to object compares references, so this null check does not call this
            // operator again and recurse.
            if ((object)e1 == null)
            {
                return (object)e2 == null;
            }
            return e1.Equals(e2);
        }

        public static bool operator !=(ErrorCode e1, ErrorCode e2)
        {
            return !(e1 == e2);
        }
    }

    public static class ErrorCodes
    {
        /// <summary>
        /// Each field is created by the implicit conversion, so its Error equals the literal and
        /// its Message and Title stay null.
        /// </summary>
        public static ErrorCode SUCCESS = "SUCCESS";
        public static ErrorCode UNKNOWN = "UNKNOWN";
        public static ErrorCode FAILED = "FAILED";
        public static ErrorCode ALREADY_EXIST = "ALREADY_EXIST";
        public static ErrorCode RETRY = "RETRY";
        public static ErrorCode NOT_FOUND = "NOT_FOUND";
        public static ErrorCode INVALID = "INVALID";
        public static ErrorCode UNVERIFIED = "UNVERIFIED";
        public static ErrorCode VALIDATE_EMAIL = "VALIDATE_EMAIL";
        public static ErrorCode EXCEPTION = "EXCEPTION";
        public static ErrorCode INACTIVE = "INACTIVE";
        public static ErrorCode UNASSIGNED = "UNASSIGNED";
        public static ErrorCode TIMEOUT = "TIMEOUT";
        public static ErrorCode REJECTED = "REJECTED";
        public static ErrorCode PENDING_IMPLEMENTATION = "PENDING_IMPLEMENTATION";
        public static ErrorCode SUSPENDED = "SUSPENDED";
        public static ErrorCode NO_UPDATE = "NO_UPDATE";
        public static ErrorCode UNAUTHORIZED = "UNAUTHORIZED";
        public static ErrorCode MISSING = "MISSING";
        public static ErrorCode LOGIN_IVR_FAILED = "LOGIN_IVR_FAILED";
        public static ErrorCode ALREADY_LOGGED_IN = "ALREADY_LOGGED_IN";
        public static ErrorCode EXTENSION_IN_USE = "EXTENSION_IN_USE";
        public static ErrorCode LOGIN_IVR_SUCCESS = "LOGIN_IVR_SUCCESS";
        public static ErrorCode NOT_CALL_CENTER_AGENT = "NOT_CALL_CENTER_AGENT";
        public static ErrorCode CALL_CENTER_AGENT = "CALL_CENTER_AGENT";
    }

    public class ErrorDetail
    {
        /// <summary>
        /// T and M are short JSON keys for title and message, and nulls are left out.
        /// </summary>
        [JsonProperty(PropertyName = "T", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "M", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }
}
