using FenbeRa;

namespace FenbeRa.Cryptography;

/// <summary>
/// Static class with no members; nothing can be called on it.
/// </summary>
public static class MiniLZO
{
}
