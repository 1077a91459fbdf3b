namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using SmartWordInterface;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using EVLENO.Utility;
    /// <summary>
    /// Service Manager class which manages the WCF service hosts.
    /// 1. Creates WCF Service Host.
    /// 2. Refreshes the WCF Service Host.
    /// 3. Removes WCF Service Host from list.
    /// </summary>
    public static class ServiceManager
    {
        #region private members

        /// <summary>
        /// Holds the List Of BusinessLogicProxyObjects
        /// </summary>
        private static readonly List<HostProcessData> HostProcesses = new List<HostProcessData>();

        /// <summary>
        /// Main Path of Host
        /// </summary>
        private const string Path = "net.pipe://localhost/DocGen/DocumentGeneratorService/";

        /// <summary>
        /// Process
        /// </summary>
        private static Process _currentProcess = null;

        /// <summary>
        /// Process Id
        /// </summary>
        private static string _currentProcessId = string.Empty;

        /// <summary>
        /// Service limit
        /// </summary>
        private static int _defaultServiceLimit = 5;
        #endregion


        /// <summary>
        /// Current Process ID
        /// </summary>
        public static string CurrentProcessId
        {
            get
            {
                try
                {
                    // The id is looked up once and cached; later calls return the cached string.
                    // If the lookup throws, an empty string is returned and the next call tries
                    // again.
                    if (!string.IsNullOrEmpty(_currentProcessId))
                    {
                        return _currentProcessId;
                    }

                    _currentProcess = Process.GetCurrentProcess();
                    _currentProcessId = _currentProcess.Id.ToString();
                    return _currentProcessId;
                }
                catch
                {

                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        static ServiceManager()
        {
            #region Get the number of services according to configured memusage

            // The configured figure is read as a per-host memory share; 500 divided by it gives
            // how many hosts fit, so a value of 100 gives 5 hosts and 150 gives 3.33, rounded to
            // 3. A configured value of zero makes the quotient infinite, which the cap of 5 below
            // then absorbs.
            double memUsage = Convert.ToDouble(ResourceReaderUtility.ReadIntegerFromConfiguration(ConfigurationValues.ServiceHostMemoryUsage));
            double nServices = 500 / memUsage;

            // Rounding away from zero means a quotient of 2.5 starts 3 hosts, not 2, and the floor
            // below keeps at least one host even for a large configured value.
            nServices = Math.Round(nServices, MidpointRounding.AwayFromZero);
            nServices = nServices < 1 ? 1 : nServices;

            // At most 5 hosts start here, matching the value that KillServices uses as its keep
            // limit. The cap comes before the conversion, which an infinite quotient would overflow.
            nServices = nServices > _defaultServiceLimit ? _defaultServiceLimit : nServices;

            int numberofservices = Convert.ToInt32(nServices);
            #endregion

            Type classtype = typeof(ServiceManager);

            LoggingHelper.LogDebug(classtype, "Service Manager Creating Services in Constructor");

            // Each host listens on the base pipe address with its index appended, so the addresses
            // run 0 up to one less than the host count.
            for (int i = 0; i < numberofservices; i++)
            {
                StartServiceHost(string.Concat(Path, i));
            }

            LoggingHelper.LogDebug(classtype, "Service Manager Creating Services in Constructor End");
        }

        /// <summary>
        /// Gets the available service.
        /// </summary>
        /// <param name="businessLogic">The business logic.</param>
        /// <returns>IDocumentGenerator.</returns>
        public static IDocumentGenerator GetAvailableService(BusinessLogic businessLogic)
        {
            IDocumentGenerator documentGenerator = null;

            Type classtype = typeof(ServiceManager);

            LoggingHelper.LogDebug(classtype, "Service Manager GetServiceHost Start");

            // Get the available Service Host
            HostProcessData host = GetServiceHost();

            LoggingHelper.LogDebug(classtype, "Service Manager GetServiceHost End");

            // A null host means the pool is empty or the least used host is busy or over the
            // memory limit, so execution falls through and a new host is started.
            if (host != null)
            {
                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceInstance Start with host.Address"
                    + host.Address
                    + " and host.HostProcess.Id "
                    + host.HostProcess.Id);

                documentGenerator = GetServiceInstance(host.Address, businessLogic);

                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceInstance End ");

                LoggingHelper.LogDebug(classtype, "Service Manager PingHost Start ");

                bool pingResult = PingHost(documentGenerator, host.Address);

                LoggingHelper.LogDebug(classtype, "Service Manager PingHost End " + pingResult.ToString());

                if (pingResult)
                {
                    // Registering the channel marks the host as in use, so GetServiceHost will not
                    // hand it out again until UsageCompleted removes it.
                    host.ClientList.Add(documentGenerator);
                    return documentGenerator;
                }
                else
                {

                    LoggingHelper.LogDebug(classtype, "Service Manager removed host.Address "
                        + host.Address
                        + " and host.HostProcess.Id "
                        + host.HostProcess.Id);

                    // A host that fails the ping is dropped from the pool but its process is not
                    // killed here; PingHost has usually removed it already, and removing it twice
                    // does no harm.
                    RemoveHost(host);
                }
            }

            // If any available service host not found, create a new one
            bool isValidProcess = false;

            // New addresses continue from the current pool size and skip any address still held by
            // a pooled host.
            int index = HostProcesses.Count;
            int attempts = 0;

            LoggingHelper.LogDebug(classtype, "Service Manager no Service available creating new ");

            // This loop keeps starting hosts at rising indexes until one answers a ping, for at
            // most the default service limit of attempts. If StartServiceHost returns null, for
            // example when the executable is missing, the loop stops.
            while (!isValidProcess && attempts < _defaultServiceLimit)
            {
                attempts++;

                while (FindHost(p => p.Address == string.Concat(Path, index)) != null)
                {
                    index++;
                }

                string address = string.Concat(Path, index);

                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceHost Start");

                HostProcessData startServiceHost = StartServiceHost(address);

                if (startServiceHost == null)
                {
                    break;
                }

                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceInstance End ");

                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceInstance Start with addresss"
                    + address
                    + " and startServiceHost.HostProcess.Id "
                    + startServiceHost.HostProcess.Id);

                documentGenerator = GetServiceInstance(address, businessLogic);

                LoggingHelper.LogDebug(classtype, "Service Manager GetServiceInstance End ");

                // The channel is registered before the ping, so a host that fails the ping still
                // holds it in its client list, although PingHost removes that host from the pool.
                startServiceHost.ClientList.Add(documentGenerator);

                LoggingHelper.LogDebug(classtype, "Service Manager PingHost Start ");

                isValidProcess = PingHost(documentGenerator, address);

                LoggingHelper.LogDebug(classtype, "Service Manager PingHost End " + isValidProcess.ToString());

                index++;
            }

            return isValidProcess ? documentGenerator : null;
        }

        /// <summary>
        /// Manages the if client is done.
        /// </summary>
        /// <param name="documentGenerator">The document generator.</param>
        public static void UsageCompleted(IDocumentGenerator documentGenerator)
        {
            if (documentGenerator == null)
            {
                return;
            }

            // If client has finished using the service, remove it from the client list of host process object
            HostProcessData hostProcessObject = FindHost(p => p.ClientList.Contains(documentGenerator));
            // A channel that belongs to no pooled host is ignored, for example when its host has
            // already exited or been removed.
            if (hostProcessObject == null)
            {
                return;
            }

            hostProcessObject.ClientList.Remove(documentGenerator);
            // After each use the host is killed and restarted at the same address, so every
            // request gets a fresh process. This call blocks for about two seconds.
            RefreshServiceHost(hostProcessObject);
        }

        /// <summary>
        /// Kills the services.
        /// </summary>
        public static void KillServices(bool killAll = false)
        {
            var classtype = typeof(ServiceManager);

            LoggingHelper.LogDebug(classtype, "Service Manager KillServices Start");

            int removecount = 0;

            // Kill the inactive host processes
            foreach (HostProcessData hostProcessData in SnapshotHosts())
            {
                try
                {
                    LoggingHelper.LogDebug(classtype, "Service Manager killAll " + killAll.ToString());

                    // With killAll set, every host is killed and removed whatever its memory use
                    // or client count.
                    if (killAll)
                    {
                        // Kill all the host process items, regardless of anything.
                        // This should be called when the application is about to exit.
                        hostProcessData.HostProcess.Kill();
                        RemoveHost(hostProcessData);
                        continue;
                    }

                    // 52428800 bytes is 50 MiB of working set. The first five hosts in pool order
                    // are restarted when they exceed it; every host after the fifth is killed and
                    // not replaced.
                    if (GetMemory(hostProcessData.HostProcess) > 52428800 
                        && removecount < _defaultServiceLimit)
                    {
                        LoggingHelper.LogDebug(classtype, "Service Manager RefreshServiceHost Start");

                        RefreshServiceHost(hostProcessData);

                        LoggingHelper.LogDebug(classtype, "Service Manager RefreshServiceHost End");
                    }

                    if (removecount >= _defaultServiceLimit)
                    {
                        hostProcessData.HostProcess.Kill();
                        RemoveHost(hostProcessData);
                    }

                    // The counter counts every host visited, not only the ones restarted or
                    // removed, so it tracks the position in the pool.
                    removecount++;

                }
                catch (Exception ex)
                {
                    LoggingHelper.LogDebug(classtype, "Service Manager KillServices Exception " + ex.Message);
                }
            }

            LoggingHelper.LogDebug(classtype, "Service Manager KillServices End");
        }

        /// <summary>
        /// Refreshes the services.
        /// </summary>
        public static void RefreshServices()
        {
            var classtype = typeof(ServiceManager);

            LoggingHelper.LogDebug(classtype, "Service Manager RefreshServices Start");

            // Refresh the host processes
            foreach (HostProcessData hostProcessData in SnapshotHosts())
            {
                try
                {
                    LoggingHelper.LogDebug(classtype, "Service Manager RefreshServiceHost Start");

                    RefreshServiceHost(hostProcessData);

                    LoggingHelper.LogDebug(classtype, "Service Manager RefreshServiceHost End");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogDebug(classtype, "Service Manager RefreshServices Exception " + ex.Message);
                }
            }

            LoggingHelper.LogDebug(classtype, "Service Manager RefreshServices End");
        }

        #region private method

        /// <summary>
        /// Gets the memory of given process.
        /// </summary>
        /// <param name="hostProcess">The host process.</param>
        /// <returns>System.Int64.</returns>
        private static long GetMemory(Process hostProcess)
        {
            // Refresh is needed because Process caches its statistics; without it WorkingSet64
            // would return the value from an earlier read.
            hostProcess.Refresh();

            long mem = hostProcess.WorkingSet64;

            return mem;
        }

        /// <summary>
        /// Refreshes the service host.
        /// </summary>
        /// <param name="hostProcessData">The host process data.</param>
        private static void RefreshServiceHost(HostProcessData hostProcessData)
        {
            var classtype = typeof(ServiceManager);

            string address = hostProcessData.Address;

            LoggingHelper.LogDebug(classtype, "Service Manager RefreshServiceHost removed hostProcessData.HostProcess.Id "
                + hostProcessData.HostProcess.Id
                + " and address "
                + address);

            // The old entry is removed before the replacement starts, so the new host gets the
            // same address without a duplicate entry.
            hostProcessData.HostProcess.Kill();
            RemoveHost(hostProcessData);

            StartServiceHost(address);

            // The two second pause gives the new process time to open its pipe endpoint before
            // anyone connects.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Pings the host.
        /// </summary>
        /// <param name="documentGeneratorBusinessLogic">The document generator business logic.</param>
        /// <param name="address"> Host Address</param>
        /// <returns>
        ///     <c>true</c> if active; otherwise, <c>false</c>.
        /// </returns>
        private static bool PingHost(IDocumentGenerator documentGeneratorBusinessLogic, string address)
        {
            // Ping the host to check if the host is active, up to 10 times
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Thread.Sleep(2000);
                    // If GetServiceInstance returned null, this call throws every time and the
                    // host is treated as unresponsive.
                    if (documentGeneratorBusinessLogic.Connect())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            // If not connected even after 10 tries remove the host and return false.
            HostProcessData hostProcessData = FindHost(p => p.Address == address);

            if (hostProcessData != null)
            {
                RemoveHost(hostProcessData);
            }

            return false;
        }

        /// <summary>
        /// Gets an instance of service.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="businessLogic">The business logic.</param>
        /// <returns>IDocumentGenerator.</returns>
        private static IDocumentGenerator GetServiceInstance(string path, BusinessLogic businessLogic)
        {
            try
            {
                // Establish a connection with the host and return reference to the service
                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                // The size and string quotas are raised to int.MaxValue so that large generated
                // documents are not rejected by the default binding limits. The 50 minute send
                // timeout allows for long generation runs.
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.SendTimeout = new TimeSpan(0, 50, 0);
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                // This is a duplex channel, so the business logic object receives callbacks from
                // the host.
                InstanceContext instanceContext = new InstanceContext(businessLogic);
                EndpointAddress endpointAddress = new EndpointAddress(path);
                DuplexChannelFactory<IDocumentGenerator> documentGeneratorServiceLib
                    = new DuplexChannelFactory<IDocumentGenerator>(instanceContext, binding, endpointAddress);
                IDocumentGenerator documentGenerator = documentGeneratorServiceLib.CreateChannel();
                return documentGenerator;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the service host.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>HostProcessData.</returns>
        private static HostProcessData StartServiceHost(string address)
        {
            Process process = null;

            try
            {
                string dataImportId = "SmartOfficeDataImportId";

                // Start the Service Host
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOffice.Word.ServiceHost.exe");

                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                if (!File.Exists(path))
                {
                    return null;
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = path;
                // The host receives a fixed id, its pipe address and this process's id as
                // space-separated arguments. The address contains no spaces, so it stays a single
                // argument.
                processStartInfo.Arguments = dataImportId + " " + address + " " + CurrentProcessId;
                processStartInfo.UseShellExecute = false;

                // EnableRaisingEvents must be set for Exited to fire, and Exited is how a host
                // that crashes gets removed from the pool.
                process = new Process
                {
                    StartInfo = processStartInfo,
                    EnableRaisingEvents = true
                };

                process.Exited += DataImportprocess_Exited;
                process.Start();
                HostProcessData hostProcessData = new HostProcessData(process, address, new List<IDocumentGenerator>());
                lock (HostProcesses)
                {
                    HostProcesses.Add(hostProcessData);
                }

                LoggingHelper.LogDebug(typeof(ServiceManager),
                    "ServiceManager.StartServiceHost added startServiceHost.HostProcess.Id "
                    + hostProcessData.HostProcess.Id
                    + " with startServiceHost.Address "
                    + hostProcessData.Address);

                return hostProcessData;
            }
            catch (Exception e)
            {
                // Kill runs only if the process object was created. If Start itself failed, the
                // InvalidOperationException from Kill is ignored.
                try
                {
                    process?.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                LoggingHelper.LogDebug(typeof(ServiceManager), e.Message);
                return null;
            }
        }

        /// <summary>
        /// Dataimportprocess the exited.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private static void DataImportprocess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Process objects are compared by reference here, which works because the same
                // instance was stored in HostProcessData. Exited is raised on a worker thread, so
                // this list is changed under the pool lock.
                HostProcessData hostProcessData = FindHost(p => p.HostProcess == sender);
                RemoveHost(hostProcessData);
            }
            catch (Exception ex)
            {
                // Log
                LoggingHelper.LogDebug(typeof(ServiceManager), ex.Message);
            }
        }

        /// <summary>
        /// Gets the service host.
        /// </summary>
        /// <returns>HostProcessData.</returns>
        private static HostProcessData GetServiceHost()
        {
            LoggingHelper.LogDebug(typeof(ServiceManager), "In GetServiceHost ");

            List<HostProcessData> hosts = SnapshotHosts();

            if (hosts.Count == 0)
            {
                return null;
            }

            // Get the host process with the fewest clients; it is returned only if no client is connected and its memory usage is within the limit, otherwise null is returned
            int minimumClientsCount = hosts[0].ClientList.Count;
            HostProcessData selectedHost = hosts[0];
            long memoryusage = default(long);

            foreach (HostProcessData hostProcessData in hosts)
            {
                LoggingHelper.LogDebug(typeof(ServiceManager), "GetServiceHost host " + hostProcessData.HostProcess.Id);

                int clientsCount = hostProcessData.ClientList.Count;

                if (minimumClientsCount > clientsCount)
                {
                    minimumClientsCount = clientsCount;
                    selectedHost = hostProcessData;
                }
            }

            LoggingHelper.LogDebug(typeof(ServiceManager), "GetServiceHost selected host " + selectedHost.HostProcess.Id);

            memoryusage = GetMemory(selectedHost.HostProcess);

            LoggingHelper.LogDebug(typeof(ServiceManager), "GetServiceHost selected host memory " + memoryusage);

            if (memoryusage <= 52428800 && selectedHost.ClientList.Count == 0)
            {
                return selectedHost;
            }

            return null;
        }

        /// <summary>
        /// Returns a copy of the host list taken under the pool lock.
        /// </summary>
        private static List<HostProcessData> SnapshotHosts()
        {
            lock (HostProcesses)
            {
                return HostProcesses.ToList();
            }
        }

        /// <summary>
        /// Removes a host from the pool under the pool lock.
        /// </summary>
        private static void RemoveHost(HostProcessData hostProcessData)
        {
            lock (HostProcesses)
            {
                HostProcesses.Remove(hostProcessData);
            }
        }

        /// <summary>
        /// Finds a host in the pool under the pool lock.
        /// </summary>
        private static HostProcessData FindHost(Predicate<HostProcessData> match)
        {
            lock (HostProcesses)
            {
                return HostProcesses.Find(match);
            }
        }

        /// <summary>
        /// Data of a service host process and its connected clients.
        /// </summary>
        private class HostProcessData
        {
            public System.Diagnostics.Process HostProcess { get; }
            public string Address { get; }
            public List<IDocumentGenerator> ClientList { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="HostProcessData"/> class.
            /// </summary>
            /// <param name="hostProcess">The host process.</param>
            /// <param name="address">The address.</param>
            /// <param name="clientList">The client list.</param>
            public HostProcessData(Process hostProcess, string address, List<IDocumentGenerator> clientList)
            {
                this.HostProcess = hostProcess;
                this.Address = address;
                this.ClientList = clientList;
            }
        }

        #endregion
    }
}
