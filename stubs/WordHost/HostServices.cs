// Stands in for the add-in runtime's host services: hands the add-in the Word application it asks for.
using System;

namespace WordHost
{
    /// <summary>The host items the add-in asks for by type: the Word application.</summary>
    internal sealed class HostServices : IServiceProvider
    {
        private readonly Microsoft.Office.Interop.Word.Application _word;

        public HostServices(Microsoft.Office.Interop.Word.Application word)
        {
            _word = word;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Microsoft.Office.Interop.Word.Application) ? _word : null;
        }
    }
}
