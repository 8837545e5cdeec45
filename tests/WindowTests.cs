using System.Windows.Forms;
using Xunit;

public class WindowTests
{
    [Fact]
    public void ConnectEmsWindowOpens()
    {
        Ui.DeleteStoredIds();
        using (var form = new ConnectEMS.Form1())
        {
            Assert.Empty(Ui.Answering(form.Show));
            Assert.True(form.Visible);
            Assert.NotEqual("", Ui.Find<TextBox>(form, "textLockCode").Text);
            Assert.False(Ui.Find<Button>(form, "btnActivate").Enabled);
            Assert.False(Ui.Find<Button>(form, "btnRevoke").Enabled);
            Assert.True(Ui.Find<Button>(form, "button1").Enabled);
        }
    }

    [Fact]
    public void EntitlementCreationWindowOpens()
    {
        Ui.DeleteStoredIds();
        using (var form = new Gemalto.PscDemo.EntitlementCreation.Form1())
        {
            Assert.Empty(Ui.Answering(form.Show));
            Assert.True(form.Visible);
            Assert.Equal("On-Premise Mode", Ui.Find<StatusStrip>(form, "statusStrip1").Items[0].Text);
            Assert.False(Ui.Find<Button>(form, "btnActivate").Enabled);
            Assert.False(Ui.Find<Button>(form, "btnRevoke").Enabled);
            Assert.True(Ui.Find<Button>(form, "button1").Enabled);
        }
    }
}
