using System;
using System.Linq;

/// <summary>
/// The integer-string form in which the EMS server carries tickets: each byte's decimal value,
/// separated by commas.
/// </summary>
public static class SMUtils
{
    public static byte[] IntStringToByte(string intString)
    {
        return intString.Split(',').Select(value => byte.Parse(value.Trim())).ToArray();
    }

    public static string ByteToIntString(byte[] bytes)
    {
        return string.Join(",", bytes);
    }
}
