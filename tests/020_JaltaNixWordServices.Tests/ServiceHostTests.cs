using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Xunit;

/// <summary>
/// The document generator host as 018's ServiceManager starts it: the program in the add-in's folder with the data
/// import id, a net.pipe address and the add-in's process id (here a process the test ends).
/// </summary>
public class ServiceHostTests
{
    [Fact]
    public void HostOpensTheDocumentGeneratorAtTheAddressAndEndsWithTheAddInProcess()
    {
        using (var addIn = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false }))
        using (var host = Process.Start(new ProcessStartInfo
        {
            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartOffice.Word.ServiceHost.exe"),
            Arguments = "SmartOfficeDataImportId net.pipe://localhost/DocGen/DocumentGeneratorService/" + addIn.Id + " " + addIn.Id,
            UseShellExecute = false
        }))
        {
            try
            {
                // Mono's named-pipe transport listens on a pipe named by the address's path. Its duplex client is not
                // implemented, so a plain pipe client shows that the host answers there.
                using (var pipe = new NamedPipeClientStream(".", @"DocGen\DocumentGeneratorService\" + addIn.Id, PipeDirection.InOut))
                {
                    pipe.Connect(30000);
                }
                Assert.False(host.HasExited);

                addIn.Kill();
                Assert.True(host.WaitForExit(10000));
            }
            finally
            {
                if (!host.HasExited)
                    host.Kill();
                if (!addIn.HasExited)
                    addIn.Kill();
            }
        }
    }
}
