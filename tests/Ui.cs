using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives a window as a user does: finds its controls and answers its message boxes.</summary>
static class Ui
{
    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    /// <summary>Runs the action and answers each message box it opens: reads it and presses its button.</summary>
    public static List<string> Answering(System.Action action)
    {
        var seen = new List<string>();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                seen.Add(box.Text + ":" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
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
        return seen;
    }

    public static void DeleteStoredIds()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Sybelix", false);
    }
}
