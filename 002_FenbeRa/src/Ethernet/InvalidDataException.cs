/*
 * Exception type that carries only a caller-supplied message.
 */
namespace FenbeRa.Ethernet;

internal sealed class InvalidDataException : Exception
{
    public InvalidDataException(string message) : base(message) { }
}
