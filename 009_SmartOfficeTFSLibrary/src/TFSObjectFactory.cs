/*
 * Finds a Team Foundation Server object-model wrapper library that matches the installed Visual
 * Studio or Team Explorer, loads it by reflection, and builds connection, process-template and
 * UI-control objects from the types inside it. The TFSAssembly getter drives the search. It reads
 * a comma-separated library list from the TFSLib app setting and reorders it using a remembered
 * choice stored in a text file under roaming application data. It then narrows the list to the
 * library for a detected Visual Studio version and lets LoadTFSLibrary keep the highest-versioned
 * library whose registry and dependency checks pass. The chosen assembly, its type list and each
 * resolved concrete type are cached in static fields that are assigned without locking. Each
 * factory method first reads TFSAssembly and then takes the first type whose direct base class is
 * the matching abstract type; when no library qualifies, the getter throws
 * TFSObjectModelNotFoundException.
 */
using Microsoft.VisualStudio.Setup.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Initializes various TfsObject.
    /// </summary>
    public static class TFSObjectFactory
    {
        /// <summary>
        /// Downlaod url for Team Foundation Server 2013 OM
        /// </summary>
        private const string TE2013OmUrl = "http://visualstudiogallery.msdn.microsoft.com/3278bfa7-64a7-4a75-b0da-ec4ccb8d21b6";

        /// <summary>
        /// Downlaod url for Team Foundation Server 2010 OM
        /// </summary>
        private const string TE2010OmUrl = "http://visualstudiogallery.msdn.microsoft.com/a37e19fb-3052-4fc9-bef7-4a4682069a75";

        private const string PrivateAssemblies = "\\PrivateAssemblies";

        private const string ReferenceAssemblies = "\\ReferenceAssemblies";

        private const string Extensions = "\\Extensions";

        private const string SmartOffice4Tfs = "SmartOffice4TFS";

        private const string CommonIDEDir = "Common7\\IDE";

        private const string Preview = "Preview";

        /// <summary>
        /// Package identifier prefix that Predicate compares, ignoring case, against both the type
        /// and the id of each installed setup package.
        /// </summary>
        private const string TEProductId = "Microsoft.VisualStudio.Product.TeamExplorer";

        /// <summary>
        /// Second prefix tested the same way; a package matching either prefix marks its setup
        /// instance as having Team Explorer.
        /// </summary>
        private const string TEId = "Microsoft.VisualStudio.TeamExplorer";

        /// <summary>
        /// TFS Assembly for object creation
        /// </summary>
        private static Assembly _tfsAssembly;

        /// <summary>
        /// Tfs Assembly Connection Object 
        /// </summary>
        private static Type _childConnectionInfoType;

        /// <summary>
        /// Tfs Assembly Template Object
        /// </summary>
        private static Type _childProcessTemplateType;

        /// <summary>
        /// Tfs Assembly QueryUc Object
        /// </summary>
        private static Type _childQueryUcType;

        /// <summary>
        /// Tfs Assembly WorkItemResultUc Object
        /// </summary>
        private static Type _childWorkItemResultGridUcType;

        /// <summary>
        /// Tfs Assembly Query Builder Control Object
        /// </summary>
        private static Type _childQueryBuilderControlUcType;

        /// <summary>
        /// Tfs Assembly Link To control Object
        /// </summary>
        private static Type _childLinktoControlUcType;

        #region InheritedTypes

        /// <summary>
        /// Base type of <see cref="_childConnectionInfoType"/>
        /// </summary>
        private static readonly Type AbstractConnectionInfoType;

        /// <summary>
        /// Base type of <see cref="_childProcessTemplateType"/>
        /// </summary>
        private static readonly Type AbstractProcessTemplateType;

        /// <summary>
        /// Base type of <see cref="WorkItemFormUC"/>
        /// </summary>
        private static readonly Type AbstractWorkItemformUcType;

        /// <summary>
        /// Base type of <see cref="_childQueryUcType"/>
        /// </summary>
        private static readonly Type AbstractQueryUcType;

        /// <summary>
        /// Base type of <see cref="_childWorkItemResultGridUcType"/>
        /// </summary>
        private static readonly Type AbstractWorkItemResultGridUcType;

        /// <summary>
        /// Base type of <see cref="_childQueryBuilderControlUcType"/>
        /// </summary>
        private static readonly Type AbstractQueryBuilderControlUcType;

        /// <summary>
        /// Base type of <see cref="_childLinktoControlUcType"/>
        /// </summary>
        private static readonly Type AbstractLinktoControlUcType;

        #endregion InheritedTypes

        /// <summary>
        /// Types contained within the TFS Object Model Assembly
        /// </summary>
        private static Type[] _tfsClassTypes;

        /// <summary>
        /// Init
        /// </summary>
        static TFSObjectFactory()
        {
            // Records the abstract base classes that the factory methods compare against each
            // loaded type's BaseType. Only a direct subclass matches, so a type deriving through
            // an intermediate class would not be found.
            AbstractConnectionInfoType = typeof(ConnectionInfo);
            AbstractProcessTemplateType = typeof(ProcessTemplate);
            AbstractWorkItemformUcType = typeof(WorkItemFormUC);
            AbstractQueryUcType = typeof(QueryUC);
            AbstractWorkItemResultGridUcType = typeof(WorkItemResultGridUC);
            AbstractQueryBuilderControlUcType = typeof(QueryBuilderControlUC);
            AbstractLinktoControlUcType = typeof(LinktoUC);
        }

        /// <summary>
        /// Returns names of all Types in the current Object Model assembly
        /// </summary>
        private static IEnumerable<Type> TFSTypes
        {
            // Lazily caches the full type list. Reading TFSAssembly here may start the whole
            // library search and may throw TFSObjectModelNotFoundException.
            get
            {
                if (_tfsClassTypes != null)
                {
                    return _tfsClassTypes;
                }

                // The TFSAssembly getter may already have filled _tfsClassTypes during its search,
                // but this line reassigns it from the assembly that getter returned.
                _tfsClassTypes = TFSAssembly.GetTypes();

                return _tfsClassTypes;
            }
        }

        /// <summary>
        /// Environment OS
        /// </summary>
        public static OperatingSystem OperatingSystem => Environment.OSVersion;

        /// <summary>
        /// Load library from base directory for e.g "1.dll"
        /// </summary>
        /// <param name="libraryName">Library name to load or assembly name qualified.</param>
        /// <returns>loaded Assembly</returns>
        public static Assembly LoadAssembly(string libraryName)
        {
            LoggingHelper.Log(typeof(TFSObjectFactory), $"Loading library : {libraryName}");
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            Assembly asm = null;
            try
            {
                // Three name forms are accepted. A relative path containing a backslash is
                // appended to the application base directory and loaded from file. A name
                // containing a comma is treated as a full assembly display name. Otherwise the
                // name must end in .dll and is loaded by its simple name.
                if (libraryName.Contains("\\"))
                {
                    asm = Assembly.LoadFrom(directory + libraryName);
                }
                else if (libraryName.Contains(","))
                {
                    asm = Assembly.Load(new AssemblyName(libraryName));
                }
                else
                {
                    // Example: "Lib.Tfs.dll" gives index 7, so Assembly.Load receives "Lib.Tfs". A
                    // name without the extension matches no branch, and the method returns null.
                    var versionIndex = libraryName.IndexOf(".dll", StringComparison.Ordinal);
                    if (versionIndex != -1 && libraryName.EndsWith(".dll"))
                    {
                        asm = Assembly.Load(libraryName.Substring(0, versionIndex));
                    }
                }
            }
            catch (Exception exception)
            {
                // Load failures are logged and become a null result, which LoadTFSLibrary treats
                // as a signal to skip this entry.
                LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
            }

            return asm;
        }

        /// <summary>
        /// Tries to find Assembly of Visual Studio Installed Version
        /// </summary>
        /// <returns>Loaded Assembly.</returns>
        public static Assembly TFSAssembly
        {
            get
            {
                string refPath = null;

                try
                {
                    Assembly assemblyOfInstalledTe = null;
                    Type[] installedTfsClassTypes = null;
                    // Starts at version 0.0, so the first library that passes every check is
                    // always greater and becomes the current best.
                    Version assemblyVersionOfInstalledTe = Version.Parse("0.0");

                    // Once a library has been chosen, it is returned without repeating the search.
                    if (_tfsAssembly != null)
                    {
                        return _tfsAssembly;
                    }

                    // If the TFSLib setting is absent, Split is called on null and throws; the
                    // catch below logs it, and the method ends in the not-found exception.
                    var libraryLoadSequence = ConfigurationManager.AppSettings.Get("TFSLib").Split(',');
                    var folderPathUserProfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SmartOffice4Tfs);

                    // This folder holds the remembered-choice file and is created on first use.
                    if (!Directory.Exists(folderPathUserProfile))
                    {
                        Directory.CreateDirectory(folderPathUserProfile);
                    }

                    // The file's first line has the form "libraryName,flag"; sort reads it and
                    // FindLastUsedLibrary writes it.
                    refPath = Path.Combine(folderPathUserProfile, "smartWordTE.txt");

                    // sort mutates libraryLoadSequence in place, moving the remembered library to
                    // index 0. It returns true when the file is missing or empty, names a library
                    // not in the list, or carries the flag true, meaning the choice should be
                    // recorded again.
                    var isSortingRequired = sort(libraryLoadSequence, refPath);

                    // Returns either a single appSettings value for the detected Visual Studio
                    // version or, when none is detected, the whole reordered list. The loop below
                    // may therefore try one candidate or all of them.
                    string[] allInstalledLibraries = FindVisualStudioInstalledDir(libraryLoadSequence, refPath);

                    // When sorting was required, the detection and file write run on a separate
                    // thread concurrently with the loading below and are not awaited.
                    FindLastUsedLibrary(isSortingRequired, refPath, libraryLoadSequence);

                    // This flag is threaded through each LoadTFSLibrary call. Once a library
                    // passes its registry check, later libraries with a lower object-model version
                    // are skipped.
                    bool isRegistryExist = false;
                    LoggingHelper.LogDebug(typeof(TFSObjectFactory), "foreach (var libraryName in allInstalledLibraries)");

                    foreach (var libraryName in allInstalledLibraries)
                    {
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), libraryName);
                        isRegistryExist = LoadTFSLibrary(libraryName, isRegistryExist, ref assemblyVersionOfInstalledTe, ref assemblyOfInstalledTe, ref installedTfsClassTypes);
                    }

                    _tfsAssembly = assemblyOfInstalledTe;
                    _tfsClassTypes = installedTfsClassTypes;
                    // Second pass: when no detected candidate qualified, the state is reset and
                    // every configured library is tried with isRegistryRead false. The registry
                    // check is then skipped, and only version, OS build and dependency loading
                    // decide.
                    if (_tfsAssembly == null)
                    {
                        isRegistryExist = false;
                        assemblyVersionOfInstalledTe = Version.Parse("0.0");
                        assemblyOfInstalledTe = null;
                        installedTfsClassTypes = null;
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), "foreach (var libraryName in allSupportedLibraries)");

                        foreach (var libraryName in libraryLoadSequence)
                        {
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), libraryName);
                            isRegistryExist = LoadTFSLibrary(libraryName, isRegistryExist, ref assemblyVersionOfInstalledTe, ref assemblyOfInstalledTe, ref installedTfsClassTypes, false);
                        }

                        _tfsAssembly = assemblyOfInstalledTe;
                        _tfsClassTypes = installedTfsClassTypes;
                        if (_tfsAssembly != null)
                        {
                            _tfsClassTypes = _tfsAssembly.GetTypes();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any failure during the search is logged, and control falls through to the
                    // null check. The caller therefore gets either an assembly or the not-found
                    // exception.
                    LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
                }
                catch
                {
                }

                if (_tfsAssembly == null)
                {
                    try
                    {
                        if (refPath != null)
                        {
                            // Deleting the remembered-choice file makes the next search start
                            // unsorted and record a fresh choice; errors while deleting are
                            // ignored.
                            File.Delete(refPath);
                        }
                    }
                    catch
                    {
                    }

                    // Chooses between the two download-link constants by operating-system major
                    // version: 5 selects the 2010 object-model link, and any other value selects
                    // the 2013 one.
                    var tfsObjectModelNotFoundExceptionUrl = Environment.OSVersion.Version.Major == 5 ? TE2010OmUrl : TE2013OmUrl;
                    throw new TFSObjectModelNotFoundException($"Team Explorer or TFS Object Model is required, install Object Model from the following location.{Environment.NewLine}{Environment.NewLine}{tfsObjectModelNotFoundExceptionUrl}");
                }

                return _tfsAssembly;
            }
        }

        /// <summary>
        /// Evaluates one candidate library and, if it beats the current best, updates the three ref
        /// arguments and TEVersion in place. It returns the new registry flag, which the caller
        /// passes into the next call. A candidate qualifies only when it loads, contains a
        /// creatable direct subclass of TFSLib, meets the OS build minimum, passes the registry
        /// check, loads its dependencies and has a strictly greater object-model version than the
        /// best so far.
        /// </summary>
        private static bool LoadTFSLibrary(string libraryName, bool isRegistryExist, ref Version assemblyVersionOfInstalledTe, ref Assembly assemblyOfInstalledTe, ref Type[] installedTfsClassTypes, bool isRegistryRead = true)
        {
            try
            {
                var loadingLibrary = LoadAssembly(libraryName);
                if (loadingLibrary == null)
                {
                    return isRegistryExist;
                }

                var classTypes = loadingLibrary.GetTypes();
                // Only the first type whose direct base class is TFSLib is used as the library's
                // descriptor. Libraries without one are skipped, and the flag is returned
                // unchanged.
                var firstOrDefault = classTypes.FirstOrDefault(t => t.BaseType == typeof(TFSLib));
                if (firstOrDefault == null)
                {
                    return isRegistryExist;
                }

                if (!(Activator.CreateInstance(firstOrDefault) is TFSLib om))
                {
                    return isRegistryExist;
                }

                var tfsObjectModelVersion = om.TfsObjectModelVersion;
                var minimumOsVersionSupported = om.MinimumOsVersionSupported;
                // Example: after a 14.0 library has passed its registry check, a 12.0 candidate is
                // skipped here. Separately, an OS build of 7601 against a minimum build of 9200
                // rejects the candidate, because only Build numbers are compared.
                if ((isRegistryExist && (tfsObjectModelVersion < assemblyVersionOfInstalledTe)) || OperatingSystem.Version.Build < minimumOsVersionSupported.Build)
                {
                    // if registry found and new version is less than already loaded version then exit
                    // if os version is less tha supported breaking out of loop
                    return isRegistryExist;
                }

                // te defaults to the major version, e.g. "14" for 14.0, and keeps that value when
                // the registry query is not reached. IsVsorTERegistryExist overwrites it through
                // the out argument whenever it runs.
                var te = tfsObjectModelVersion.Major.ToString();
                // With isRegistryRead false, or a library that needs no check, the flag is forced
                // true, so the candidate can qualify on version and dependencies alone.
                isRegistryExist = !isRegistryRead || !om.NeedRegistryCheck || om.IsVsorTERegistryExist(out te);
                // Dependencies are loaded for every candidate that gets this far, including ones
                // that will not be chosen.
                var dependencyLoadStatus = om.LoadDependencies();
                var registryFoundHavingGreaterVersion = isRegistryExist && tfsObjectModelVersion > assemblyVersionOfInstalledTe;

                LoggingHelper.Log(typeof(TFSObjectFactory), $"Registry Found having greater version: {registryFoundHavingGreaterVersion}");

                // The comparison is strictly greater, so a later library reporting the same
                // version as the current best does not replace it; list order decides ties.
                var isRegistrySetAndToLoadGreaterVersion = isRegistryExist && dependencyLoadStatus && tfsObjectModelVersion > assemblyVersionOfInstalledTe;

                LoggingHelper.Log(typeof(TFSObjectFactory), $"Registry set: {isRegistrySetAndToLoadGreaterVersion}");

                if (isRegistrySetAndToLoadGreaterVersion)
                {
                    assemblyOfInstalledTe = loadingLibrary;
                    assemblyVersionOfInstalledTe = tfsObjectModelVersion;
                    installedTfsClassTypes = classTypes;
                    // TEVersion is overwritten each time a better library is found, so after the
                    // loop it holds the value from the winning library.
                    TEVersion = te;
                }
            }
            catch (Exception exception)
            {
                // An exception ends this candidate's evaluation, and the flag is returned with
                // whatever value it had reached.
                LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
            }
            catch
            {
            }

            return isRegistryExist;
        }

        /// <summary>
        /// Method to find the last used library and writing it's relative path in the txt file.
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="refPath"></param>
        /// <param name="strings"></param>
        private static void FindLastUsedLibrary(bool flag, string refPath, string[] strings)
        {
            // Nothing is detected or written unless sort asked for the choice to be recorded.
            if (flag)
            {
                // The thread is created as a foreground thread, started and never joined;
                // exceptions inside it are only logged.
                Thread thr = new Thread(() =>
                {
                    try
                    {
                    string lastPath = string.Empty;
                    // Probes the registry from newest to oldest version, and the first version
                    // with a recorded install directory selects its appSettings entry. For
                    // example, a machine with only 2015 registered reads the VS2015 key.
                    if (string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2019)))
                    {
                        if (string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2017)))
                        {
                            if (string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2015)))
                            {
                                if (string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2013)))
                                {
                                    if (string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2012)))
                                    {
                                        if (!string.IsNullOrEmpty(GetVisualStudioInstallationDir(VisualStudioVersion.Vs2010)))
                                        {
                                            lastPath = ConfigurationManager.AppSettings.Get("VS2010");
                                        }
                                    }
                                    else
                                    {
                                        lastPath = ConfigurationManager.AppSettings.Get("VS2012");
                                    }
                                }
                                else
                                {
                                    lastPath = ConfigurationManager.AppSettings.Get("VS2013");
                                }
                            }
                            else
                            {
                                lastPath = ConfigurationManager.AppSettings.Get("VS2015");
                            }
                        }
                        else
                        {
                            lastPath = ConfigurationManager.AppSettings.Get("VS2017");
                        }
                    }
                    else
                    {
                        lastPath = ConfigurationManager.AppSettings.Get("VS2019");
                    }

                    if (!string.IsNullOrEmpty(lastPath))
                    {
                        // lastPath only decides whether anything is written. The file receives the
                        // library at index 0 of strings followed by ",false", which makes sort
                        // return false next time, so this thread does not start again.
                        File.WriteAllText(refPath, $"{strings.First()},false");
                    }

                    return;
                    }
                    catch (Exception exception)
                    {
                        LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
                    }
                });
                thr.Start();
            }
        }

        private static bool sort(string[] strings, string refPath)
        {
            if (!File.Exists(refPath))
            {
                // A missing file means no choice has been remembered yet, so the order is left
                // alone and a rewrite is requested.
                return true;
            }

            using (var reader = new StreamReader(new FileStream(refPath, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                var line = reader.ReadLine();
                if (line == null)
                {
                    return true;
                }

                // Example: the line "TFS2015\Lib.dll,false" moves that entry to the front,
                // provided it is in the list, and returns false.
                var items = line.Split(',');

                var f = items.FirstOrDefault();

                // An unknown name leaves the order unchanged and requests a rewrite.
                if (!strings.Contains(f))
                {
                    return true;
                }

                // The entries are swapped rather than shifted, so the former first entry moves
                // into the remembered entry's old slot. When the remembered entry is already at
                // index 0, the swap changes nothing.
                var index = Array.IndexOf(strings, f);
                var copy = strings[index];
                strings[index] = strings[0];
                strings[0] = copy;

                if (items.Length == 0)
                {
                    return true;
                }

                // The flag is compared after lowering its case, so "True" also returns true; any
                // other text returns false.
                return items[1].ToLower() == "true";
            }
        }

        /// <summary>
        /// Maps the configured library list to the appSettings value for an installed Visual Studio
        /// version. It uses the setup configuration API for major versions 14 to 16 and registry
        /// lookups for older versions. The result is a one-element array holding that value, or the
        /// input list when no version was found.
        /// </summary>
        private static string[] FindVisualStudioInstalledDir(string[] strings, string refPath)
        {
            var lastFeasiblePath = string.Empty;
            try
            {
                var allInstances = new List<ISetupInstance>();
                var setupConfiguration = new SetupConfiguration();
                var enumAllInstances = setupConfiguration.EnumAllInstances();
                var enumerateAllInstances = (ISetupHelper)setupConfiguration;
                int fetchedInstanceCount;
                // Drains the instance enumerator with one instance requested per Next call, so
                // each batch array holds at most one filled slot. Null slots are filtered out, and
                // the loop ends when Next reports zero fetched.
                do
                {
                    var instances = new ISetupInstance[20];
                    enumAllInstances.Next(1, instances, out fetchedInstanceCount);
                    if (fetchedInstanceCount > 0)
                    {
                        var instanceListInBatch = instances.Where(SetupInstanceNotNull).ToList();
                        allInstances.AddRange(instanceListInBatch);
                    }
                }
                while (fetchedInstanceCount > 0);

                ISetupInstance vsDev16 = null;
                // Keeps only instances that carry a Team Explorer package, as judged by
                // DoesTeamExplorerPackageExist.
                var teInstances = allInstances.Where(DoesTeamExplorerPackageExist).ToList();
                if (teInstances.Any())
                {
                    // Among major-version-16 instances, a release instance is preferred, and an
                    // instance not exposing ISetupInstanceCatalog counts as release. A prerelease
                    // instance is used only when no release instance exists.
                    var allVsDev16 = teInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 16).ToList();
                    vsDev16 = allVsDev16.Where(instance => (instance as ISetupInstanceCatalog)?.IsPrerelease() != true).FirstOrDefault();
                    if (vsDev16 == null)
                    {
                        vsDev16 = allVsDev16.Where(instance => (instance as ISetupInstanceCatalog)?.IsPrerelease() ?? false).FirstOrDefault();
                    }
                }

                foreach (var s in strings)
                {
                    LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"Finding {s} installation location");
                    // The switch key is the text before the first backslash, e.g.
                    // "TFS2017\Lib.dll" gives "TFS2017". Entries with other prefixes are ignored
                    // in this pass.
                    var first = s.Split('\\').First();
                    string pickedPath;

                    switch (first)
                    {
                        case "TFS2019":
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2019 Setup Instance is null {vsDev16 == null}");
                            var fromRegistryTfs2019 = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2019);
                            // The setup-instance path wins over the registry path when an instance
                            // exists; either path, if non-empty, counts as installed.
                            pickedPath = vsDev16 == null ? fromRegistryTfs2019 : vsDev16.GetInstallationPath();
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2019 Setup Instance installation location {vsDev16?.GetInstallationPath()}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2019 installation location from Registry {fromRegistryTfs2019}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2019 Picked Installation location {pickedPath}");
                            if (!string.IsNullOrEmpty(pickedPath))
                            {
                                // lastFeasiblePath is set here but never cleared between entries,
                                // so when several versions are installed, the last matching entry
                                // in list order wins.
                                lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2019");
                            }

                            break;
                        case "TFS2017":
                            // Unlike the 2019 case, 2017 and 2015 take the first Team Explorer
                            // instance of that major version, with no preference between release
                            // and prerelease.
                            var vsDev15Instances = teInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 15);
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2017 Setup Instance is null {vsDev16 == null}");
                            var vsDev15 = vsDev15Instances.FirstOrDefault();
                            var fromRegistryTfs2017 = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2017);
                            pickedPath = vsDev15 == null ? fromRegistryTfs2017 : vsDev15.GetInstallationPath();
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2017 Setup Instance installation location {vsDev15?.GetInstallationPath()}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2017 installation location from Registry {fromRegistryTfs2017}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2017 Picked Installation location {pickedPath}");
                            if (!string.IsNullOrEmpty(pickedPath))
                            {
                                lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2017");
                            }

                            break;
                        case "TFS2015":
                            var vsDev14Instances = teInstances.Where(instance => Version.Parse(instance.GetInstallationVersion()).Major == 14);
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2015 Setup Instance is null {vsDev16 == null}");
                            var vsDev14 = vsDev14Instances.FirstOrDefault();
                            var fromRegistry = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2015);
                            pickedPath = vsDev14 == null ? fromRegistry : vsDev14.GetInstallationPath();
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2015 Setup Instance installation location {vsDev14?.GetInstallationPath()}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2015 installation location from Registry {fromRegistry}");
                            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2015 Picked Installation location {pickedPath}");
                            if (!string.IsNullOrEmpty(pickedPath))
                            {
                                lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2015");
                            }

                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // If the setup API query throws, the failure is logged; any value found before the
                // failure is still used, and otherwise the registry-only pass below runs.
                LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
            }
            catch
            {
            }

            // A hit from the setup-API pass returns at once and skips the older-version checks.
            if (!string.IsNullOrEmpty(lastFeasiblePath))
            {
                return new[] { lastFeasiblePath };
            }

            // Registry-only pass for 2015 and older. Each case assigns lastFeasiblePath directly,
            // so a miss clears it, and the first hit in list order ends the loop.
            foreach (var s in strings)
            {
                LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"Finding {s} installation location");
                var first = s.Split('\\').First();

                switch (first)
                {
                    case "TFS2015":
                        // GetVisualStudioInstallationDir returns an empty string or null when the
                        // version is not registered, which both count as a miss here.
                        lastFeasiblePath = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2015);
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2015 Picked Installation location {lastFeasiblePath}");
                        if (!string.IsNullOrEmpty(lastFeasiblePath))
                        {
                            lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2015");
                        }

                        break;
                    case "TFS2013":
                        lastFeasiblePath = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2013);
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2013 installation location from Registry {lastFeasiblePath}");
                        if (!string.IsNullOrEmpty(lastFeasiblePath))
                        {
                            lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2013");
                        }

                        break;
                    case "TFS2012":
                        lastFeasiblePath = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2012);
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2012 installation location from Registry {lastFeasiblePath}");
                        if (!string.IsNullOrEmpty(lastFeasiblePath))
                        {
                            lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2012");
                        }

                        break;
                    case "TFS2010":
                        lastFeasiblePath = GetVisualStudioInstallationDir(VisualStudioVersion.Vs2010);
                        LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"VS 2010 installation location from Registry {lastFeasiblePath}");
                        if (!string.IsNullOrEmpty(lastFeasiblePath))
                        {
                            lastFeasiblePath = ConfigurationManager.AppSettings.Get("VS2010");
                        }

                        break;
                    default:
                        // Unrecognized prefixes skip the hit check and leave lastFeasiblePath
                        // unchanged.
                        continue;
                }

                if (!string.IsNullOrEmpty(lastFeasiblePath))
                {
                    // Reassigning strings changes only the local reference; the caller's array is
                    // not modified.
                    strings = new[] { lastFeasiblePath };
                    break;
                }
            }

            if (!string.IsNullOrEmpty(lastFeasiblePath))
            {
                return new[] { lastFeasiblePath };
            }

            // When no version is detected, the full list goes back in the order sort left it, so
            // the caller attempts every library.
            return strings;
        }

        /// <summary>
        /// Filter used while draining the enumerator; it accepts any non-null instance.
        /// </summary>
        private static bool SetupInstanceNotNull(ISetupInstance setupInstance)
        {
            if (setupInstance != null)
            {
                var installationPath = setupInstance.GetInstallationPath();
                var installationVersion = setupInstance.GetInstallationVersion();
            }

            return setupInstance != null;
        }

        private static bool DoesTeamExplorerPackageExist(ISetupInstance setupInstance)
        {
            // Reads packages through ISetupInstance2; an instance with at least one package
            // accepted by Predicate counts as having Team Explorer.
            var setupInstance2 = (ISetupInstance2)setupInstance;
            if (setupInstance2 == null)
            {
                return false;
            }

            return setupInstance2.GetPackages().Where(Predicate).Any();
        }

        /// <summary>
        /// Accepts a package whose type or id begins with either Team Explorer prefix, ignoring
        /// case. Any one of the four checks is enough, and a null reference is rejected.
        /// </summary>
        private static bool Predicate(ISetupPackageReference setupPackageReference)
        {
            if (setupPackageReference == null)
            {
                return false;
            }

            var type = setupPackageReference.GetType();
            var uniqueId = setupPackageReference.GetUniqueId();
            var branch = setupPackageReference.GetBranch();
            var chip = setupPackageReference.GetChip();
            var id = setupPackageReference.GetId();
            var version = setupPackageReference.GetVersion();
            var typeTeamExplorer = type.StartsWith(TEId, StringComparison.InvariantCultureIgnoreCase);
            var idTeamExplorer = id.StartsWith(TEId, StringComparison.InvariantCultureIgnoreCase);
            var typeTeamExplorerProduct = type.StartsWith(TEProductId, StringComparison.InvariantCultureIgnoreCase);
            var idTeamExplorerProduct = id.StartsWith(TEProductId, StringComparison.InvariantCultureIgnoreCase);
            return typeTeamExplorer || idTeamExplorer || typeTeamExplorerProduct || idTeamExplorerProduct;
        }

        /// <summary>
        /// Alternative resolution that loops over every configured library using IsOmRegistryExist,
        /// and returns the cached assembly if one is already set. Besides the best qualifying
        /// library, it remembers in fallbackAssembly the last library that passed the registry
        /// check with a higher version than the current best, even if its dependencies failed. That
        /// library is used only when none fully qualifies.
        /// </summary>
        private static Assembly GetOmAssembly()
        {
            Assembly assemblyOfInstalledTe = null;
            Assembly fallbackAssembly = null;
            Assembly fallbackDefaultAssembly = null;
            Type[] installedTfsClassTypes = null;
            Type[] fallbackDefaultClasses = null;
            var installedTeVersion = Version.Parse("0.0");
            if (_tfsAssembly != null)
            {
                return _tfsAssembly;
            }

            var librariesSupportStatus = ConfigurationManager.AppSettings.Get("TFSLib").Split(',');
            var isRegistryExist = false;
            foreach (var libraryName in librariesSupportStatus)
            {
                try
                {
                    var loadingLibrary = LoadAssembly(libraryName);
                    if (loadingLibrary == null)
                    {
                        continue;
                    }

                    var classTypes = loadingLibrary.GetTypes();
                    var defaultTFSLibType = classTypes.FirstOrDefault(t => t.BaseType == typeof(TFSLib));
                    if (defaultTFSLibType == null)
                    {
                        continue;
                    }

                    if (!(Activator.CreateInstance(defaultTFSLibType) is TFSLib om))
                    {
                        continue;
                    }

                    var tfsObjectModelVersion = om.TfsObjectModelVersion;
                    var minimumOsVersionSupported = om.MinimumOsVersionSupported;
                    // Same skip rule as in LoadTFSLibrary: a lower version after a registry hit,
                    // or an OS build below the library's minimum, moves on to the next library.
                    if ((isRegistryExist && tfsObjectModelVersion < installedTeVersion) || OperatingSystem.Version.Build < minimumOsVersionSupported.Build)
                    {
                        continue; // if registry found and new version is less than already loaded version then exit;if os version is less tha supported breaking out of loop
                    }

                    // The registry flag comes straight from IsOmRegistryExist, with no way to skip
                    // the check. A later failing check resets the flag to false, which lifts the
                    // lower-version skip for the libraries that follow.
                    isRegistryExist = om.IsOmRegistryExist(out var TE);
                    var dependencyLoadStatus = om.LoadDependencies();
                    var registryFoundHavingGreaterVersion = isRegistryExist && tfsObjectModelVersion > installedTeVersion;

                    LoggingHelper.Log(typeof(TFSObjectFactory), $"Registry Found having greater version: {registryFoundHavingGreaterVersion}");

                    // The fallback is recorded before dependency loading is considered, so it can
                    // name a library whose dependencies did not load.
                    if (registryFoundHavingGreaterVersion)
                    {
                        fallbackAssembly = loadingLibrary;
                    }

                    var isRegistrySetAndToLoadGreaterVersion = isRegistryExist && dependencyLoadStatus && tfsObjectModelVersion > installedTeVersion;

                    LoggingHelper.Log(typeof(TFSObjectFactory), $"Registry set: {isRegistrySetAndToLoadGreaterVersion}");

                    if (isRegistrySetAndToLoadGreaterVersion)
                    {
                        assemblyOfInstalledTe = loadingLibrary;
                        installedTeVersion = tfsObjectModelVersion;
                        installedTfsClassTypes = classTypes;
                        TEVersion = TE;
                    }
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
                }
                catch
                {
                }
            }

            _tfsAssembly = assemblyOfInstalledTe ?? fallbackDefaultAssembly;
            _tfsClassTypes = installedTfsClassTypes ?? fallbackDefaultClasses;

            // When nothing fully qualified, the remembered fallback library is used and its types
            // are read fresh.
            if (_tfsAssembly == null && fallbackAssembly != null)
            {
                _tfsAssembly = fallbackAssembly;
                _tfsClassTypes = _tfsAssembly.GetTypes();
            }

            return _tfsAssembly;
        }

        /// <summary>
        /// Returns string version starting 11.0.0 to 14.0.0 or more.  Minimum value available 11.0.0
        /// </summary>
        public static string TEVersion { get; set; }

        /// <summary>
        /// Creates ConnectionObject from the Loaded Assembly
        /// </summary>
        /// <param name="connectionString">Connection string to initialize wrapper </param>
        public static ConnectionInfo CreateConnectionObject(string connectionString = null)
        {
            try
            {
                // Reading TFSAssembly starts the library search on first use and throws
                // TFSObjectModelNotFoundException when nothing loads. That exception is rethrown
                // below, while every other failure is logged and yields null.
                var asm = TFSAssembly;
                var tfsAssemblyIsNotNull = asm != null;
                LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"TFSAssemblyNotNull: {tfsAssemblyIsNotNull}");

                if (!tfsAssemblyIsNotNull)
                {
                    return null;
                }

                ConnectionInfo connectionObject = null;
                if (_childConnectionInfoType == null)
                {
                    // The concrete type is cached in a static field, so the type search repeats
                    // only while no match has been found.
                    _childConnectionInfoType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractConnectionInfoType);
                }

                //using reflection if inner workings has been changed
                if (_childConnectionInfoType != null)
                {
                    // Without a connection string, the type is instantiated through the assembly
                    // by its full name. Otherwise a constructor taking one string is required, and
                    // a missing constructor throws, is logged and gives null.
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        connectionObject = asm.CreateInstance(_childConnectionInfoType.FullName)
                            as ConnectionInfo;
                    }
                    else
                    {
                        connectionObject =
                            Activator.CreateInstance(_childConnectionInfoType, new object[] { connectionString })
                                as ConnectionInfo;
                    }
                }

                var connectionObjectIsNotNull = connectionObject != null;
                LoggingHelper.Log(typeof(TFSObjectFactory), $"connectionObject{connectionObjectIsNotNull}");
                return connectionObject;
            }
            catch (TFSObjectModelNotFoundException objectModelNotFoundException)
            {
                LoggingHelper.LogException(typeof(TFSObjectFactory), objectModelNotFoundException);
                throw;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
            }

            return null;
        }

        /// <summary>
        /// Reads the install directory recorded for a version under the SxS\VS7 key of the
        /// local-machine hive, going through Wow6432Node on a 64-bit OS. Returns an empty string
        /// when the key is missing, and null when the value is absent or not a string.
        /// </summary>
        internal static string GetVisualStudioInstallationDir(VisualStudioVersion version)
        {
            var versionNumber = GetVersionNumber(version);
            var str = string.Format(@"SOFTWARE\{0}Microsoft\VisualStudio\SxS\VS7", Environment.Is64BitOperatingSystem ? @"Wow6432Node\" : "");
            var result = string.Empty;

            using (var registryKey = Registry.LocalMachine.OpenSubKey(str))
            {
                if (registryKey != null)
                {
                    result = registryKey.GetValue(versionNumber) as string;
                }
            }

            return result;
        }

        private static string GetVersionNumber(VisualStudioVersion version)
        {
            // Other has no registry version number, so asking for it throws a plain Exception.
            if (version == VisualStudioVersion.Other)
            {
                throw new Exception("Not supported version");
            }

            // Enum values are ten times the version: Vs2019 (160) gives 160 / 10 = 16, formatted
            // as "16.0", and Vs2010 (100) gives "10.0". The invariant culture keeps the decimal
            // point regardless of locale.
            return ((int)version / 10).ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates ProcessTemplateObject from the Loaded Assembly
        /// </summary>
        /// <param name="pathorUri">Path or uri for e.g. http://server:8080/tfs/collection or  $/TeamProject/ProcessTemplates or Predefined strings</param>
        /// <param name="processtemplateName">TemplateName to load as predefined string</param>
        public static ProcessTemplate CreateProcessTemplateObject(object pathorUri = null, string processtemplateName = null)
        {
            try
            {
                var asm = TFSAssembly;
                if (asm == null)
                {
                    return null;
                }

                // Cached like the connection type; a null lookup is retried on the next call.
                if (_childProcessTemplateType == null)
                {
                    _childProcessTemplateType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractProcessTemplateType);
                }

                if (_childProcessTemplateType == null)
                {
                    return null;
                }

                ProcessTemplate childProcessTemplate;

                // The constructor is chosen by the runtime type of pathorUri. A string uses the
                // one- or two-argument constructor, depending on whether a template name was
                // given. A Uri always passes two arguments, including a possibly null name.
                // Anything else, including null, uses the parameterless constructor.
                if (pathorUri is string)
                {
                    childProcessTemplate = string.IsNullOrEmpty(processtemplateName)
                        ? Activator.CreateInstance(_childProcessTemplateType, new[] { pathorUri }) as ProcessTemplate
                        : Activator.CreateInstance(_childProcessTemplateType, new[] { pathorUri, processtemplateName }) as ProcessTemplate;
                }
                else if (pathorUri is Uri)
                {
                    childProcessTemplate = Activator.CreateInstance(_childProcessTemplateType, new[] { pathorUri, processtemplateName }) as ProcessTemplate;
                }
                else
                {
                    childProcessTemplate = Activator.CreateInstance(_childProcessTemplateType, null) as ProcessTemplate;
                }

                return childProcessTemplate;
            }
            catch (TFSObjectModelNotFoundException objectModelNotFoundException)
            {
                LoggingHelper.LogException(typeof(TFSObjectFactory), objectModelNotFoundException);
                throw;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TFSObjectFactory), exception);
            }

            return null;
        }

        /// <summary>
        /// Creates WorkItemFormUC UserControl from the Loaded Assembly
        /// </summary>
        public static WorkItemFormUC CreateWorkItemFormUCObject()
        {
            // Unlike the other factories, there is no try/catch here, so both the not-found
            // exception and construction errors reach the caller.
            var asm = TFSAssembly;
            if (asm == null)
            {
                return null;
            }

            WorkItemFormUC workItemFormUCControlObject = null;
            // The matching type is looked up on every call rather than cached in a static field.
            var workItemFormUC = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractWorkItemformUcType);

            if (workItemFormUC != null)
            {
                workItemFormUCControlObject = asm.CreateInstance(workItemFormUC.FullName) as WorkItemFormUC;
            }

            return workItemFormUCControlObject;
        }

        /// <summary>
        /// Creates QueryUC Control from the Loaded Assembly
        /// Or returns a known QueryUCObject, dependent on the loaded Team Explorer version
        /// </summary>
        /// <param name="tfsconnection">ConnectionObject to be initialized with the QueryUCObject</param>
        public static QueryUC CreateQueryUcObject(ConnectionInfo tfsconnection)
        {
            LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"public static QueryUC CreateQueryUcObject(ConnectionInfo tfsconnection)");
            if (TFSAssembly == null)
            {
                return null;
            }

            QueryUC queryUc = null;
            if (_childQueryUcType == null)
            {
                LoggingHelper.LogDebug(typeof(TFSObjectFactory), "_childQueryUcType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractQueryUcType);");
                _childQueryUcType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractQueryUcType);
            }

            // A null connection yields null without constructing anything; the control's
            // constructor must accept a single ConnectionInfo argument.
            if (_childQueryUcType != null && tfsconnection != null)
            {
                LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"queryUc = Activator.CreateInstance(_childQueryUcType, new object[] {{ tfsconnection }}) as QueryUC;");
                queryUc = Activator.CreateInstance(_childQueryUcType, new object[] { tfsconnection }) as QueryUC;
                LoggingHelper.LogDebug(typeof(TFSObjectFactory), $"queryUc == null {queryUc == null}");
            }

            return queryUc;
        }

        /// <summary>
        /// Creates WorkItemResultNewUC Control from the Loaded Assembly
        /// </summary>
        /// <param name="tfsconnection">ConnectionObject to be initialized with the WorkItemResultNewUCObject</param>
        public static WorkItemResultGridUC CreateWorkItemResultUCObject(ConnectionInfo tfsconnection)
        {
            if (TFSAssembly == null)
            {
                return null;
            }

            WorkItemResultGridUC workItemResultGridUC = null;

            if (_childWorkItemResultGridUcType == null)
            {
                _childWorkItemResultGridUcType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractWorkItemResultGridUcType);
            }

            // Here the connection is passed even when it is null, so the control's own constructor
            // decides what happens then.
            if (_childWorkItemResultGridUcType != null)
            {
                workItemResultGridUC = Activator.CreateInstance(_childWorkItemResultGridUcType, new object[] { tfsconnection }) as WorkItemResultGridUC;
            }

            return workItemResultGridUC;
        }

        /// <summary>
        /// Create QueryBuilderControl UserControl Object from the loaded assembly
        /// </summary>
        public static QueryBuilderControlUC CreateQueryBuilderControlUCObject(ConnectionInfo tfsconnection)
        {
            if (TFSAssembly == null)
            {
                return null;
            }

            QueryBuilderControlUC queryBuilderControlUC = null;
            if (_childQueryBuilderControlUcType == null)
            {
                _childQueryBuilderControlUcType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractQueryBuilderControlUcType);
            }

            // As with the query control, a null connection yields null without constructing
            // anything.
            if (_childQueryBuilderControlUcType != null && tfsconnection != null)
            {
                queryBuilderControlUC = Activator.CreateInstance(_childQueryBuilderControlUcType, new object[] { tfsconnection }) as QueryBuilderControlUC;
            }

            return queryBuilderControlUC;
        }

        /// <summary>
        /// Builds the link control for a connection and then loads the links of the given work item
        /// into it. A null connection or no matching type returns null. If the created object is
        /// not a LinktoUC, the cast gives null and LoadWorkItemLinks is not called.
        /// </summary>
        public static LinktoUC CreateLinktoUcObject(ConnectionInfo tfsconnection, WorkItemWrapper selectedWorkItem)
        {
            if (TFSAssembly == null)
            {
                return null;
            }

            LinktoUC linktoUC = null;

            if (_childLinktoControlUcType == null)
            {
                _childLinktoControlUcType = TFSTypes.FirstOrDefault(t => t.BaseType == AbstractLinktoControlUcType);
            }

            if (_childLinktoControlUcType != null && tfsconnection != null)
            {
                linktoUC =
                    Activator.CreateInstance(_childLinktoControlUcType, new object[] { tfsconnection }) as
                        LinktoUC;
                linktoUC?.LoadWorkItemLinks(selectedWorkItem);
            }

            return linktoUC;
        }

        /// <summary>
        /// Version
        /// </summary>
        public enum VisualStudioVersion
        {
            /// <summary>
            /// VS2019
            /// </summary>
            Vs2019 = 160,

            /// <summary>
            /// Version 15.0 VsVersion2017
            /// </summary>
            Vs2017 = 150,

            /// <summary>
            /// Version14.0 VsVersion2015
            /// </summary>
            Vs2015 = 140,

            /// <summary>
            /// Version 12.0 VsVersion2013
            /// </summary>
            Vs2013 = 120,

            /// <summary>
            /// Version 11.0 VsVersion2012
            /// </summary>
            Vs2012 = 110,

            /// <summary>
            /// Version 10.0 VsVersion2010
            /// </summary>
            Vs2010 = 100,

            /// <summary>
            /// GetVersionNumber throws for this value, so GetVisualStudioInstallationDir must not
            /// be called with it.
            /// </summary>
            Other = 0
        }

        /// <summary>
        /// TFS Object Model exception
        /// </summary>
        public class TFSObjectModelNotFoundException : Exception
        {
            /// <summary>
            /// Carries the install-instruction message built in the TFSAssembly getter. Factory
            /// methods that have a try/catch log and rethrow it instead of returning null.
            /// </summary>
            public TFSObjectModelNotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}
