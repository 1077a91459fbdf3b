using System.Runtime.CompilerServices;

// The later version libraries derive from this library's classes and use their internal members.
[assembly: InternalsVisibleTo("SmartOffice.TFSLibrary2019")]
