namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// Test management project of this library's connection; the test handling is the earlier library's.
    /// </summary>
    public class TestManagementProject2013 : TFSLibrary2012.TestManagementProject2012
    {
        public TestManagementProject2013(ConnectionInfo2013 connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
