using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Model;
using Microsoft.Office.Tools.Ribbon;
using TalleFen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the add-in as Word does: in a domain of its own, based in the add-in's folder (the version libraries
/// of the TFSLib setting lie in TFS20xx\ there) and reading the add-in's config (App.config here). The session
/// in that domain starts the add-in once per run (Globals take one add-in per process).
/// </summary>
public sealed class AddInFixture : IDisposable
{
    private readonly AppDomain _domain;
    public readonly Session Session;

    public AddInFixture()
    {
        var setup = new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
        };
        _domain = AppDomain.CreateDomain("add-in", null, setup);
        Session = (Session)_domain.CreateInstanceAndUnwrap(typeof(Session).Assembly.FullName, typeof(Session).FullName);
    }

    public void Dispose()
    {
        Session.Close();
        AppDomain.Unload(_domain);
    }
}

/// <summary>
/// Starts the add-in as stubs/WordHost does: the in-memory Word, ThisAddIn, its start-up and ribbons, a new
/// document and the ribbons' load. The team server stand-in reads a temporary copy of the sample collection.
/// </summary>
public sealed partial class Session : MarshalByRefObject
{
    private readonly string _store = Path.Combine(Path.GetTempPath(), "tallefen-tests-" + Guid.NewGuid().ToString("N"));
    private readonly WordApplication _word = new WordApplication();
    private readonly ThisAddIn _addIn;
    private readonly RibbonBase[] _ribbons;

    public Session()
    {
        Directory.CreateDirectory(_store);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore", "DefaultCollection.xml"), Path.Combine(_store, "DefaultCollection.xml"));
        Environment.SetEnvironmentVariable("TFS_LOCAL_STORE", _store);
        // The licence code's documents folder ("%public%\Documents") lies in the temporary store.
        Environment.SetEnvironmentVariable("public", _store);
        Directory.CreateDirectory(_store + "\\Documents");

        _addIn = new ThisAddIn(new WordFactory(), new Services(_word));
        _addIn.Initialize();
        _ribbons = _addIn.CreateRibbonObjects();
        _addIn.FinishInitialization();
        _word.Documents.Add();
        foreach (var ribbon in _ribbons)
            ribbon.OnLoad();
    }

    private SmartOfficeRibbon Ribbon => _ribbons.OfType<SmartOfficeRibbon>().Single();

    /// <summary>Clicks a ribbon button by its designer field name, as a user's press does.</summary>
    private void Click(string button)
    {
        var field = typeof(SmartOfficeRibbon).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance);
        ((RibbonObjectFactory.LabeledControl)field.GetValue(Ribbon)).PerformClick();
    }

    public void Close()
    {
        foreach (var ribbon in _ribbons)
            ribbon.OnClose();
        _addIn.OnShutdown();
        Directory.Delete(_store, true);
    }

    public override object InitializeLifetimeService()
    {
        return null;
    }

    private sealed class Services : IServiceProvider
    {
        private readonly Microsoft.Office.Interop.Word.Application _word;

        public Services(Microsoft.Office.Interop.Word.Application word)
        {
            _word = word;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Microsoft.Office.Interop.Word.Application) ? _word : null;
        }
    }
}

[CollectionDefinition("AddIn")]
public sealed class AddInCollection : ICollectionFixture<AddInFixture>
{
}

/// <summary>
/// Reads and closes the message boxes the code shows while a test runs; other forms get the script once and
/// are closed after it.
/// </summary>
internal sealed class Dialogs : IDisposable
{
    public readonly List<string> Messages = new List<string>();
    private readonly Timer _timer = new Timer { Interval = 100 };
    private readonly HashSet<Form> _started = new HashSet<Form>();
    private readonly HashSet<Form> _done = new HashSet<Form>();

    public Dialogs(Action<Form> script = null)
    {
        _timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null && _started.Add(form))
                {
                    Messages.Add((string)text.GetValue(form));
                    form.Close();
                }
                else if (text == null && _started.Add(form))
                {
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            script?.Invoke(form);
                        }
                        catch (Exception ex)
                        {
                            Messages.Add(ex.ToString());
                        }
                        _done.Add(form);
                    }));
                }
                else if (_done.Remove(form))
                {
                    form.Close();
                }
            }
        };
        _timer.Start();
    }

    public void Dispose()
    {
        _timer.Dispose();
    }
}
