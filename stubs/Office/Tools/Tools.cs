// Stands in for the Office add-in runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Word): the add-in
// base, the factory that wraps Word documents, custom task panes and the host-item wrappers, members called
// only. The in-memory model (Model/) implements them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
    }

    /// <summary>The add-in base: holds the add-in's task panes and raises Startup and Shutdown.</summary>
    public class AddInBase : Component
    {
        private readonly CustomTaskPaneCollection _customTaskPanes = new Microsoft.Office.Model.TaskPanes();

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            HostFactory = factory;
            ServiceProvider = serviceProvider;
            PrimaryCookie = primaryCookie;
            Identifier = identifier;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected Factory HostFactory { get; }

        protected IServiceProvider ServiceProvider { get; }

        protected string PrimaryCookie { get; }

        protected string Identifier { get; }

        public CustomTaskPaneCollection CustomTaskPanes
        {
            get { return _customTaskPanes; }
        }

        /// <summary>Called by the host once the add-in is loaded.</summary>
        public virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Called by the host before the add-in is unloaded.</summary>
        public virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
            _customTaskPanes.Dispose();
        }
    }

    public interface CustomTaskPane : IDisposable
    {
        UserControl Control { get; }
        string Title { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        object Window { get; }
        event EventHandler VisibleChanged;
    }

    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        int Count { get; }
        CustomTaskPane this[int Index] { get; }
        CustomTaskPane Add(UserControl control, string title);
        CustomTaskPane Add(UserControl control, string title, object window);
        bool Remove(CustomTaskPane customTaskPane);
    }
}

namespace Microsoft.Office.Tools.Word
{
    public interface ApplicationFactory : Microsoft.Office.Tools.Factory
    {
        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
        Document GetVstoObject(Microsoft.Office.Interop.Word.Document document);
        bool HasVstoObject(Microsoft.Office.Interop.Word.Document document);
    }

    public partial interface ContentControlBase
    {
        Microsoft.Office.Interop.Word.ContentControl InnerObject { get; }
    }

    public interface ContentControl : ContentControlBase
    {
        Microsoft.Office.Interop.Word.Range Range { get; }
    }
}

namespace Microsoft.Office.Tools.Word.Extensions
{
    /// <summary>The extension form of <see cref="ApplicationFactory.GetVstoObject"/>.</summary>
    public static class DocumentExtensions
    {
        public static Microsoft.Office.Tools.Word.Document GetVstoObject(this Microsoft.Office.Interop.Word.Document document, ApplicationFactory factory)
        {
            return factory.GetVstoObject(document);
        }
    }
}
