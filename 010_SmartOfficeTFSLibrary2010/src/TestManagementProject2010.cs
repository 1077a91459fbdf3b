namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// Test management project of a 2010 connection.
    /// </summary>
    public class TestManagementProject2010 : TFSLibrary2012.TestManagementProject2012
    {
        public TestManagementProject2010(ConnectionInfo2010 connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
