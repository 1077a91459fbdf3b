using System.Diagnostics;
using System.IO;
using System.Reflection;
using LMLib;
using LMLib.Helpers;
using Xunit;

public class LicenseTests
{
    private const LicenseUtility.SmartOfficeProducts Product = LicenseUtility.SmartOfficeProducts.SmartWord4TFS;

    public LicenseTests()
    {
        Env.Init();
    }

    [Fact]
    public void Validate_and_user_check_refuse_and_leave_product_not_activated()
    {
        LiscenceManager manager = new LiscenceManager(false);
        bool userLicensed;
        StringWriter trace = new StringWriter();
        TextWriterTraceListener listener = new TextWriterTraceListener(trace);
        // The listener is attached only around Validate, so the trace holds that call's output
        // alone.
        Trace.Listeners.Add(listener);
        using (Dialogs dialogs = new Dialogs())
        {
            manager.Validate(Product, 1, 0);
            Trace.Listeners.Remove(listener);
            userLicensed = manager.ValidateUserBasedLicense(Env.NewUser(), Product, false);
            // Neither check may show a dialog.
            Assert.Empty(dialogs.Messages);
        }

        // With this machine's board serial (the WMI stand-in) the licence checks run, not only the trial.
        Assert.Contains("LicenseInvoker.TryForLegacy: Start", trace.ToString());
        Assert.Contains("IsFeatureExists", trace.ToString());
        Assert.True(manager.IsValidationCompleted);
        // All three flags must stay false after a completed validation.
        Assert.False(manager.ProductActivated || manager.SmartOfficeActivated || manager.IsTrialLicenseAlreadyActivated);
        Assert.False(userLicensed);
    }

    [Fact]
    public void Online_activation_form_reaches_the_server_and_shows_its_refusal()
    {
        // A new user per test, so no activation from another test is found.
        string user = Env.NewUser();
        bool licensed;
        using (Dialogs dialogs = new Dialogs(form =>
        {
            Dialogs.Find(form, "txtActivationKey").Text = "ABCD-1234";
            Dialogs.Click(Dialogs.Find(form, "btn_Next"));
        }))
        {
            licensed = LiscenceManager.Instance.ValidateUserBasedLicense(user, Product, true);
            Assert.Equal(new[] { "Incorrect activation key." }, dialogs.Messages);
        }

        Assert.False(licensed);
        // A refused activation leaves no user instance behind.
        Assert.Null(LiscenceManager.GetUserInstance(user));
    }

    [Theory]
    [InlineData("", "is empty")]
    [InlineData("NOT A RESPONSE", "not a valid capability response")]
    public void Offline_activation_rejects_an_empty_or_malformed_response(string response, string refusal)
    {
        string user = Env.NewUser();
        string responseFile = Path.Combine(Env.Root, user + "-response.bin");
        // The file holds exactly the theory's text. The empty case writes a zero-length file.
        File.WriteAllText(responseFile, response);
        SmartOfficeProductDefination product = LicenseUtility.GetSmartOfficeProduct(0, user, null, "F1");
        bool validated;
        using (Dialogs dialogs = new Dialogs(form =>
        {
            Dialogs.Click(Dialogs.Find(form, "chkbxActivateOffline"));
            Dialogs.Find(form, "txtOfflineFileLocation").Text = responseFile;
            Dialogs.Click(Dialogs.Find(form, "btnApplyLicense"));
        }))
        {
            // What the form's "generate request file" button calls once its save dialog is answered.
            Assert.True(LicenseUtility.GetLicenseInvoker(product).GenerateOfflineActivationKey("ABCD-1234", user, true, true, null, Path.Combine(Env.Root, user + ".bin")));
            validated = LicenseUtility.ActivateLicenseOnline(product, true);
            // The first of the three messages is not checked. The second names the refusal and the
            // third the invalid file.
            Assert.Equal(3, dialogs.Messages.Count);
            Assert.Contains(refusal, dialogs.Messages[1]);
            Assert.Equal("The provided license file is not valid.", dialogs.Messages[2]);
        }

        Assert.False(validated);
    }

    [Fact]
    public void Licensing_program_runs_to_the_server_refusal_without_throwing()
    {
        string users = Path.Combine(Env.Root, "users.txt");
        File.WriteAllLines(users, new[] { Env.NewUser() });
        using (Dialogs dialogs = new Dialogs())
        {
            RunLicensingProgram("/p:sw", "/k:ABCD-1234", "/uf:" + users);
            Assert.Equal(new[] { "Incorrect activation key." }, dialogs.Messages);
        }
    }

    [Fact]
    public void Licensing_program_checkout_releases_nothing_and_removes_the_users_file()
    {
        string users = Path.Combine(Env.Root, "checkout-users.txt");
        File.WriteAllLines(users, new[] { Env.NewUser() });
        using (Dialogs dialogs = new Dialogs())
        {
            RunLicensingProgram("/p:sw", "/checkout", "/uf:" + users);
            Assert.Empty(dialogs.Messages);
        }

        // A checkout run deletes the users file it was given.
        Assert.False(File.Exists(users));
    }

    private static void RunLicensingProgram(params string[] arguments)
    {
        // The licensing program is loaded by assembly name and its entry point invoked in this
        // process, so the Dialogs capture sees its messages.
        Assembly.Load("License").EntryPoint.Invoke(null, new object[] { arguments });
    }
}
