/*
 * Drives the plugin system end to end through its static entry points. Bundles are either written
 * as signed .gmplugin files into a temp discovery folder and picked up by a refresh, or built in
 * memory by TestBundles. They are then loaded, refused or put in load order. CorePlugins keeps
 * bundles, discovery folders, feature flags and an error queue in static state, so the constructor
 * empties the queue and Dispose unloads and removes every bundle and resets the flags, letting
 * each test start from nothing. Refusals during discovery are not thrown: they arrive in
 * CorePlugins.ErrorQueue, which the tests read with DrainErrors.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Loading;
using CorePlugins.Serialization;

namespace CorePlugins.Tests;

[Collection("CorePlugins static state")]
public class CorePluginsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own fresh temp folder, so files written for one test are never
    /// discovered by another.
    /// </summary>
    private readonly DirectoryInfo dir = Directory.CreateTempSubdirectory("gmplugins");

    /// <summary>
    /// Errors left queued by earlier tests are dropped, so assertions on DrainErrors see only this
    /// test's errors.
    /// </summary>
    public CorePluginsTests() => TestBundles.DrainErrors();

    public void Dispose()
    {
        // Shared static state is put back in order: stop discovering this folder, unload and
        // remove every bundle, clear all flags, drop errors queued during teardown, and only then
        // delete the folder.
        CorePlugins.RemoveDiscoveryDirectory(dir);
        foreach (var bundle in CorePlugins.Bundles) { CorePlugins.UnloadPluginBundle(bundle); CorePlugins.RemoveBundle(bundle); }
        CorePlugins.UpdateFeatureFlags(new(), new(), false);
        TestBundles.DrainErrors();
        dir.Delete(true);
    }

    /// <summary>A signed bundle with one "loader" plugin whose assembly is this test assembly.</summary>
    private JsonObject SignedLoaderBundle(string? dll = null)
    {
        // The default is this test assembly, so the loader plugin finds TestTypeLoader; passing
        // another path lets a test point at a damaged file while the signature stays valid.
        dll ??= typeof(TestTypeLoader).Assembly.Location;
        // The checksum is the Base64 SHA-256 of the file's bytes as they are at this call, so it
        // matches a file written just before.
        string checksum = Convert.ToBase64String(SHA256.HashData(File.ReadAllBytes(dll)));
        // The signed message: all values in document order but signature, verify and empty strings
        // (strings standing directly in an array, here supported_types, are not part of it).
        var (signature, verify) = TestBundles.Sign("TestLoaders" + "1.0.0" + "Loaders for tests" + "tester"
            + "TestLoader" + "1.2" + "loader" + "CorePlugins.Tests" + "1.0.0" + dll + checksum);
        // Every value in this object except signature, verify, the empty feature_flag and the
        // array strings must equal the signed message piece for piece; changing any of them
        // without signing again makes discovery refuse the bundle.
        return new JsonObject
        {
            ["name"] = "TestLoaders", ["bundle_version"] = "1.0.0", ["bundle_description"] = "Loaders for tests",
            ["author"] = "tester", ["feature_flag"] = "",
            ["plugins"] = new JsonArray(new JsonObject
            {
                ["plugin_name"] = "TestLoader", ["plugin_version"] = "1.2", ["type"] = "loader",
                ["plugin_data"] = new JsonObject { ["supported_types"] = new JsonArray("testtype") },
                ["required_assemblies"] = new JsonArray(new JsonObject
                {
                    ["assembly_name"] = "CorePlugins.Tests", ["version"] = "1.0.0", ["path"] = dll, ["checksum"] = checksum,
                }),
            }),
            ["signature"] = signature, ["verify"] = verify,
        };
    }

    private void Discover(string content)
    {
        // The file sits one folder below the discovery folder, so these tests also rely on
        // discovery searching subfolders.
        Directory.CreateDirectory(Path.Combine(dir.FullName, "sub"));
        File.WriteAllText(Path.Combine(dir.FullName, "sub", "test.gmplugin"), content);
        // Adding reports true because the folder is new to CorePlugins; Dispose removes it after
        // every test.
        Assert.True(CorePlugins.AddDiscoveryDirectory(dir));
        // Discovery happens only on refresh; a refused file adds an error to the queue instead of
        // a bundle.
        CorePlugins.RefreshAvailablePlugins();
    }

    [Fact]
    public void SignedBundleIsDiscoveredAndItsLoadersRegistered()
    {
        Discover(SignedLoaderBundle().ToJsonString());

        GmBundle bundle = Assert.Single(CorePlugins.Bundles);
        // Checked before loading: a valid signature and checksum must leave the queue empty.
        Assert.Empty(TestBundles.DrainErrors());
        Assert.Equal("TestLoaders", bundle.Name);
        Assert.True(CorePlugins.LoadPluginBundle(bundle).IsSuccess);
        Assert.True(bundle.IsLoaded);
        // Loading the "loader" plugin registers an instance of TestTypeLoader with the loader
        // manager.
        Assert.Contains(PluginLoaderManager.PluginLoaders, loader => loader is TestTypeLoader);
    }

    [Fact]
    public void TruncatedAssemblyFailsTheLoadWithAFormatError()
    {
        string dll = Path.Combine(dir.FullName, "Short.dll");
        // Keeps only the first 0x30 bytes of the real assembly; the bundle is signed over this
        // short file and its checksum, so discovery accepts it and only the load finds it is not a
        // valid PE image.
        File.WriteAllBytes(dll, File.ReadAllBytes(typeof(TestTypeLoader).Assembly.Location)[..0x30]);
        Discover(SignedLoaderBundle(dll).ToJsonString());

        var error = CorePlugins.LoadPluginBundle(Assert.Single(CorePlugins.Bundles)).ExpectError();

        Assert.IsType<AssemblyPortableExecutableFormatError>(error);
    }

    [Fact]
    public void BundleChangedAfterSigningIsRefused()
    {
        JsonObject json = SignedLoaderBundle();
        // One signed value is changed after signing, so the message rebuilt from the document no
        // longer matches the signature.
        json["plugins"]![0]!["plugin_version"] = "1.3";
        Discover(json.ToJsonString());

        Assert.Empty(CorePlugins.Bundles);
        // The refusal comes through the queue as an InvalidMetadataError, and no bundle is added.
        var error = Assert.IsType<MetadataSerializer.InvalidMetadataError>(Assert.Single(TestBundles.DrainErrors()));
        Assert.Equal("Bundle has a bad signature", error.Reason);
    }

    /// <summary>
    /// Rows: cut-off JSON and JSON with no "plugins" both fail to deserialize, so plugins is
    /// required; an empty plugins array fails a separate count check; a plugin with no signature
    /// fields is reported as unsigned; signature and verify that are not Base64 give a bad
    /// signature, not a parse failure.
    /// </summary>
    [Theory]
    [InlineData("{ \"name\": ", "Could not deserialize")]
    [InlineData("{ \"name\": \"x\", \"bundle_version\": \"1.0.0\", \"author\": \"a\" }", "Could not deserialize")]
    [InlineData("{ \"name\": \"x\", \"bundle_version\": \"1.0.0\", \"author\": \"a\", \"plugins\": [] }", "At least one plugin is required")]
    [InlineData("{ \"name\": \"x\", \"bundle_version\": \"1.0.0\", \"author\": \"a\", \"plugins\": [ { \"plugin_name\": \"p\", \"plugin_version\": \"1\", \"type\": \"system\" } ] }", "missing a signature")]
    [InlineData("{ \"name\": \"x\", \"bundle_version\": \"1.0.0\", \"author\": \"a\", \"plugins\": [ { \"plugin_name\": \"p\", \"plugin_version\": \"1\", \"type\": \"system\" } ], \"signature\": \"not base64\", \"verify\": \"not base64\" }", "bad signature")]
    public void MalformedMetadataIsRefused(string content, string reason)
    {
        Discover(content);

        Assert.Empty(CorePlugins.Bundles);
        // Exactly one error per refused file; the expected reason is matched as part of its
        // message.
        Assert.Contains(reason, Assert.Single(TestBundles.DrainErrors()).ErrorMessage);
    }

    /// <summary>
    /// Rows: with no flags on, the "beta" bundle is refused; enabling beta lets it load; beta in
    /// both the enable and the disable list is refused, so the disable wins.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new string[0], false)]
    [InlineData(new[] { "beta" }, new string[0], true)]
    [InlineData(new[] { "beta" }, new[] { "beta" }, false)]
    public void BundleLoadsOnlyWithItsFeatureFlagOn(string[] enable, string[] disable, bool loads)
    {
        CorePlugins.UpdateFeatureFlags(enable.ToList(), disable.ToList(), false);
        GmBundle bundle = TestBundles.Bundle("Flagged", "beta", ("flagged", "testtype", null));

        // A dry run is enough, since only the outcome of the flag check is asserted.
        var result = CorePlugins.LoadPluginBundle(bundle, dryRun: true);

        Assert.Equal(loads, result.IsSuccess);
        if (!loads) Assert.IsType<CorePlugins.MissingFeatureFlagError>(result.ExpectError());
    }

    [Fact]
    public void DependenciesLoadBeforeTheBundlesThatNeedThem()
    {
        // A needs plugin b of bundle B, and B needs c of bundle C; the two loader bundles need
        // nothing. The input order is neither dependency order nor loaders first, so the expected
        // order can come only from the graph.
        var bundles = new[]
        {
            TestBundles.Bundle("A", null, ("a", "testtype", "b")),
            TestBundles.Bundle("Loaders1", null, ("loader1", "loader", null)),
            TestBundles.Bundle("C", null, ("c", "testtype", null)),
            TestBundles.Bundle("Loaders2", null, ("loader2", "loader", null)),
            TestBundles.Bundle("B", null, ("b", "testtype", "c")),
        };

        var order = PluginDependencyGraph.TryFromBundles(bundles).Expect().LoadOrder.Select(b => b.Name).ToList();

        // Expected: Loaders1 first, then C before B before A; Loaders2 is filtered out, so only
        // the relative order of the others is checked.
        Assert.Equal(new[] { "Loaders1", "C", "B", "A" }, order.Where(name => name != "Loaders2"));
    }

    [Fact]
    public void BundleWithMissingDependencyIsNotLoaded()
    {
        // "ghost" names a plugin that no bundle provides.
        GmBundle bundle = TestBundles.Bundle("Needy", null, ("needy", "testtype", "ghost"));

        var error = CorePlugins.LoadPluginBundle(bundle).ExpectError();

        // The message starts with the missing plugin's name, and a failed load leaves the bundle
        // unloaded.
        Assert.StartsWith("Missing dependency ghost", error.ErrorMessage);
        Assert.False(bundle.IsLoaded);
    }
}
