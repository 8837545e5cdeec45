/*
 * Revokes a license through the SentinelRMSCore library by sending a permission ticket to a
 * contact server, and returns the revocation ticket the server produces. revoke stores the given
 * ticket, initializes the library, sets Server_Name as the contact server and requests revocation.
 * It then writes the result to a working file, cleans up the library and deletes that file.
 * Server_Name must be set before revoke is called. Library errors appear in two message boxes and
 * other errors go to the console; in both cases the method still returns whatever
 * revocation_ticket holds.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SentinelRMSCore;

public class RevokeByPermissionTicket
{
    uint status;

    public string Server_Name;

    public byte[] getPermission_ticket()
    {
        return this.permission_ticket;
    }

    public byte[] getRevocation_ticket()
    {
        return this.revocation_ticket;
    }

    int length_of_permission_ticket = 1024;
    string permissionfilename = "permission_tkt";
    /// <summary>
    /// Passed by ref to the revocation call, which may replace it; if the call throws first, revoke
    /// returns this one-byte array.
    /// </summary>
    byte[] revocation_ticket = new byte[1];

    byte[] permission_ticket = new byte[1024];


    public byte[] revoke(byte[] permission_t)
    {

        RMSDKCore rmsLib = new RMSDKCore();

        this.permission_ticket = permission_t;

        try
        {
            status = rmsLib.VLSinitialize();
            status = rmsLib.VLSsetContactServer(Server_Name);
            status = rmsLib.VLSrevokeByPermissionTicket(null, null, this.permission_ticket, (uint)this.permission_ticket.Length, ref revocation_ticket);

            // FileMode.Create truncates any existing "revocation_tkt", so each call writes only
            // the bytes of the current ticket, one byte per Write.
            using (BinaryWriter writer = new BinaryWriter(File.Open("revocation_tkt", FileMode.Create)))
            {
                foreach (var value in revocation_ticket)
                {
                    writer.Write(value);
                }
                writer.Close();
            }

            status = rmsLib.VLScleanup();

            // 作業用のファイルは削除する
            File.Delete("revocation_tkt");

        }
        catch (RMSException.RMSLicenseCoreException ex)
        {
            MessageBox.Show("API call fail with message:" + ex.getErrorMessage(),
                                     "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
            MessageBox.Show("API call fail with error-code:" + ex.getErrorCode().ToString(),
                                 "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }
        catch (Exception e)
        {
            Console.Out.WriteLine(e.Message);
        }

        return this.revocation_ticket;
    }

} // class RevokeByPermissionTicket
