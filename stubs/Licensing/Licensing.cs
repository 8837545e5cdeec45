// Stand-in for the machine's licensing libraries, which can't be had here: com.sntl.licensing
// (used by ConnectEMS) and SentinelRMSCore (used by EntitlementCreation through
// RevokeByPermissionTicket). Only the members the tool calls are here. Both revoke locally for
// real in the one ticket format below, which the EMS stand-in (stubs/EmsServer) also uses to
// issue permission tickets and to check revocation tickets.
//
// Ticket format, ASCII bytes:
//   permission ticket  "PT1;<activation id>;<nonce>"
//   revocation ticket  "RT1;<activation id>;<hex SHA-256 of the permission ticket's bytes>"
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Stubs
{
    public static class Tickets
    {
        public static byte[] Permission(string aid, string nonce)
        {
            return Encoding.ASCII.GetBytes("PT1;" + aid + ";" + nonce);
        }

        /// <summary>The revocation ticket that proves the permission ticket; FormatException for anything else.</summary>
        public static byte[] Revocation(byte[] permission)
        {
            string[] parts = Encoding.ASCII.GetString(permission).Split(';');
            if (parts.Length != 3 || parts[0] != "PT1" || parts[1].Length == 0 || parts[2].Length == 0)
            {
                throw new FormatException("not a permission ticket");
            }
            using (SHA256 sha = SHA256.Create())
            {
                string digest = BitConverter.ToString(sha.ComputeHash(permission)).Replace("-", "");
                return Encoding.ASCII.GetBytes("RT1;" + parts[1] + ";" + digest);
            }
        }
    }
}

namespace com.sntl.licensing
{
    public class LicensingException : Exception
    {
        private readonly int statusCode;

        public LicensingException(string message, int statusCode) : base(message)
        {
            this.statusCode = statusCode;
        }

        public int getStatusCode()
        {
            return statusCode;
        }
    }

    public static class LicensingAPI
    {
        /// <summary>The stand-in holds no library state, so there is nothing to release.</summary>
        public static void cleanup()
        {
        }
    }

    public class Attribute
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void set(string name, string value)
        {
            values[name] = value;
        }
    }

    public class ApplicationContext
    {
        private readonly Attribute attribute;

        public ApplicationContext(Attribute attribute)
        {
            this.attribute = attribute;
        }

        /// <summary>Installs a base64 permission ticket and answers the base64 revocation ticket.</summary>
        public string install(string ticket, Attribute installAttribute)
        {
            if (!attribute.values.ContainsKey("appcontext_contact_server"))
            {
                throw new LicensingException("No contact server set", 3);
            }
            try
            {
                return Convert.ToBase64String(Stubs.Tickets.Revocation(Convert.FromBase64String(ticket)));
            }
            catch (FormatException e)
            {
                throw new LicensingException("Invalid ticket: " + e.Message, 5035);
            }
        }
    }
}

namespace SentinelRMSCore
{
    public class RMSException
    {
        public class RMSLicenseCoreException : Exception
        {
            private readonly uint errorCode;

            public RMSLicenseCoreException(string message, uint errorCode) : base(message)
            {
                this.errorCode = errorCode;
            }

            public string getErrorMessage()
            {
                return Message;
            }

            public uint getErrorCode()
            {
                return errorCode;
            }
        }
    }

    public class RMSDKCore
    {
        private string contactServer;

        public uint VLSinitialize()
        {
            return 0;
        }

        public uint VLSsetContactServer(string serverName)
        {
            contactServer = serverName;
            return 0;
        }

        /// <summary>Revokes by the first ticketLength bytes of the permission ticket into revocationTicket.</summary>
        public uint VLSrevokeByPermissionTicket(string userName, string password, byte[] permissionTicket, uint ticketLength, ref byte[] revocationTicket)
        {
            if (contactServer == null)
            {
                throw new RMSException.RMSLicenseCoreException("No contact server set", 3);
            }
            try
            {
                byte[] ticket = new byte[ticketLength];
                Array.Copy(permissionTicket, ticket, ticketLength);
                revocationTicket = Stubs.Tickets.Revocation(ticket);
                return 0;
            }
            catch (FormatException e)
            {
                throw new RMSException.RMSLicenseCoreException("Invalid permission ticket: " + e.Message, 92);
            }
        }

        public uint VLScleanup()
        {
            contactServer = null;
            return 0;
        }
    }
}
