using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Query panel of the smart panel; RefreshCache drops what it has read from the server.
    /// </summary>
    public abstract class QueryUC : UserControl
    {
        public abstract void RefreshCache();
    }

    /// <summary>
    /// Ad hoc query builder panel supplied by a version library.
    /// </summary>
    public abstract class QueryBuilderControlUC : UserControl
    {
    }

    /// <summary>
    /// Panel listing the server's process templates, supplied by a version library.
    /// </summary>
    public abstract class ProcessTemplateLibraryUc : UserControl
    {
    }
}
