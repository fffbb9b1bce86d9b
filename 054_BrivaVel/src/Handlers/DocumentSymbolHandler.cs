/*
 * Answers language-server document-symbol requests for .gml files by finding the project resource
 * behind the requested URI and gathering the functions, variables, enums and macros declared in it
 * from the Feather project model. Results form one flat list sorted by line, and members of
 * constructors are shown by tab-indenting their names instead of as child symbols.
 * CollectNestedSymbols walks a context and recurses into its constructors, the three converter
 * methods build DocumentSymbol entries, and ToRange turns 1-based token positions into 0-based
 * protocol ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using DalroMex.Feather;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers
{
	public sealed class DocumentSymbolHandler : DocumentSymbolHandlerBase
	{
		private readonly GMProjectService gmProjectService;

		private readonly FeatherService feather;
		private readonly ILanguageServerConfiguration config;
		private readonly ILanguageServerFacade facade;
		/// <summary>
		/// Shared container returned on every early exit, so the client gets an empty answer rather
		/// than null.
		/// </summary>
		private static readonly SymbolInformationOrDocumentSymbolContainer EmptySymbols = new SymbolInformationOrDocumentSymbolContainer();

		public DocumentSymbolHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
		{
			this.gmProjectService = gmProjectService;
			this.feather          = feather;
			this.config           = config;
			this.facade           = facade;
		}

		public override async Task<SymbolInformationOrDocumentSymbolContainer?> Handle(DocumentSymbolParams request, CancellationToken cancellationToken)
		{
			// Feather's project is read only after its initialization has finished.
			await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

			ResourceBase? res = await gmProjectService.ResolveResourceViaUriAsync(request.TextDocument.Uri);
			if (res == null)
				return EmptySymbols;

			if(feather.Project == null)
				return EmptySymbols;

			// Contexts are looked up by resource; a null entry means there is no analysis for this
			// file, so no symbols are reported.
			ResourceContext? context = feather.Project.Contexts[res];
			if (context == null)
				return EmptySymbols;

			var result = new List<SymbolInformationOrDocumentSymbol>();


			// Any exception during collection is swallowed, so whatever was added to the list
			// before it is still sorted and returned.
			try
			{
				CollectNestedSymbols(context, result, 0);

				// Project-wide globals, enums and macros are kept only when their token lies in
				// this file's container, so only declarations made here are listed; depth 0 means
				// no indentation.
				result.AddRange(feather.Project.Global.Meta.InstanceVariables.Values
						.Where(x => x.Token?.Resource == context.Container)
						.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Property, 0))
						.Where(x => x != null)
						);

				result.AddRange(feather.Project.Global.Meta.LocalVariables.Values
						.Where(x => x.Token?.Resource == context.Container)
						.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Variable, 0))
						.Where(x => x != null)
						);

				result.AddRange(feather.Project.Enums.Values
						.Where(x => x.DeclarationToken?.Resource == context.Container)
						.Select(x => ResourceContextToDocumentSymbol(x, 0))
						);

				result.AddRange(feather.Project.Macros.Values
						.Where(x => x.NameToken?.Resource == context.Container)
						.Select(MacroToDocumentSymbol)
						);
			}
			catch
			{
			}

			// Orders by start line only, and entries without a position move to the front; symbols
			// on the same line compare equal, and List.Sort is not stable, so their relative order
			// can change.
			result.Sort((a, b) =>
			{
				Position ap = a.DocumentSymbol?.Range.Start ?? a.SymbolInformation?.Location.Range.Start, bp = b.DocumentSymbol?.Range.Start ?? b.SymbolInformation?.Location.Range.Start;
				if (ap == null)
				{
					return -1;
				}
				if (bp == null)
				{
					return 1;
				}

				return ap.Line - bp.Line;
			});

			return SymbolInformationOrDocumentSymbolContainer.From(result);
		}

		/// <summary>
		/// Adds symbols for one context and recurses into its constructors; depth controls both the
		/// tab indentation and how far the recursion goes.
		/// </summary>
		private void CollectNestedSymbols(ResourceContext context, List<SymbolInformationOrDocumentSymbol> symbols, int depth)
		{
			// For an event context, variables are looked up on the owning object context, keeping
			// only those assigned in this event and not backed by a function declaration.
			if (context.Type == ContextType.Event && feather.Project.Contexts.TryGetObjectFromEvent(context, out ResourceContext actualResource))
			{
				// This context is an event, so add globals from parent as they were actually globals for this context

				symbols.AddRange(actualResource.Meta.InstanceVariables.Values
						.Where(x => !context.Meta.Functions.Any(y => y.DeclarationToken == x.Token))
						.Where(x => x.Context == context)
						.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Property, depth))
						.Where(x => x != null)
						);

				symbols.AddRange(context.Meta.RedeclaredVariables.Values
						.Where(x => x.Context == context)
						.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Property, depth))
						.Where(x => x != null)
						);
			}

			// Only functions whose parent is this very context are listed here; functions of
			// nested contexts are left to the recursive calls.
			symbols.AddRange(context.Meta.Functions
					.Where(x => x.DeclarationToken != null && x.ParentContext == context)
					.Select(x => ResourceContextToDocumentSymbol(x, depth))
					);

			// Drops instance variables that are really function declarations, belong to a
			// function's context, or are redeclared, so each name appears once.
			symbols.AddRange(context.Meta.InstanceVariables.Values
					.Where(x => !context.Meta.Functions.Any(y => y.DeclarationToken == x.Token))
					.Where(x => !context.Meta.Functions.Contains(x.Context))
					.Where(x => !context.Meta.RedeclaredVariables.ContainsKey(x.Identifier))
					.Where(x => x.Context == context)
					.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Property, depth))
					.Where(x => x != null)
					);

			// Parameters are matched by name and left out, so they are not shown as local
			// variables.
			symbols.AddRange(context.Meta.LocalVariables.Values
					.Where(x => context.Meta.Parameters.All(y => y.Name != x.Identifier))
					.Where(x => !context.Meta.RedeclaredVariables.ContainsKey(x.Identifier))
					.Where(x => x.Context == context)
					.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Variable, depth))
					.Where(x => x != null)
					);

			symbols.AddRange(context.Meta.StaticVariables.Values
					.Where(x => !context.Meta.RedeclaredVariables.ContainsKey(x.Identifier))
					.Where(x => !context.Meta.RedeclaredVariables.ContainsKey(x.Identifier))
					.Where(x => x.Context == context)
					.Select(x => GmlVariableToDocumentSymbol(x, SymbolKind.Variable, depth))
					.Where(x => x != null)
					);

			// Recursion reaches at most depth 3 and follows only constructors in the same
			// container, so names get at most three leading tabs.
			if (depth < 3)
			{
				foreach (ResourceContext func in context.Meta.Functions)
				{
					if (func.Meta.IsConstructor && func.Container == context.Container)
					{
						CollectNestedSymbols(func, symbols, depth + 1);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the text after the last "$$": "a$$b" becomes "b", while a name starting with "$$"
		/// (index 0) stays unchanged. Enumeration contexts become Enum symbols; every other context
		/// becomes Function.
		/// </summary>
		private SymbolInformationOrDocumentSymbol ResourceContextToDocumentSymbol(ResourceContext resourceContext, int depth)
		{
			string name   = resourceContext.Name;
			int    suffix = name.LastIndexOf("$$", StringComparison.Ordinal);
			if (suffix > 0)
				name = name[(suffix + 2)..];

			if (depth > 0)
				name = new string('\t', depth) + name;

			return new DocumentSymbol
			{
					Name = name,
					Kind = resourceContext.Type == ContextType.Enumeration ? SymbolKind.Enum : SymbolKind.Function,
					Deprecated = resourceContext.Meta.Documentation.Deprecated,
					Range = resourceContext.DeclarationToken.ToRange(),
					SelectionRange = resourceContext.DeclarationToken.ToRange()
			};
		}

		/// <summary>
		/// Returns null when no token is found or the token lies in another resource; callers drop
		/// these with a null filter.
		/// </summary>
		private SymbolInformationOrDocumentSymbol GmlVariableToDocumentSymbol(GmlVariable variable, SymbolKind symbolKind, int depth)
		{
			Token token = variable.Token;

			// A function-typed variable without its own token falls back to the function's
			// declaration token and is reported as a Function.
			if (token == null && variable.Type == eGmlType.Function && variable.Type.Context != null)
			{
				token      = variable.Type.Context.DeclarationToken;
				symbolKind = SymbolKind.Function;
			}

			if (token == null || token.Resource != variable.Context.Container)
			{
				return null;
			}

			string name   = variable.Identifier;
			int    suffix = name.LastIndexOf("$$", StringComparison.Ordinal);
			if (suffix > 0)
				name = name[(suffix + 2)..];

			// Properties that live in the project's global context are shown with a "global."
			// prefix.
			if (symbolKind == SymbolKind.Property && variable.Context == variable.Context.Project.Global)
			{
				name = $"global.{name}";
			}

			if (depth > 0)
				name = new string('\t', depth) + name;

			var range = token.ToRange();

			return new DocumentSymbol
			{
					Name = name,
					Kind = symbolKind,
					Range = range,
					SelectionRange = range
			};
		}

		/// <summary>
		/// The macro name token's value is used as-is, with no "$$" stripping or indentation.
		/// </summary>
		private SymbolInformationOrDocumentSymbol MacroToDocumentSymbol(GmlMacro macro)
		{
			return new DocumentSymbol
			{
					Name = macro.NameToken.Value,
					Kind = SymbolKind.Constant,
					Range = macro.NameToken.ToRange(),
					SelectionRange = macro.NameToken.ToRange()
			};
		}

		protected override DocumentSymbolRegistrationOptions CreateRegistrationOptions(DocumentSymbolCapability capability, ClientCapabilities clientCapabilities)
		{
			return new DocumentSymbolRegistrationOptions()
			{
					DocumentSelector = new TextDocumentSelector(new TextDocumentFilter
					{
							Pattern = "**/*.gml"
					})
			};
		}
	}

	public static class TokenExtensions
	{
		public static Range ToRange(this Token token)
		{
			if (token == null)
			{
				return null;
			}

			return new Range(token.Line - 1, token.Column - 1, token.Line - 1, token.Column + (token.Value?.Length ?? 0) - 1);
		}
	}
}
