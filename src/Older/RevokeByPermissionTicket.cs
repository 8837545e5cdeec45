/*
 * Sends a permission ticket to a license server through the core API, receives a revocation
 * ticket, writes its bytes to a file named revocation_tkt under the application's startup folder
 * and returns it. Server_Name must be set before revoke is called, since it becomes the contact
 * server. API and other exceptions are printed to the console, not rethrown.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SentinelRMSCore;

public class RevokeByPermissionTicket
{

    private uint status;

    private int length_of_permission_ticket = 1024;

    private String permissionfilename = "permission_tkt";
    private byte[] revocation_ticket = new byte[1];
    private byte[] permission_ticket = new Byte[1024];

    public String Server_Name;

    public byte[] getPermission_ticket()
    {
        return permission_ticket;
    }

    public byte[] getRevocation_ticket()
    {
        return revocation_ticket;
    }
    public byte[] revoke(byte[] permission_t)
    {
        RMSDKCore rmsdk = new RMSDKCore();

        permission_ticket = permission_t;

        try
        {
            status = rmsdk.VLSinitialize();
            status = rmsdk.VLSsetContactServer(Server_Name);
            // The result comes back through the ref argument, which can replace the one-byte
            // initial array.
            status = rmsdk.VLSrevokeByPermissionTicketExt(null, null, permission_t, (uint)(permission_t.Length), ref revocation_ticket);

            using (BinaryWriter writer = new BinaryWriter(File.Open(Application.StartupPath + @"\revocation_tkt", FileMode.Create)))
            {
                foreach (byte val in revocation_ticket)
                {
                    writer.Write(val);
                }
                writer.Close();
            }

            status = rmsdk.VLScleanup();
        }// catch RMException
        catch (RMSException.RMSLicenseCoreException e)
        {

            Console.Out.WriteLine("API call fail with message:" + e.getErrorMessage());
            Console.Out.WriteLine("API call fail with error-code:" + e.getErrorCode());
        }
        // catch generic exceptions
        catch (Exception e)
        {
            Console.Out.WriteLine(e.Message);
        }
        // After an exception this is whatever the field held by then, possibly that initial
        // one-byte array.
        return revocation_ticket;
    }
}
