/*
 * Reads memory figures in megabytes for one process and for the machine, and keeps each figure
 * after its first read. The process working set and the machine's available memory come from
 * performance counters through GetPerformaceCounterValue. For the per-process counter,
 * GetProcessInstanceName first finds the counter instance whose "ID Process" value equals the
 * process id. Virtual memory size comes straight from the Process object. Each figure is cached
 * per MemoryInfo instance, so a fresh reading needs a new instance.
 */
using System;
using System.Diagnostics;

namespace EVLENO.Utility
{
    /// <summary>
    /// Reference : http://support.microsoft.com/kb/2288898
    /// </summary>
    public class MemoryInfo
    {
        private readonly Process _process;

        /// <summary>
        /// Null means not yet read. After the first read, the getter returns the stored value, even
        /// when that value is 0.
        /// </summary>
        private long? _processCurrentMemoryUsage;
        private long? _systemAvailableMemory;
        private long? _allocatedMemoryToProcess;

        public MemoryInfo(Process process)
        {
            this._process = process;
        }

        /// <summary>
        /// These counter names pair with the category of the same name in CategoryNames.
        /// </summary>
        private class CounterNames
        {
            public const string AvailableMemory = "Available Bytes";

            public const string MemoryBeingUsed = "Working Set - Private";
        }
        private class CategoryNames
        {
            public const string AvailableMemory = "Memory";

            public const string MemoryBeingUsed = "Process";
        }

        internal long ProcessCurrentMemoryUsage
        {
            get
            {
                try
                {
                    if (!_processCurrentMemoryUsage.HasValue)
                    {
                        // Value in MB
                        _processCurrentMemoryUsage = GetPerformaceCounterValue(_process, CounterNames.MemoryBeingUsed, CategoryNames.MemoryBeingUsed);
                    }

                    return _processCurrentMemoryUsage.Value;
                }
                catch
                {
                }
                return 0;
            }
        }

        internal long SystemAvailableMemory
        {
            get
            {
                if (!_systemAvailableMemory.HasValue)
                {
                    _systemAvailableMemory = GetPerformaceCounterValue(_process, CounterNames.AvailableMemory, CategoryNames.AvailableMemory);
                }
                return _systemAvailableMemory.Value;
            }
        }

        internal long AllocatedMemoryToProcess
        {
            get
            {
                try
                {
                    if (!_allocatedMemoryToProcess.HasValue)
                    {
                        //Value in MB
                        _allocatedMemoryToProcess = _process.VirtualMemorySize64 / 1048576;
                    }
                    return _allocatedMemoryToProcess.Value;
                }
                catch
                {
                }
                return 0;


            }
        }

        private long GetPerformaceCounterValue(Process process, string counterName, string categoryName)
        {

            lock (this)
            {
                try
                {
                    PerformanceCounter pc = new PerformanceCounter();

                    // The counter is set up field by field and is used for a single sample, then
                    // closed.
                    pc.CategoryName = categoryName;
                    pc.CounterName = counterName;

                    /*
                     * all the form app instance have diffrent instance name for process.
                     * 
                     * http://msdn.microsoft.com/en-us/library/System.Diagnostics.PerformanceCounter.GetCategories.aspx
                     * 
                     * */

                    if (counterName != CounterNames.AvailableMemory)
                    {
                        //for process category and working set  (private )
                        pc.InstanceName = GetProcessInstanceName(process);
                    }

                    // NextValue returns a float, and Convert.ToInt64 rounds it; for example,
                    // 52,428,800 bytes gives 50 MB.
                    long b = Convert.ToInt64(pc.NextValue()) / 1024 / 1024; //in MB

                    pc.Close();
                    pc.Dispose();

                    return b;
                }
                catch (Exception PCException)
                {
                    System.Console.WriteLine(PCException.Message);
                }
            }

            return 0;
        }

        private static string GetProcessInstanceName(Process process)
        {
            PerformanceCounterCategory category = new PerformanceCounterCategory(CategoryNames.MemoryBeingUsed);
            foreach (string instance in category.GetInstanceNames())
            {
                // Several processes that share a name appear as separate instances whose names all
                // start with that name. The prefix test narrows the candidates, and the process id
                // settles which instance is the right one.
                if (!instance.StartsWith(process.ProcessName, StringComparison.Ordinal))
                    continue;
                try
                {
                    // The counter is opened read-only. An instance that ends between listing and
                    // reading throws InvalidOperationException and is skipped.
                    using (PerformanceCounter idCounter = new PerformanceCounter(CategoryNames.MemoryBeingUsed, "ID Process", instance, true))
                    {
                        if (idCounter.RawValue == process.Id)
                            return instance;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            // When no instance matches the id, the bare process name is used. That name selects
            // whichever instance carries exactly that name.
            return process.ProcessName;
        }
    }
}
