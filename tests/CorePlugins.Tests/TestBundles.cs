/*
 * Support shared by the CorePlugins tests: a collection that keeps them off parallel threads, a
 * loader that accepts any plugin, a signer producing a bundle's signature and verify fields, a way
 * to empty the static error queue, and a builder for in-memory bundles with an optional feature
 * flag and at most one dependency per plugin.
 */
using System.Security.Cryptography;
using System.Text;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CorePlugins.Tests;

/// <summary>Every test touches the static state of CorePlugins, so none run in parallel.</summary>
[CollectionDefinition("CorePlugins static state", DisableParallelization = true)]
public class StaticStateCollection { }

/// <summary>The loader a "loader" plugin finds in this test assembly.</summary>
public class TestTypeLoader : IPluginLoader
{
    /// <summary>
    /// Plugins of type "testtype" go to this loader once a "loader" plugin has registered it.
    /// </summary>
    public string SupportedPluginType => "testtype";
    public bool LoadPlugin(GmPlugin plugin) => true;
    public void UnloadPlugin(GmPlugin plugin) { }
    public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData) => true;
    /// <summary>
    /// Any JSON is accepted and replaced by an empty SystemData, so plugin_data never matters for
    /// these plugins.
    /// </summary>
    public bool TryParsePluginData(System.Text.Json.JsonDocument json, out IPluginData? data) { data = new SystemData(); return true; }
}

internal static class TestBundles
{
    /// <summary>Signs as the metadata's author would: SHA-256 of the message, then SHA256withRSA over that hash.</summary>
    public static (string signature, string verify) Sign(string message)
    {
        // A new 2048-bit RSA key is made on every call and its public half returned as verify, so
        // each bundle carries the key it is checked with.
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(message));
        ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
        signer.Init(true, keys.Private);
        // The signer gets the 32-byte hash, not the message, so the message is hashed twice before
        // the RSA step.
        signer.BlockUpdate(hash, 0, hash.Length);
        // verify is the Base64 of the public key's DER-encoded SubjectPublicKeyInfo.
        string verify = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public).GetDerEncoded());
        return (Convert.ToBase64String(signer.GenerateSignature()), verify);
    }

    public static List<Error> DrainErrors()
    {
        // Empties the whole queue and returns the errors in dequeue order, or an empty list when
        // none were queued.
        var errors = new List<Error>();
        while (CorePlugins.ErrorQueue.TryDequeue(out var error)) errors.Add(error);
        return errors;
    }

    /// <summary>Builds a bundle without a file: name, flag and plugins as (name, type, dependency or null).</summary>
    public static GmBundle Bundle(string name, string? flag, params (string plugin, string type, string? dependsOn)[] plugins)
    {
        // Every bundle and plugin is version 1.0.0 and every dependency asks for ">=1.0.0", so a
        // dependency is met whenever a plugin of that name exists; loader plugins get
        // supported_types data naming "testtype", all others an empty object.
        var metadata = new Serialization.JsonFormat.GmBundleMetadata
        {
            Name = name, Version = "1.0.0", Author = "tester", FeatureFlag = flag,
            Plugins = plugins.Select(p => new Serialization.JsonFormat.GmPluginMetadata
            {
                Name = p.plugin, Version = "1.0.0", Type = p.type,
                PluginData = System.Text.Json.JsonDocument.Parse(p.type == "loader" ? "{\"supported_types\":[\"testtype\"]}" : "{}"),
                Dependencies = p.dependsOn is null ? new() : new() { new() { Name = p.dependsOn, Version = ">=1.0.0" } },
            }).ToList(),
        };
        // The path only names the bundle's file; nothing is written there.
        return GmBundle.TryFromMetadata(metadata, Path.Combine(Path.GetTempPath(), name + ".gmplugin")).Expect();
    }
}
