/*
 * Supplies the 11.0 object model's settings to the TFSLib base: two lists of registry key paths,
 * each paired with a value name, empty assembly lists, and the object model version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// Entry Point for Dll.
    /// </summary>
    public sealed class TfsLib2012 : TFSLibrary.TFSLib
    {
        #region Constructor(s)

        public TfsLib2012()
        {
            // Each pair is a registry key path and the name of a value under it; the same key is
            // listed under both the normal and the Wow6432Node paths where applicable.
            VSRegisteryKeys = new List<KeyValuePair<string, string>>
              {
                  new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\DevDiv\\vs\\Servicing\\11.0\\bsln\\1033", "SP"),
                  new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\DevDiv\\vs\\Servicing\\11.0", "SP"),
                  new KeyValuePair<string, string>("SOFTWARE\\Wow6432Node\\Microsoft\\DevDiv\\vs\\Servicing\\11.0\\bsln\\1033", "SP"),
                  new KeyValuePair<string, string>("SOFTWARE\\Wow6432Node\\Microsoft\\DevDiv\\vs\\Servicing\\11.0", "SP"),
                  new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\DevDiv\\vstf\\Servicing\\11.0\\tfc\\1033", "SP")
              };
            OMRegisteryKeys = new List<KeyValuePair<string, string>>
              {
                  new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\DevDiv\\tfs\\Servicing\\11.0\\objectmodelcore\\1033", "SP"),
                  new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\TeamFoundationServer\\11.0\\InstalledComponents\\ObjectModel", "Installed"),
                  new KeyValuePair<string, string>("SOFTWARE\\Wow6432Node\\Microsoft\\TeamFoundationServer\\11.0\\InstalledComponents\\ObjectModel", "Installed"),
              };
            // Both assembly lists start empty, so LoadDependencies succeeds without loading
            // anything as constructed.
            ReferenceAssemblyNames = new List<string> { };
            AssemblyNames = new List<string> { };
        }
        #endregion

        #region Properties
        public override bool LoadDependencies()
        {
            // Reference assemblies must all load before the others are tried; comparing the count
            // of non-null loads to the list size means every name loaded, and an empty list counts
            // as loaded. Every name in a list is attempted even after a failure.
            bool isLoaded = ReferenceAssemblyNames.Count(assemblyName => TFSObjectFactory.LoadAssembly(assemblyName) != null) == ReferenceAssemblyNames.Count;
            if (isLoaded)
                isLoaded = AssemblyNames.Count(assemblyName => TFSObjectFactory.LoadAssembly(assemblyName) != null) == AssemblyNames.Count;
            return isLoaded;
        }

        private List<string> ReferenceAssemblyNames { get; set; }

        public override Version TfsObjectModelVersion
        {
            // Stores 11.0 in the base field on first read and keeps any value already set there.
            get { return _tFSObjectModelVersion = _tFSObjectModelVersion ?? new Version("11.0"); }
        }
        #endregion
    }
}
