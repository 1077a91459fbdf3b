using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Runs the auto-updater's Main in this process and answers each of its message boxes as a user
/// would (Yes, else OK), writing the box's text to standard output; the tests start it as a child.
/// </summary>
public static class AutoUpdaterRunner
{
    [STAThread]
    public static void Main(string[] args)
    {
        var timer = new Timer { Interval = 200 };
        timer.Tick += (sender, e) => AnswerMessageBoxes();
        timer.Start();
        JaltaNix.AutoUpdater.Program.Main(args);
    }

    private static void AnswerMessageBoxes()
    {
        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
        {
            Console.WriteLine("MessageBox: " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            var buttons = box.Controls.OfType<Button>().ToList();
            (buttons.FirstOrDefault(b => b.Text == "Yes") ?? buttons.First(b => b.Text == "OK")).PerformClick();
        }
    }
}
