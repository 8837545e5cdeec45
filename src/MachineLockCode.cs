using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This machine's lock code: a digest of the host name and the network adapters' hardware
/// addresses, so it is the same on every call on one machine. The locking criteria, when given,
/// go into the digest and lead the code.
/// </summary>
public class MachineLockCode
{
    public string getLockCode()
    {
        return getLockCode("");
    }

    public string getLockCode(string criteria)
    {
        string addresses = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
            .Select(adapter => adapter.GetPhysicalAddress().ToString())
            .Where(address => address.Length > 0)
            .OrderBy(address => address));
        using (SHA1 sha = SHA1.Create())
        {
            byte[] digest = sha.ComputeHash(Encoding.UTF8.GetBytes(criteria + "|" + Environment.MachineName + "|" + addresses));
            return "*" + criteria + BitConverter.ToString(digest, 0, 8).Replace("-", "");
        }
    }
}
