/*
 * Drives the platform pages of the Preferences dialog in two ways. Three tests run a separate IDE
 * on a fresh home folder, feed it commands in order, and then check both what it printed and the
 * local_settings.json it wrote there. The remaining test works inside the shared started IDE and
 * reads the dialog's gadget tree directly. Each temporary home is deleted at the end, so reruns
 * start with no settings.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace IdeHost.Tests;

/// <summary>
/// The build plugin's (004) platform preference pages in the Preferences dialog (032): a platform's page shows its
/// settings gadgets, a change is kept in the user's preferences file and read back at the next start, and
/// open_prefs_tree with a preference's name (as the build's configuration checks call it) opens that preference.
/// </summary>
[Collection("started IDE")]
public class PlatformPreferencesTests(StartedIde ide)
{
    [Fact]
    public void TheAndroidKeystoreSetOnItsPageIsKeptAndReadBackAfterARestart()
    {
        string home = Directory.CreateTempSubdirectory("platform-prefs-home").FullName;

        // Each argument is one command for the new IDE, run in order; pref_ok_button closes the
        // dialog, and the file is read only after that.
        var first = PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click Android",
            ":type filename /tmp/release.keystore", ":type password s3cret", ":type alias release", ":click pref_ok_button");
        Assert.DoesNotContain("Command :click failed", first);
        string kept = File.ReadAllText(Path.Combine(home, "SolbeTec", "IDE", "local_settings.json"));
        Assert.Contains("\"filename\": \"/tmp/release.keystore\"", kept);
        // The password's preference key is stored, but its text must not appear in the file.
        Assert.Contains("machine.Platform Settings.Android.Keystore.keystore_password", kept);
        Assert.DoesNotContain("s3cret", kept);

        // A second run on the same home shows what was read back from the file, and the password
        // box shows only asterisks.
        var second = PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click Android", ":windows");
        Assert.Contains("FileInputGadget filename: /tmp/release.keystore", second);
        Assert.Contains("TextBox alias: release", second);
        Assert.Contains("PasswordTextBox password: ******", second);
        // The page's other settings: the SDK, NDK and JDK folders.
        Assert.Contains("Label setting_label: Preferences_android_sdk_location", second);
        Directory.Delete(home, true);
    }

    [Fact]
    public void RevertAfterAnImportPutsTheUsersOwnPreferencesBackOnThePageAndInTheirFile()
    {
        string home = Directory.CreateTempSubdirectory("import-prefs-home").FullName;
        string kept = Path.Combine(home, "SolbeTec", "IDE", "local_settings.json"), other = Path.Combine(home, "other", "u1", "local_settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(kept)!);
        Directory.CreateDirectory(Path.GetDirectoryName(other)!);
        // The user's own port and the port to import differ, so each listing shows which set of
        // preferences is in force.
        File.WriteAllText(kept, "{ \"machine.Platform Settings.HTML5.default_webserver_port\": 51011 }");
        File.WriteAllText(other, "{ \"machine.Platform Settings.HTML5.default_webserver_port\": 52022 }");

        // The commands are: choose the other file, confirm the import, list the windows, answer
        // yes to revert, and list the windows again.
        var output = PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click HTML5", ":click pref_import_button",
            $":answer {other}", ":answer ok", ":windows", ":answer yes", ":windows");
        // The output is split at the last ImportPrefs_Success text. The listing before it must
        // show the imported 52022, and the listing after it the user's 51011.
        int revert = output.LastIndexOf("ImportPrefs_Success", StringComparison.Ordinal);
        Assert.True(revert > 0, output);
        Assert.Contains("NumericTextBox setting_value: 52022", output[..revert]);
        Assert.Contains("NumericTextBox setting_value: 51011", output[revert..]);
        // The revert also writes the user's value back to their own file, not just to the page.
        Assert.Contains("51011", File.ReadAllText(kept));
        Directory.Delete(home, true);
    }

    [Fact]
    public void OpenPrefsTreeWithAPlatformPreferenceSelectsItsPageAndItsRow()
    {
        // The argument is a full preference key, and its platform segment decides which page the
        // settings tree selects.
        ide.Run("open_prefs_tree \"machine.Platform Settings.Switch.sdk_dir\"");
        var dialog = SolbeTec.IDE.WindowManager.Windows.Single(w => w.LayoutID.Name == "PreferencesDialog");
        try
        {
            var trees = dialog.Descendants().OfType<TreeView>().ToList();
            Assert.Equal("Switch", trees.Single(t => t.LayoutID.Name == "settings_tree").SelectedNode?.DisplayText);
            // The row is the selected node of whichever tree, other than the settings tree, has
            // one.
            var row = trees.Single(t => t.LayoutID.Name != "settings_tree" && t.SelectedNode != null).SelectedNode;
            Assert.Contains(row.Descendants(), g => g is Label && g.LayoutID.Name == "setting_label" && g.DisplayText == "Preferences_switch_sdk_dir");
            // Its check boxes are check boxes (a preference naming no kind is a boolean).
            Assert.Contains(dialog.Descendants(), g => g is CheckBox && g.DisplayText == "[ ] Use Debug Runner");
        }
        finally
        {
            // Closed in finally so a failed assertion doesn't leave the dialog open for later
            // tests in the collection.
            ide.Run(":close PreferencesDialog");
        }
    }

    [Fact]
    public void GenerateOnTheAndroidPageWritesAKeystoreAndShowsTheKeyHashesOfItsCertificate()
    {
        string home = Directory.CreateTempSubdirectory("keystore-home").FullName;
        string keystore = Path.Combine(home, "rel.keystore");
        // The machine's JDK: the folder whose bin/keytool the keytool on the PATH is.
        string jdk = Path.GetDirectoryName(Path.GetDirectoryName(File.ResolveLinkTarget("/usr/bin/keytool", true)!.FullName))!;
        // The process is started directly, instead of through RunProgram, so TMPDIR can be set as
        // well. Output reading starts before any input is written.
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "IdeHost.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["XDG_DATA_HOME"] = home;
        // A temp folder of its own, which the IDE's temp folder (where the certificate is exported) goes in.
        start.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(home, "temp")).FullName;
        using var process = System.Diagnostics.Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        // The JDK folder is typed and applied before the keystore fields are filled. The answer
        // supplies the keystore path to the save dialog, and :quit lets WaitForExit return.
        process.StandardInput.Write($"""
            open_prefs_tree
            :click Android
            :type setting_value {jdk}
            :click pref_apply_button
            :type password abcd1234
            :type alias_password abcd1234
            :type alias rel
            :type common_name Ann Lee
            :type organisational_unit Games
            :type organisation Acme Ltd
            :type location Leeds
            :type country GB
            :click generate_keyhash
            :answer {keystore}
            :windows
            :quit

            """);
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(120_000), "the IDE did not exit");

        // The keystore must open as PKCS#12 with the store password and hold exactly one
        // certificate.
        var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12CollectionFromFile(keystore, "abcd1234").Single();
        Assert.Contains("CN=Ann Lee, OU=Games, O=Acme Ltd, L=Leeds, C=GB", certificate.Subject);
        Assert.Contains($"FileInputGadget filename: {keystore}", output.Result);
        // The base64 SHA-1 of the certificate, and keytool's SHA1 fingerprint (its hex pairs).
        Assert.Contains($"TextBox keyhash: {Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(certificate.RawData))}\n", output.Result);
        // Thumbprint is hex, and Chunk(2) joins it in pairs, so "AB12" becomes "AB:12". The
        // trailing newline makes the whole value match, not just a prefix.
        Assert.Contains($"TextBox keyhash_sha1: {string.Join(":", certificate.Thumbprint.Chunk(2).Select(h => new string(h)))}\n", output.Result);
        Directory.Delete(home, true);
    }
}
