/*
 * xUnit tests that drive Form1 through Window against a fresh Ems. xUnit builds one class instance
 * per test, so each test gets its own server and clean registry, and Dispose tears them down.
 * Tests seed ids with Ems.Store, type an id or click a button, then check the message texts,
 * control states, registry values, lservrc lines and the server's activation records. Activate is
 * the shared activation path, and the rule tests reuse it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gemalto.PscDemo.EntitlementCreation;
using Xunit;

public class EntitlementCreationTests : IDisposable
{
    /// <summary>
    /// Exact texts Form1 must show: network registration finished, and license release finished
    /// with the program closing.
    /// </summary>
    private const string Done = "ネットワークライセンスの登録を終了しました。";
    private const string Revoked = "ライセンスの解除を終了しました。本プログラムを終了します。";
    private readonly Ems ems = new Ems("/ems");

    public void Dispose()
    {
        ems.Dispose();
    }

    /// <summary>Activates the entitlement through the window; answers the activation id.</summary>
    internal static string Activate(string eid)
    {
        // The form must show only Done and close itself; NETAID is read after the window is gone,
        // from the 2020 key where the activation stores it.
        using (Window window = new Window(new Form1()))
        {
            window.Type(eid);
            window.Click("btnActivate");
            Assert.Equal(new[] { Done }, window.Messages);
            Assert.True(window.Form.IsDisposed);
        }
        return Ems.Stored("2020", "NETAID");
    }

    [Fact]
    public void OpensWithNoStoredIds()
    {
        using (Window window = new Window(new Form1()))
        {
            Assert.Empty(window.Messages);
            Assert.True(window.Form.Visible);
            // With nothing stored and nothing typed, both actions stay disabled.
            Assert.Equal("On-Premise Mode", window.Find<StatusStrip>("statusStrip1").Items[0].Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
            Assert.False(window.Find<Button>("btnRevoke").Enabled);
        }
    }

    [Fact]
    public void StartsWithStoredIdsOfferingRevoke()
    {
        // Stored ids alone must fill in the customer (CUST-1002 for Network2020) and enable only
        // Revoke.
        Ems.Store("2020", Ems.Network2020, "stored-aid");
        using (Window window = new Window(new Form1()))
        {
            Assert.Empty(window.Messages);
            Assert.Equal("CUST-1002", window.Find<TextBox>("textCustomerID").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
            Assert.True(window.Find<Button>("btnRevoke").Enabled);
        }
    }

    [Fact]
    public void TypedEntitlementIdShowsCustomer()
    {
        using (Window window = new Window(new Form1()))
        {
            // Typing the same id must give the same customer as the stored case and enable
            // Activate.
            window.Type(Ems.Network2020);
            Assert.Equal("CUST-1002", window.Find<TextBox>("textCustomerID").Text);
            Assert.True(window.Find<Button>("btnActivate").Enabled);
        }
    }

    [Fact]
    public void ActivateWritesKeysAndStoresIds()
    {
        string aid = Activate(Ems.Network2020);
        Assert.Equal(Ems.Network2020, Ems.Stored("2020", "NETEID"));
        string[] lines = File.ReadAllLines(Ems.Lservrc);
        Assert.StartsWith("MDLT2020N ", lines[1]);
        Assert.Equal("#AID=" + aid, lines[2]);
        // Single also asserts that the server holds exactly one record for this aid.
        Assert.Equal("ACTIVATED", ems.Server.activations.Single(a => a.aId == aid).state);
    }

    [Fact]
    public void RevokeClearsStoredIds()
    {
        // Activating first gives the registry an aid the server knows, so the new window can
        // revoke it.
        string aid = Activate(Ems.Network2020);
        using (Window window = new Window(new Form1()))
        {
            window.Click("btnRevoke");
            Assert.Equal(new[] { Revoked }, window.Messages);
            Assert.True(window.Form.IsDisposed);
        }
        // Revocation must leave empty values, not delete them, so Stored returns "" rather than
        // null.
        Assert.Equal("", Ems.Stored("2020", "NETEID"));
        Assert.Equal("", Ems.Stored("2020", "NETAID"));
        Assert.Equal("REVOKED", ems.Server.activations.Single(a => a.aId == aid).state);
    }

    [Fact]
    public void ExitCloses()
    {
        using (Window window = new Window(new Form1()))
        {
            // button1 is the exit button; clicking it must close the form with no message.
            window.Click("button1");
            Assert.True(window.Form.IsDisposed);
        }
    }
}

public class EntitlementCreationRuleTests : IDisposable
{
    /// <summary>
    /// Refusal text: the license file is for standalone use, this program is for network licenses,
    /// and the standalone program should be used instead.
    /// </summary>
    private const string Standalone = "ライセンスファイルはスタンドアロン用です。\n本プログラムはネットワークライセンス用（LMTNet.exe）です。\nスタンドアロンライセンス用のプログラム（LMTStd.exe）をお使いください。";
    private readonly Ems ems = new Ems("/ems");

    public void Dispose()
    {
        ems.Dispose();
    }

    [Fact]
    public void ActivationUsedUpByThe2018ActivationIsRevokedAndCreatedAgain()
    {
        // Trace: the first activation stores the ids under 2020. The test then moves them to 2018
        // with the id in upper case and blanks 2020. A second activation is then expected to
        // revoke the 2018 activation, clear its NETAID and create a new one.
        string oldAid = EntitlementCreationTests.Activate(Ems.Network2020);
        Ems.Store("2018", Ems.Network2020.ToUpper(), oldAid);
        Ems.Store("2020", "", "");
        string newAid = EntitlementCreationTests.Activate(Ems.Network2020);
        Assert.NotEqual(oldAid, newAid);
        Assert.Equal("", Ems.Stored("2018", "NETAID"));
        Assert.Equal("REVOKED", ems.Server.activations.Single(a => a.aId == oldAid).state);
        Assert.Equal("ACTIVATED", ems.Server.activations.Single(a => a.aId == newAid).state);
    }

    [Fact]
    public void StandaloneOrUnknownStoredEntitlementIsRefusedAtStart()
    {
        // Both ids must get the same refusal at startup, each with 2020 overwritten on the one
        // shared server.
        foreach (string eid in new[] { Ems.Standalone, Ems.Unknown })
        {
            Ems.Store("2020", eid, "");
            using (Window window = new Window(new Form1()))
            {
                Assert.Equal(new[] { Standalone }, window.Messages);
                Assert.True(window.Form.IsDisposed);
            }
        }
    }

    [Fact]
    public void FailedLoginForTypedIdOffersNothing()
    {
        using (Window window = new Window(new Form1()))
        {
            // An id the server cannot log in with must show no message, leave the customer empty
            // and keep Activate disabled.
            window.Type(Ems.Unknown);
            Assert.Empty(window.Messages);
            Assert.Equal("", window.Find<TextBox>("textCustomerID").Text);
            Assert.False(window.Find<Button>("btnActivate").Enabled);
        }
    }

    [Fact]
    public void RefusedRevocationRequestKeepsStoredIds()
    {
        // The server has no activation with this aid, so the revocation request must fail and both
        // stored values must stay as they were.
        Ems.Store("2020", Ems.Network2020, "unknown-aid");
        using (Window window = new Window(new Form1()))
        {
            window.Click("btnRevoke");
            Assert.Equal(new[] { "permissionTicetの取得に失敗しました。" }, window.Messages);
        }
        Assert.Equal(Ems.Network2020, Ems.Stored("2020", "NETEID"));
        Assert.Equal("unknown-aid", Ems.Stored("2020", "NETAID"));
    }
}
