using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JaltaNix.AutoUpdater.Uc;

/// <summary>
/// Runs the auto-updater's Main in this process and answers each of its message boxes as a user
/// would (Yes, else OK), writing the box's text to standard output; the tests start it as a child.
/// With RUNNER_INSTALLS_UPDATE=1 it also installs the update as a user would: clicks the tray's balloon,
/// then Download and, once the download is complete, Install in the download form.
/// </summary>
public static class AutoUpdaterRunner
{
    [STAThread]
    public static void Main(string[] args)
    {
        var timer = new Timer { Interval = 200 };
        timer.Tick += (sender, e) => AnswerMessageBoxes();
        if (Environment.GetEnvironmentVariable("RUNNER_INSTALLS_UPDATE") == "1")
            timer.Tick += (sender, e) => InstallUpdate();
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

    private static readonly List<Button> Pressed = new List<Button>();

    private static void InstallUpdate()
    {
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
            // The balloon's click opens the download form as a dialog: after this tick, so that the timer goes on.
            if (form.GetType().Name == "BalloonWindow")
                form.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) })));
            foreach (var button in form.Controls.OfType<DownloadUc>().SelectMany(uc => uc.Controls.Find("btnDownload", true).Concat(uc.Controls.Find("btnInstall", true))).Cast<Button>())
            {
                if (button.Visible && button.Enabled && !Pressed.Contains(button))
                {
                    Pressed.Add(button);
                    Console.WriteLine("Pressed: " + button.Text);
                    button.PerformClick();
                }
            }
        }
    }
}
