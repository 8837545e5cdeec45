/*
 * Drives ConnectEMS.Form1 through Window against the server held by Ems. Each outcome is checked
 * on both sides: the window's messages and controls, the ids read back through Ems.Stored, the
 * Lservrc files and log folder, and the state of the server's activations. xUnit builds a new
 * instance for every test and disposes it afterwards, so each test gets its own Ems. The first
 * class covers the normal flows. The second covers refusals and fallbacks, and it uses
 * ConnectEmsTests.Activate to set up a real activation first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class ConnectEmsTests : IDisposable
{
    /// <summary>
    /// These are compared verbatim with the window's messages, so any change to the form's wording
    /// must be made here too.
    /// </summary>
    private const string Done = "ネットワークライセンスの登録を終了しました。";
    private const string Revoked = "ライセンスの解除を終了しました。本プログラムを終了します。";
    /// <summary>
    /// The path is the prefix of the server's REST v5 routes.
    /// </summary>
    private readonly Ems ems = new Ems("/ems/api/v5/");

    public void Dispose()
    {
        ems.Dispose();
    }

    private static Window Open()
    {
        return new Window(new ConnectEMS.Form1());
    }

    /// <summary>Activates the entitlement through the window; answers the activation id.</summary>
    internal static string Activate(string eid)
    {
        using (Window window = Open())
        {
            window.Type(eid);
            window.Click("btnActivate");
            // Exactly one message is expected, so any extra dialog fails the caller's test.
            Assert.Equal(new[] { Done }, window.Messages);
        }
        // This is read after the window is disposed, so the id comes from what activation stored
        // under 2025/NETAID and not from the window.
        return Ems.Stored("2025", "NETAID");
    }

    [Fact]
    public void OpensWithNoStoredIds()
    {
        using (Window window = Open())
        {
            Assert.Empty(window.Messages);
            Assert.True(window.Form.Visible);
            // A lock code is shown before any id is typed, and both buttons stay disabled until an
            // entitlement is known.
            Assert.NotEqual("", window.Find<TextBox>("textLockCode").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
            Assert.False(window.Find<Button>("btnRevoke").Enabled);
        }
    }

    [Fact]
    public void StartsWithStoredIdsOfferingRevoke()
    {
        // The ids are stored before the window opens, so the form finds them at start: it fills
        // the EID box and enables only Revoke.
        Ems.Store("2025", Ems.Network, "stored-aid");
        using (Window window = Open())
        {
            Assert.Empty(window.Messages);
            Assert.Equal(Ems.Network, window.Find<TextBox>("textEID").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
            Assert.True(window.Find<Button>("btnRevoke").Enabled);
        }
    }

    [Fact]
    public void TypedEntitlementIdShowsCustomer()
    {
        using (Window window = Open())
        {
            window.Type(Ems.Network);
            Assert.Equal("Sample Drafting Office", window.Find<TextBox>("textCustomerID").Text);
            Assert.True(window.Find<Button>("btnActivate").Enabled);
            // Dropping the first character gives an id the server is not expected to know, so the
            // customer is cleared and Activate is disabled again.
            window.Type(Ems.Network.Substring(1));
            Assert.Equal("", window.Find<TextBox>("textCustomerID").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
        }
    }

    [Fact]
    public void ActivateWritesKeysAndStoresIds()
    {
        string aid = Activate(Ems.Network);
        Assert.Equal(Ems.Network, Ems.Stored("2025", "NETEID"));
        // Lines are compared by their first word. The keys have the form "feature digest", so each
        // key line starts with its feature name, and the #AID= line carries the new activation id.
        Assert.Equal(new[] { "", "MDLT2025N", "SpiritLTNetwork", "#AID=" + aid },
            File.ReadAllLines(Ems.Lservrc).Select(line => line.Split(' ')[0]));
        Assert.Equal("ACTIVATED", ems.Server.activations.Single(a => a.aId == aid).state);
    }

    [Fact]
    public void RevokeClearsStoredIdsAndSharedLservrc()
    {
        string aid = Activate(Ems.Network);
        // A 2016 id is stored as well, so the test also checks that revoking clears that version's
        // NETAID.
        Ems.Store("2016", Ems.Network, aid);
        Directory.CreateDirectory(Path.GetDirectoryName(Ems.SharedLservrc));
        string[] kept = { "# 他社製品のライセンス", "OTHERVENDOR key" };
        Encoding sjis = Encoding.GetEncoding("Shift_JIS");
        // The shared file is written in Shift_JIS and holds the activation's lines plus another
        // vendor's two lines. Revoking must remove only its own lines and leave the file readable
        // in that encoding.
        File.WriteAllLines(Ems.SharedLservrc, File.ReadAllLines(Ems.Lservrc).Concat(kept), sjis);
        using (Window window = Open())
        {
            window.Click("btnRevoke");
            Assert.Equal(new[] { Revoked }, window.Messages);
            Assert.True(window.Form.IsDisposed);
        }
        Assert.Equal("", Ems.Stored("2025", "NETEID"));
        Assert.Equal("", Ems.Stored("2025", "NETAID"));
        Assert.Equal("", Ems.Stored("2016", "NETAID"));
        // Blank lines are ignored; only the other vendor's lines may remain.
        Assert.Equal(kept, File.ReadAllLines(Ems.SharedLservrc, sjis).Where(line => line != ""));
        Assert.Equal("REVOKED", ems.Server.activations.Single(a => a.aId == aid).state);
    }

    [Fact]
    public void ExitCloses()
    {
        using (Window window = Open())
        {
            window.Click("button1");
            Assert.True(window.Form.IsDisposed);
        }
    }
}

public class ConnectEmsRuleTests : IDisposable
{
    /// <summary>
    /// The prefix of this text depends on where the standalone id came from: a typed id at Activate
    /// or a stored id at startup.
    /// </summary>
    private const string Standalone = "スタンドアロン用です。\n本プログラムはネットワークライセンス用（LMTNet.exe）です。\nスタンドアロンライセンス用のプログラム（LMTStd.exe）をお使いください。";
    private const string NoServer = "EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。";
    private const string NoTicket = "permissionTicetの取得に失敗しました。";
    private readonly Ems ems = new Ems("/ems/api/v5/");

    public void Dispose()
    {
        ems.Dispose();
    }

    [Fact]
    public void StandaloneEntitlementIsRefusedAtStartAndAtActivate()
    {
        using (Window window = new Window(new ConnectEMS.Form1()))
        {
            window.Type(Ems.Standalone);
            window.Click("btnActivate");
            Assert.Equal(new[] { "御購入されたライセンスは" + Standalone }, window.Messages);
            Assert.True(window.Form.IsDisposed);
        }
        // The refusal comes before anything is written or activated, so neither Lservrc nor the
        // server shows a trace of it.
        Assert.False(File.Exists(Ems.Lservrc));
        Assert.Empty(ems.Server.activations);

        // The id is stored with an empty activation id, so the refusal comes at startup from the
        // stored entitlement alone, with the licence-file prefix.
        Ems.Store("2025", Ems.Standalone, "");
        using (Window window = new Window(new ConnectEMS.Form1()))
        {
            Assert.Equal(new[] { "ライセンスファイルは" + Standalone }, window.Messages);
            Assert.True(window.Form.IsDisposed);
        }
    }

    [Fact]
    public void UnknownIdAndUnreachableServerGiveTheConnectionError()
    {
        using (Window window = new Window(new ConnectEMS.Form1()))
        {
            // The unknown id gets a 404 from the running server, and the known id gets no answer
            // after Stop; both must give the same connection message.
            window.Type(Ems.Unknown);
            ems.Server.Stop();
            window.Type(Ems.Network);
            Assert.Equal(new[] { NoServer, NoServer }, window.Messages);
            Assert.Equal("", window.Find<TextBox>("textCustomerID").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
        }
    }

    [Fact]
    public void RefusedPermissionTicketKeepsStoredIdsAndLservrcAndLogs()
    {
        // The activation belongs to Network2020 but is stored under Network. The server's
        // permission-ticket route matches the activation against the authorized entitlement, so it
        // refuses.
        string otherAid = ConnectEmsTests.Activate(Ems.Network2020);
        string lservrc = File.ReadAllText(Ems.Lservrc);
        Ems.Store("2025", Ems.Network, otherAid);
        using (Window window = new Window(new ConnectEMS.Form1()))
        {
            window.Click("btnRevoke");
            Assert.Equal(new[] { NoTicket }, window.Messages);
        }
        // A refusal must change nothing: the ids, the Lservrc text and the activation state all
        // stay as they were.
        Assert.Equal(Ems.Network, Ems.Stored("2025", "NETEID"));
        Assert.Equal(otherAid, Ems.Stored("2025", "NETAID"));
        Assert.Equal(lservrc, File.ReadAllText(Ems.Lservrc));
        // Exactly one log file is expected, and it must name the activation id that was tried.
        Assert.Contains("AID：" + otherAid, File.ReadAllText(Directory.GetFiles(Ems.LogFolder).Single()));
        Assert.Equal("ACTIVATED", ems.Server.activations.Single().state);
    }

    [Fact]
    public void RevokeTakesTheActivationIdFromLservrcWhenServerAndRegistryLackIt()
    {
        File.WriteAllLines(Ems.Lservrc, new[] { "", "MDLT2025N key", "#AID=lservrc-aid" });
        Ems.Store("2025", Ems.Network, "stored-aid");
        using (Window window = new Window(new ConnectEMS.Form1()))
        {
            // The stored id is blanked after the form has opened, so at revoke time neither the
            // registry nor the fresh server has an id. The logged id shows the fallback to
            // Lservrc's #AID= line.
            Ems.Store("2025", Ems.Network, "");
            window.Click("btnRevoke");
            Assert.Equal(new[] { NoTicket }, window.Messages);
        }
        Assert.Contains("AID：lservrc-aid", File.ReadAllText(Directory.GetFiles(Ems.LogFolder).Single()));
    }
}
