using System.Runtime.CompilerServices;

// The later version libraries derive from this library's classes and use their internal members.
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2010")]
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2013")]
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2015")]
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2017")]
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2019")]
