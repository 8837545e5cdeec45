using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A window shown as a user starts it, driven as a user does: typing, clicking, and answering each
/// message box (reading it and pressing its button). Messages holds the texts of the boxes shown.
/// </summary>
class Window : IDisposable
{
    public readonly Form Form;
    public readonly List<string> Messages = new List<string>();

    public Window(Form form)
    {
        Form = form;
        Do(form.Show);
    }

    public T Find<T>(string name) where T : Control
    {
        return (T)Form.Controls.Find(name, true).Single();
    }

    public void Type(string entitlementId)
    {
        Do(() => Find<TextBox>("textEID").Text = entitlementId);
    }

    public void Click(string button)
    {
        Do(Find<Button>(button).PerformClick);
    }

    private void Do(Action action)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                Assert.Equal("ライセンスメンテナンスツール", box.Text);
                Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Controls.OfType<Button>().First().PerformClick();
            }
        };
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            timer.Dispose();
        }
    }

    public void Dispose()
    {
        Form.Dispose();
    }
}
