// Starts the team-server stand-in's work-item REST endpoint (stubs/TeamFoundation WorkItemRestService) on this
// machine: https on 127.0.0.1 (trust-certificate.sh gives Mono the port's certificate and makes it trusted), on the
// local store (TFS_LOCAL_STORE, or TfsStore/ beside the program with the sample collections).
using System;
using System.Threading;
using Microsoft.TeamFoundation.Local;

namespace WorkItemRest
{
    public static class Program
    {
        /// <summary>
        /// WorkItemRest.exe [PREFIX]: serves PREFIX (default https://127.0.0.1:8443/) until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var service = new WorkItemRestService(args.Length > 0 ? args[0] : "https://127.0.0.1:8443/");
            Console.WriteLine("Work item endpoint at " + service.Prefix + " on the store " + LocalStore.Folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
