/*
 * Verifies an RSA signature over bundle metadata JSON. The signed data is not the JSON text itself
 * but a concatenation of its values in document order, leaving out the signature and verify values
 * and blank strings. This lets the signature sit inside the same document it covers. The
 * concatenated string is hashed with SHA-256, and the hash is checked against the base64 signature
 * using a base64 public key.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;

namespace CorePlugins.Signing;

public class MetadataValidation
{
	/// <summary>
	/// used to validate the signature of a plugin
	/// </summary>
	/// <param name="json">metadata text; signature and verify values and empty strings are skipped when checking</param>
	/// <param name="signature">black box string that can be used to verify the json</param>
	/// <param name="publicKey">used to verify the signature</param>
	public static bool ValidatePluginMetadata(string json, string signature, string publicKey)
	{
		if (string.IsNullOrEmpty(json) || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKey))
		{
			return false;
		}

		var data = new StringBuilder();
		// Values are joined with no separator, in document order. For example,
		// {"name":"X","version":2,"signature":"s"} gives "X2".
		foreach (string value in GetAllValuesExceptForSignatures(json))
		{
			data.Append(value);
		}

		return ValidateSignedValues(data.ToString(), signature, publicKey);
	}

	public static IEnumerable<string> GetAllValuesExceptForSignatures(string _json)
	{
		var list = new List<string>();
		var documentOptions = new JsonDocumentOptions
		{
		};

		using(JsonDocument document = JsonDocument.Parse(_json, documentOptions))
		{
			ParseNodes(document.RootElement, list);
		}

		return list;
	}

	/// <summary>
	/// Only objects and arrays are descended into. A scalar at the root, or directly inside an
	/// array, adds nothing, because only property values reach ParseNode.
	/// </summary>
	private static void ParseNodes(JsonElement _element, List<string> _list)
	{
		if(JsonValueKind.Object == _element.ValueKind)
		{

			foreach(JsonProperty property in _element.EnumerateObject())
			{
				ParseNode(property, _list);
			}
		}
		if(JsonValueKind.Array == _element.ValueKind)
		{
			foreach(JsonElement item in _element.EnumerateArray())
			{
				ParseNodes(item, _list);
			}
		}
	}

	private static void ParseNode(JsonProperty _node, List<string> _list)
	{
		switch(_node.Value.ValueKind)
		{
			case JsonValueKind.String:
				// Matched by exact lowercase name at any depth, so a nested "signature" property
				// is also left out.
				if(_node.Name != "signature" && _node.Name != "verify")
				{
					var value = _node.Value.GetString();
					if(!string.IsNullOrWhiteSpace(value))
					{
						_list.Add(value);
					}
				}
				break;
			case JsonValueKind.Number:
				// Adds the number's raw text, so 2.0 and 2 contribute different strings.
				_list.Add(_node.Value.ToString());
				break;
			case JsonValueKind.Object:
				ParseNodes(_node.Value, _list);
				break;
			case JsonValueKind.Array:
				ParseNodes(_node.Value, _list);
				break;
			case JsonValueKind.True:
				_list.Add("true");
				break;
			case JsonValueKind.False:
				_list.Add("false");
				break;
			case JsonValueKind.Null:
				_list.Add("null");
				break;
			case JsonValueKind.Undefined:
				_list.Add("undefined");
				break;
		}
	}

	private static bool ValidateSignedValues(string values, string _signature, string _publicKey)
	{
		// SHA256withRSA digests its input itself, so the signature must be over the SHA-256 of
		// this already-computed hash.
		var textBytes = Encoding.UTF8.GetBytes(values);
		var sha256 = SHA256.Create();
		var hashBytes = sha256.ComputeHash(textBytes);
		sha256.Dispose();

		try
		{
			var signatureBytes = Convert.FromBase64String(_signature);

			var privateKeyObject = PublicKeyFactory.CreateKey(Convert.FromBase64String(_publicKey));
			// A key that decodes to a non-RSA type throws InvalidCastException here, which the
			// filter below turns into false.
			var privateKeyParams = (RsaKeyParameters)privateKeyObject;
			var signer = SignerUtilities.GetSigner("SHA256withRSA");
			signer.Init(false, privateKeyParams);
			signer.BlockUpdate(hashBytes, 0, hashBytes.Length);
			return signer.VerifySignature(signatureBytes);
		}
		catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException)
		{
			return false;
		}
	}
}
