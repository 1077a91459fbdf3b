using System;
using System.Collections.Generic;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// Entry point of the library: the team explorer / object model version 14.0 it serves and the
    /// registry keys that tell whether that version is installed.
    /// </summary>
    public sealed class TfsLib2015 : TFSLib
    {
        public TfsLib2015()
        {
            VSRegisteryKeys = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\DevDiv\\vs\\Servicing\\14.0", "SP"),
                new KeyValuePair<string, string>("SOFTWARE\\Wow6432Node\\Microsoft\\DevDiv\\vs\\Servicing\\14.0", "SP")
            };
            OMRegisteryKeys = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("SOFTWARE\\Microsoft\\TeamFoundationServer\\14.0\\InstalledComponents\\ObjectModel", "Installed"),
                new KeyValuePair<string, string>("SOFTWARE\\Wow6432Node\\Microsoft\\TeamFoundationServer\\14.0\\InstalledComponents\\ObjectModel", "Installed")
            };
            AssemblyNames = new List<string>();
        }

        public override Version TfsObjectModelVersion
        {
            get { return _tFSObjectModelVersion = _tFSObjectModelVersion ?? new Version("14.0"); }
        }
    }
}
