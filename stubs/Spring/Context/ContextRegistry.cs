// Stands in for Spring.NET's Spring.Context.Support.ContextRegistry: the process-wide root context.
namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static readonly object SyncRoot = new object();
        private static IApplicationContext _context;

        /// <summary>
        /// The registered root context; when none was registered, an empty one is made and kept,
        /// so that objects registered into it later are found by those who already hold it.
        /// </summary>
        public static IApplicationContext GetContext()
        {
            lock (SyncRoot)
            {
                return _context ?? (_context = new StaticApplicationContext());
            }
        }

        public static void RegisterContext(IApplicationContext context)
        {
            lock (SyncRoot)
            {
                _context = context;
            }
        }
    }
}
