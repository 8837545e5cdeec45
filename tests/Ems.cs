/*
 * Starts an EmsServer.Server on a free loopback port, loaded from entitlements.json in the base
 * directory, and puts its address in the process variables EMS_URL and EMS_PORT. The constructor
 * and Dispose both call Clean, so every test starts and ends without stored ids, license files or
 * folders. Store and Stored write and read the per-year General key that tests seed and check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// The EMS stand-in on a free loopback port with the sample entitlements, the windows pointed at
/// it; cleans up what the windows write, before and after.
/// </summary>
class Ems : IDisposable
{
    public const string Network = "2f6c1e3a-5b7d-4c19-9e2a-8d4f0b6a2025";
    public const string Network2020 = "7d3e9a41-c2b8-4f06-a5d1-3e8c7b9f2020";
    public const string Standalone = "9b4a2c7e-1f35-4d8a-b6e0-5c2d8a1e0001";
    public const string Unknown = "00000000-0000-4000-8000-000000000000";
    /// <summary>
    /// Only this file is resolved against the startup folder; the ticket names in Clean are
    /// relative to the current directory.
    /// </summary>
    public static readonly string Lservrc = Path.Combine(Application.StartupPath, "lservrc");
    private static readonly string SharedFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "/Thales";
    public static readonly string SharedLservrc = SharedFolder + "/Sentinel RMS License Manager/WinNT/lservrc";
    private static readonly string LogRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Mutoh";
    public static readonly string LogFolder = LogRoot + "/Lt_License_Log";

    public readonly EmsServer.Server Server;

    public Ems(string path)
    {
        // Port 0 lets the OS choose a free port; the probe is stopped to release it so the server
        // can bind it next.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new EmsServer.Server(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "entitlements.json"));
        Server.Start();
        Environment.SetEnvironmentVariable("EMS_URL", "http://127.0.0.1:" + port + path);
        Environment.SetEnvironmentVariable("EMS_PORT", port.ToString());
        Clean();
    }

    public void Dispose()
    {
        Server.Stop();
        Environment.SetEnvironmentVariable("EMS_URL", null);
        Environment.SetEnvironmentVariable("EMS_PORT", null);
        Clean();
    }

    private static void Clean()
    {
        // With false, a missing tree is not an error; File.Delete also ignores absent files, but
        // Directory.Delete would throw, hence the Exists check.
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Sybelix", false);
        foreach (string file in new[] { Lservrc, "permissionTkt", "revocationTkt", "revocation_tkt" })
        {
            File.Delete(file);
        }
        foreach (string folder in new[] { SharedFolder, LogRoot })
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Creates the key path if it is absent; empty strings are stored as empty values, which the
    /// rule tests use to blank the 2020 ids.
    /// </summary>
    public static void Store(string year, string eid, string aid)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Sybelix\MDrafLT\" + year + @"\General"))
        {
            key.SetValue("NETEID", eid);
            key.SetValue("NETAID", aid);
        }
    }

    public static string Stored(string year, string name)
    {
        // OpenSubKey returns null for a missing key, so a Store or an activation must have written
        // the key first.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Sybelix\MDrafLT\" + year + @"\General"))
        {
            return (string)key.GetValue(name);
        }
    }
}
