/*
 * Builds the exceptions that the provider's members raise on misuse, without throwing them, so
 * each caller writes "throw ADP.X(...)" and the message text stays in one place. ADP covers
 * argument and state errors. ODC wraps a driver refusal in an IfxException that carries
 * RETCODE.ERROR.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Data;

    /// <summary>
    /// The exceptions the provider's public members throw for misuse.
    /// </summary>
    internal static class ADP
    {
        internal static ArgumentException InvalidCommandTimeout(int value)
        {
            // The message carries the rejected value and the parameter name is the property, so a
            // setting of -1 reads "Invalid CommandTimeout value -1; the value must be >= 0.".
            return new ArgumentException("Invalid CommandTimeout value " + value + "; the value must be >= 0.", "CommandTimeout");
        }

        internal static ArgumentOutOfRangeException InvalidCommandType(CommandType value)
        {
            // The value is cast to int for the message, so an undefined value such as
            // (CommandType)99 shows as 99.
            return new ArgumentOutOfRangeException("CommandType", value, "The CommandType enumeration value, " + (int)value + ", is invalid.");
        }

        internal static InvalidOperationException CommandIsActive(IfxCommand cmd, ConnectionState state)
        {
            return new InvalidOperationException("There is already an open DataReader associated with this Command which must be closed first (state: " + state + ").");
        }

        internal static InvalidOperationException InvalidOperation(string error)
        {
            return new InvalidOperationException(error);
        }

        internal static InvalidOperationException ConnectionRequired(string method)
        {
            return new InvalidOperationException(method + ": Connection property has not been initialized.");
        }

        internal static InvalidOperationException OpenConnectionRequired(string method, ConnectionState state)
        {
            // The current state goes into the text, so a closed connection gives "... The
            // connection's current state is Closed.".
            return new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is " + state + ".");
        }

        internal static ArgumentOutOfRangeException InvalidUpdateRowSource(int value)
        {
            return new ArgumentOutOfRangeException("UpdatedRowSource", value, "The UpdateRowSource enumeration value, " + value + ", is invalid.");
        }

        internal static InvalidOperationException CommandTextRequired(string method)
        {
            return new InvalidOperationException(method + ": CommandText property has not been initialized.");
        }
    }

    internal static class ODC
    {
        internal static IfxException ExceptionNoInfoMsg(string attribute)
        {
            // For an attribute the driver failed to set while leaving no diagnostic record to
            // read.
            return new IfxException(attribute + ": the driver refused the attribute and gave no error information.", Ifx32.RETCODE.ERROR);
        }
    }
}
