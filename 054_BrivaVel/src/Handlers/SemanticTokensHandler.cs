/*
 * Produces LSP semantic tokens for GML documents in one of two ways: by walking the Feather
 * context of a known resource or, when there is none, by parsing the document text on its own.
 * Tokenize gathers tokens from a visitor, sorts them by position and pushes them into the builder.
 * Handle then commits the builder and trims the encoded data to the requested range with
 * GetSemanticTokens. Drag-and-drop action documents map to a line window of their owning resource,
 * so ranges are shifted into that window before visiting, and token lines are shifted back before
 * pushing.
 */
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Visitors;
using BrivaVel.Services;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.Intrinsics.Arm;
using System.Threading;
using System.Threading.Tasks;
using DalroMex.Feather;
using DalroMex.Feather.Rule.Compiler;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers;

public sealed class SemanticTokensHandler : SemanticTokensHandlerBase
{
  private readonly GMProjectService gmProjectService;
  private readonly FeatherService feather;
  private readonly ILanguageServerConfiguration config;
  private readonly ILanguageServerFacade facade;

  public SemanticTokensHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
  {
    this.gmProjectService = gmProjectService;
    this.feather = feather;
    this.config = config;
    this.facade = facade;
  }
  
  public override async Task<SemanticTokens?> Handle(SemanticTokensRangeParams request, CancellationToken cancellationToken)
  {
    // Range requests are served by building the token set first and then cutting it down to
    // request.Range, which Tokenize does not modify.
    var document = await GetSemanticTokensDocument(request, cancellationToken).ConfigureAwait(false);
    var builder = document.Create();
    await Tokenize(builder, request, cancellationToken).ConfigureAwait(false);

    var result = builder.Commit().GetSemanticTokens();
    result = GetSemanticTokens(result, request.Range);
    return result;
  }
  
  protected override async Task Tokenize(SemanticTokensBuilder builder, ITextDocumentIdentifierParams identifier,
    CancellationToken cancellationToken)
  {
    await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

    // Start and End are copied with 'with { }' so that the line shifts applied below for action
    // documents change only this local range and not the request's.
    Range? range = identifier is SemanticTokensRangeParams rangeParams ? new Range { Start = rangeParams.Range.Start with { }, End = rangeParams.Range.End with { } } : null;
    ResourceBase? resource =
      await gmProjectService.ResolveResourceViaUriAsync(identifier.TextDocument.Uri);

    if (resource == null) { return; }

    var tokens = new List<TokenInfo>();
    
    GMDnDActionFeatherLink.Destructure(resource, out resource, out string? actionHash);
    
    ResourceContext? context = feather.Project?.Contexts[resource];
    DnDActionInfo? actionInfo;

    // Without a context, the document text is tokenized and parsed as a standalone script, and
    // blank or missing text produces no tokens.
    if (context == null)
    {
      string? contents = DocumentHandler.ResolveFor(resource)?.GetContents();
      if (!string.IsNullOrWhiteSpace(contents))
      {
        var messages = new LintMessageCollection(null);
        var tokenizer = new Tokenizer(contents, resource, messages, null);
        var parser = new Parser(tokenizer, messages);
        
        var rootNode = parser.ParseScript();

        var visitor = new ContextlessSemanticTokensVisitor(tokens, range, cancellationToken);
        rootNode.Accept(visitor);
      }

      actionInfo = null;
    }
    else
    {
      // The action hash from Destructure selects the matching drag-and-drop action, if any.
      actionInfo = context.Meta.DndActions.FirstOrDefault(x => x.Hash == actionHash);

      if (actionInfo != null)
      {
        if (range == null)
        {
          range = new Range(actionInfo.LineFrom - 1, 0, actionInfo.LineTo - 1, 0);
        }
        else
        {
          range.Start.Line += (actionInfo.LineFrom - 1);
          range.End.Line   += (actionInfo.LineFrom - 1);
        }
      }
      
      // The contextual visitor runs as a Feather job, and the method waits for that job to finish
      // before reading the tokens.
      await feather.EnqueueJob(_ =>
      {
        var visitor = new ContextualSemanticTokensVisitor(context, tokens, range, cancellationToken);
        context.Visit(visitor);
      }).AsyncWaitComplete(cancellationToken);
      
    }
    
    // Semantic token data is encoded relative to the previous token, so tokens are pushed in line
    // order and then in column order.
    tokens = tokens.OrderBy(x => x.Line).ThenBy(x => x.Column).ToList();
    
    foreach (TokenInfo token in tokens)
    {
      int line = token.Line;
      if (actionInfo != null)
      {
        if (range != null && (line < range.Start.Line || line > range.End.Line))
        {
          continue;
        }

        line -= (actionInfo.LineFrom - 1);
      }
      builder.Push(line, token.Column, token.Length, token.Type, token.Modifiers);
    }
  }

  protected override Task<SemanticTokensDocument> GetSemanticTokensDocument(ITextDocumentIdentifierParams @params, CancellationToken cancellationToken)
  {
    // Prefers the legend that the client holds for this server and falls back to the registration
    // legend.
    return Task.FromResult(new SemanticTokensDocument(facade.Client.ServerSettings.Capabilities.SemanticTokensProvider?.Legend ?? RegistrationOptions.Legend));
  }

  protected override SemanticTokensRegistrationOptions CreateRegistrationOptions(SemanticTokensCapability capability, ClientCapabilities clientCapabilities) => new()
  {
    DocumentSelector = new TextDocumentSelector(new TextDocumentFilter
    {
      Pattern = "**/*.gml"
    }),
    // a client that declares no semantic tokens gets the default legend
    Legend = capability is null ? new SemanticTokensLegend() : new SemanticTokensLegend
    {
      TokenModifiers = capability.TokenModifiers,
      TokenTypes = capability.TokenTypes,
    },
    Full = new SemanticTokensCapabilityRequestFull
    {
      Delta = true
    },
    Range = true
  };
  
  /// <summary>
  /// Trims relative-encoded semantic token data to the given range, reading five integers per
  /// token: line delta, start delta, length, type and modifiers. Until the first token at or after
  /// the range start is found, line and column are tracked as positions. That token is written with
  /// absolute coordinates because it becomes the first token of the result, and later tokens keep
  /// their original deltas.
  /// </summary>
  public SemanticTokens GetSemanticTokens(SemanticTokens semanticTokens, Range range)
  {
    ImmutableArray<int> tokens = semanticTokens.Data;
    ImmutableArray<int>.Builder resultBuilder = ImmutableArray<int>.Empty.ToBuilder();

    int line = 0;
    int column = 0;
    bool foundStart = false;
    // offset records how far a straddling first token was moved right, so the next token on the
    // same line can have its start delta reduced by that amount.
    int offset = 0;
    
    for (var index = 0; index < tokens.Length; index += 5)
    {
      int deltaLine = tokens[index];
      line += deltaLine;
      if (deltaLine > 0)
      {
        column = 0;
      }

      if (!foundStart)
      {
        if (range.Start.Line > line)
        {
          continue;
        }

        int tokenStart = tokens[index + 1];
        int tokenLength = tokens[index + 2];
        
        if (line > range.Start.Line || column + tokenStart >= range.Start.Character)
        {
          foundStart = true;
          resultBuilder.AddRange(line, column + tokenStart, tokenLength, tokens[index + 3], tokens[index + 4]);
        }
        else if (column + tokenStart + tokenLength >= range.Start.Character)
        {
          foundStart = true;
          // A token that straddles the start is cut to its visible part, e.g. a token at column 4
          // of length 6 with start character 7 keeps length 3 at column 7.
          int lengthOffset = (column + tokenStart + tokenLength) - range.Start.Character;
          resultBuilder.AddRange(line, range.Start.Character, lengthOffset, tokens[index + 3], tokens[index + 4]);
          offset = range.Start.Character - (column + tokenStart);
        }
        else
        {
          column += tokenStart;
          continue;
        }
      }
      else
      {
        // Tokens on lines before the end line cannot cross the range end, so they are copied
        // unchanged apart from the offset correction.
        if (range.End.Line > line)
        {
          if (offset > 0)
          {
            // A first token moved from column 4 to column 7 leaves offset 3; a following token on
            // that line with start delta 8 (column 12) is then written with delta 5 and still
            // lands on column 12.
            resultBuilder.AddRange(tokens[index], tokens[index + 1] - (deltaLine == 0 ? offset : 0), tokens[index + 2], tokens[index + 3], tokens[index + 4]);
            offset = 0;
          }
          else
          {
            resultBuilder.AddRange(tokens[index], tokens[index + 1], tokens[index + 2], tokens[index + 3], tokens[index + 4]);
          }
          continue;
        }
        
        int tokenStart = tokens[index + 1];
        int tokenLength = tokens[index + 2];
        
        // On the end line, a token that starts at or past End.Character ends the scan, and one
        // that reaches or passes End.Character is cut to end there before the scan stops.
        if (line > range.End.Line || column + tokenStart >= range.End.Character)
        {
          break;
        }
        if (column + tokenStart + tokenLength >= range.End.Character)
        {
          int lengthOffset = (column + tokenStart + tokenLength) - range.End.Character;
          resultBuilder.AddRange(deltaLine, tokenStart, tokenLength - lengthOffset, tokens[index + 3], tokens[index + 4]);
          break;
        }
        else
        {
          column += tokenStart;
          resultBuilder.AddRange(tokens[index], tokens[index + 1], tokens[index + 2], tokens[index + 3], tokens[index + 4]);
          continue;
        }

      }
    }
    
    return new SemanticTokens
    {
      ResultId = semanticTokens.ResultId,
      Data = resultBuilder.ToImmutable(),
    };
  }
}
