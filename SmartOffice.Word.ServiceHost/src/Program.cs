namespace SmartOffice.Word.ServiceHost
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;
    using JaltaNix.Word.Services;
    using SmartOffice.Word.OpenXml.BusinessLogic;

    /// <summary>
    /// Hosts the document generator service at the net.pipe address ServiceManager gives and lives as
    /// long as the add-in's process. Arguments: the host's id (SmartOfficeDataImportId), the address
    /// and the add-in's process id.
    /// </summary>
    static class Program
    {
        static void Main(string[] arguments)
        {
            // The binding is the client's (ServiceManager.GetServiceInstance): large documents and
            // long generation runs.
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.SendTimeout = new TimeSpan(0, 50, 0);
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            ServiceHost serviceHost = new ServiceHost(typeof(DocumentGeneratorService));
            serviceHost.AddServiceEndpoint(typeof(IDocumentGenerator), binding, arguments[1]);
            serviceHost.Open();

            // The add-in's process is polled: Mono's WaitForExit returns at once for a process
            // that is not a child.
            Process addInProcess = Process.GetProcessById(Convert.ToInt32(arguments[2]));
            while (!addInProcess.HasExited)
            {
                Thread.Sleep(1000);
            }
        }
    }
}
