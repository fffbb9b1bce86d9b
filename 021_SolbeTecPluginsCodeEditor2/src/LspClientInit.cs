using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;
using SolbeTec.Runtime;

namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// The client's set-up before it starts: the server's process streams, logging, the client settings
/// sent as initialization options and the capabilities the editor uses, and the server's own requests
/// and notifications the editor answers.
/// </summary>
public sealed partial class LspClient
{
	private void Client_PreInit(LanguageClientOptions options)
	{
		// The client reads what the server writes (ClientOut, the server's standard output) and writes to
		// the server's standard input (ServerIn).
		options
			.WithInput(provider.ClientOut)
			.WithOutput(provider.ServerIn)
			.WithLoggerFactory(new LoggerFactory(provider.Config.LogLevel, Trace))
			.ConfigureLogging(ConfigureLogging);
		options.ClientInfo = new ClientInfo { Name = "SolbeTec IDE Code Editor" };

		// The client settings: the same keys a later workspace/didChangeConfiguration sends.
		options.InitializationOptions = CreateClientSettings();

		options.ClientCapabilities = new ClientCapabilities
		{
			TextDocument = new TextDocumentClientCapabilities
			{
				Synchronization = new TextSynchronizationCapability { DidSave = true },
				Hover = new HoverCapability { ContentFormat = new Container<MarkupKind>(MarkupKind.Markdown, MarkupKind.PlainText) },
				Definition = new DefinitionCapability(),
				Rename = new RenameCapability(),
				DocumentSymbol = new DocumentSymbolCapability { HierarchicalDocumentSymbolSupport = true },
				Formatting = new DocumentFormattingCapability(),
				CodeAction = new CodeActionCapability(),
				FoldingRange = new FoldingRangeCapability { LineFoldingOnly = true },
				PublishDiagnostics = new PublishDiagnosticsCapability { RelatedInformation = true },
				Moniker = new MonikerCapability(),
				SemanticTokens = new SemanticTokensCapability
				{
					Requests = new SemanticTokensCapabilityRequests
					{
						Full = new SemanticTokensCapabilityRequestFull { Delta = false },
						Range = new SemanticTokensCapabilityRequestRange(),
					},
					TokenTypes = new Container<SemanticTokenType>(SemanticTokenType.Defaults),
					TokenModifiers = new Container<SemanticTokenModifier>(SemanticTokenModifier.Defaults),
					Formats = new Container<SemanticTokenFormat>(SemanticTokenFormat.Relative),
				},
			},
			Workspace = new WorkspaceClientCapabilities
			{
				ApplyEdit = true,
				Symbol = new WorkspaceSymbolCapability(),
				ExecuteCommand = new ExecuteCommandCapability(),
				DidChangeConfiguration = new DidChangeConfigurationCapability(),
				WorkspaceFolders = true,
			},
			Window = new WindowClientCapabilities { WorkDoneProgress = true },
		};

		// The project folder is announced as a workspace folder once the project opens, and the
		// server's progress (if it reports any) shows in the IDE's progress bar.
		options.WorkspaceFolders = true;
		options.ProgressTokens = true;

		options
			.OnPublishDiagnostics(OnPublishDiagnostics)
			.OnApplyWorkspaceEdit(OnApplyWorkspaceEdit)
			.OnWorkDoneProgressCreate(OnWorkDoneProgressCreate);
	}

	/// <summary>The client settings the server reads: Feather's lint settings, the runtime, the platforms and licensed modules, the prefab libraries.</summary>
	private static Dictionary<string, object?> CreateClientSettings()
	{
		var runtime = RuntimeEntry.Active;
		return new Dictionary<string, object?>
		{
			["Feather"] = TextEditorPanel.FeatherSettings,
			["RuntimeDirectory"] = runtime.InstallFolder,
			["RuntimeVersion"] = runtime.Version,
			["Platforms"] = IDE.CurrentUser?.GetAllRunnablePlatforms()?.ToList() ?? new List<string>(),
			["Modules"] = GMProject.LicenseModules?.Modules?.ToList() ?? new List<string>(),
			["PrefabLibraryPath"] = ProjectInfo.PrefabCentralPaths?.EnvironmentPackagesFolderPath,
		};
	}
}
