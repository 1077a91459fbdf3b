namespace TalleFen
{
    /// <summary>
    /// The add-in's host part: the constructor the host calls with its factory and services, the initialisation
    /// that takes the Word application from the host, and the ribbons the add-in hands to the host.
    /// </summary>
    public partial class ThisAddIn : EVLENO.BaseWordAddIn.BaseSmartWordAddin
    {
        public ThisAddIn(global::Microsoft.Office.Tools.Word.ApplicationFactory factory, global::System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        /// <summary>
        /// Called by the host first: takes the Word application from the host's services.
        /// </summary>
        public void Initialize()
        {
            this.Application = (global::Microsoft.Office.Interop.Word.Application)this.ServiceProvider.GetService(typeof(global::Microsoft.Office.Interop.Word.Application));
            Globals.ThisAddIn = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
        }

        /// <summary>
        /// Called by the host once the ribbons are made: wires start-up and shutdown and raises Startup.
        /// </summary>
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        /// <summary>
        /// Called by the host to get the add-in's ribbons.
        /// </summary>
        public global::Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbonObjects()
        {
            return Globals.Ribbons.CreateRibbons();
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;

        private static global::Microsoft.Office.Tools.Word.ApplicationFactory _factory;

        private static ThisRibbonCollection _ThisRibbonCollection;

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn
        {
            get { return _ThisAddIn; }
            set
            {
                if (_ThisAddIn == null)
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static global::Microsoft.Office.Tools.Word.ApplicationFactory Factory
        {
            get { return _factory; }
            set
            {
                if (_factory == null)
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_ThisRibbonCollection == null)
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
    }

    /// <summary>
    /// The add-in's ribbons, each made once and found by its type.
    /// </summary>
    internal sealed partial class ThisRibbonCollection
    {
        private readonly global::System.Collections.Generic.List<global::Microsoft.Office.Tools.Ribbon.RibbonBase> _ribbons =
            new global::System.Collections.Generic.List<global::Microsoft.Office.Tools.Ribbon.RibbonBase>();

        internal ThisRibbonCollection(global::Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
        {
            this.Factory = factory;
        }

        internal global::Microsoft.Office.Tools.Ribbon.RibbonFactory Factory { get; }

        internal global::Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbons()
        {
            if (_ribbons.Count == 0)
            {
                _ribbons.Add(new SmartOfficeRibbon());
            }
            return _ribbons.ToArray();
        }

        internal T GetRibbon<T>() where T : global::Microsoft.Office.Tools.Ribbon.RibbonBase
        {
            foreach (var ribbon in _ribbons)
            {
                if (ribbon is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
