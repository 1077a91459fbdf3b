using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LMLib.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points the licence code at this machine: its documents folder ("%public%\Documents") at a fresh
/// temporary folder and its licence server address at 127.0.0.1. Users are new for every test.
/// </summary>
internal static class Env
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "lmlib-tests-" + Guid.NewGuid().ToString("N"));

    static Env()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("public", Root);
        Directory.CreateDirectory(Root + "\\Documents");
        LicenseUtility.ServerUrl = "http://127.0.0.1/deviceservices";
    }

    public static void Init()
    {
    }

    public static string NewUser()
    {
        return "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}

/// <summary>
/// Answers the windows the code opens while a test runs: message boxes are read and closed; any
/// other form gets the script once, and is closed after the script has returned.
/// </summary>
internal sealed class Dialogs : IDisposable
{
    public readonly List<string> Messages = new List<string>();
    private readonly Timer timer = new Timer { Interval = 100 };
    private readonly HashSet<Form> started = new HashSet<Form>();
    private readonly HashSet<Form> done = new HashSet<Form>();

    public Dialogs(Action<Form> script = null)
    {
        this.timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null && this.started.Add(form))
                {
                    this.Messages.Add((string)text.GetValue(form));
                    form.Close();
                }
                else if (text == null && this.started.Add(form))
                {
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            script?.Invoke(form);
                        }
                        catch (Exception ex)
                        {
                            this.Messages.Add(ex.ToString());
                        }

                        this.done.Add(form);
                    }));
                }
                else if (this.done.Remove(form))
                {
                    form.Close();
                }
            }
        };
        this.timer.Start();
    }

    public static Control Find(Control parent, string name)
    {
        return parent.Controls.Find(name, true).Single();
    }

    public static void Click(Control control)
    {
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    public void Dispose()
    {
        this.timer.Dispose();
    }
}
