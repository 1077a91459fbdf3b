// Stands in for Word as the add-in's host: starts the in-memory Word application, opens the .docx given on the
// command line (else, or when it can't be opened, a new document), loads the add-in as Word's add-in runtime
// does (constructor, Initialize, ribbons, Startup) and shows the host window.
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Model;

namespace WordHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var word = new WordApplication();
            var addIn = new TalleFen.ThisAddIn(new WordFactory(), new HostServices(word));
            addIn.Initialize();
            var ribbons = addIn.CreateRibbonObjects();
            addIn.FinishInitialization();

            if (args.Length > 0)
            {
                object fileName = Path.GetFullPath(args[0]);
                try
                {
                    word.Documents.Open(ref fileName);
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    // As Word: the message, then a new document.
                    MessageBox.Show(exception.Message, "Microsoft Word", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    word.Documents.Add();
                }
            }
            else
            {
                word.Documents.Add();
            }

            foreach (var ribbon in ribbons)
            {
                ribbon.OnLoad();
            }

            using (var window = new HostWindow(word, addIn, ribbons))
            {
                Application.Run(window);
            }

            foreach (var ribbon in ribbons)
            {
                ribbon.OnClose();
            }
            addIn.OnShutdown();
            return 0;
        }
    }
}
