namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// Test management project of this library's connection; the test handling is the earlier library's.
    /// </summary>
    public class TestManagementProject2017 : TFSLibrary2012.TestManagementProject2012
    {
        public TestManagementProject2017(ConnectionInfo2017 connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
