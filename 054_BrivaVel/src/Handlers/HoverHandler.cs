/*
 * Answers hover requests for .gml documents by resolving the resource behind the URI, finding the
 * expression token under the cursor and turning it into a variable description. Without a Feather
 * project context the token is matched against the built-in language spec and the asset cache.
 * With a context, scope and flow analysis resolve it. The resolved variable's type then picks one
 * tooltip builder: function, asset, instance, macro, constant, spec variable, enum member or a
 * general variable. Every builder produces Markdown with a fenced signature block and sections
 * divided by "---". The pretty-printing helpers share two static stacks that drive indentation and
 * stop recursive expansion; each push is paired with a pop in the same method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalroMex.Feather;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Utility;
using Feather.Logic;
using Feather.Logic.Utility;
using BrivaVel.Services;
using BrivaVel.Utility;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;
using GMSprite = SolbeTec.Resources.GMSprite;
using Sound = SolbeTec.Resources.GMSound;
using Shader = SolbeTec.Resources.GMShader;
using Font = SolbeTec.Resources.GMFont;

namespace BrivaVel.Handlers
{
  public sealed class HoverHandler : HoverHandlerBase
  {
    private readonly GMProjectService gmProjectService;
    private readonly FeatherService feather;
    private readonly ILanguageServerConfiguration config;
    private readonly ILanguageServerFacade facade;

    public HoverHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
    {
      this.gmProjectService = gmProjectService;
      this.feather = feather;
      this.config = config;
      this.facade = facade;
    }

    /// <summary>
    /// Returns null whenever nothing useful can be shown. In the resolved-variable branch the order
    /// of checks decides which tooltip wins: function, asset, instance, macro, constant, built-in
    /// variable, enum member, then the general variable fallback.
    /// </summary>
    public override async Task<Hover> Handle(HoverParams request, CancellationToken cancellationToken)
    {
      ResourceBase res = await gmProjectService.ResolveResourceViaUriAsync(request.TextDocument.Uri);
      // Destructure replaces res and yields an action hash. Further down, that hash finds the
      // matching DnDActionInfo so the line number can be offset.
      GMDnDActionFeatherLink.Destructure(res, out res, out string actionHash);
      if (res == null)
        return null;

      int lineNumber = request.Position.Line;
      // Protocol character offsets are zero-based, and the lookups receive the offset plus one, so
      // character 4 becomes 5. The line number is passed on unchanged.
      int charPos = request.Position.Character + 1;

      string searchToken;
      // When the Feather project is missing or has no context for this resource, the raw document
      // buffer is used instead, and no scope information is available.
      ResourceContext context = feather.Project?.Contexts[res];
      if (context == null)
      {
        DocumentBuffer docInfo = gmProjectService.GetDocument(res);
        if (docInfo == null)
          return null;

        DocumentUtility.GetExpressionAtPosition(docInfo.Content, lineNumber, charPos, out searchToken, out _, out _);
      }
      else
      {
        DnDActionInfo action = context.Meta.DndActions.FirstOrDefault(x => x.Hash == actionHash);
        if (action != null)
          lineNumber += action.LineFrom - 1;

        context.GetExpressionAtPosition(lineNumber, charPos, out searchToken, out _, out _);
      }

      if (string.IsNullOrWhiteSpace(searchToken))
        return null;

      // Every token starting with "#" ends here, even when CreateColorConstantTooltip returns null
      // for it. A "#macro" token therefore never reaches the macro lookup.
      if (searchToken.StartsWith("#"))
        return CreateColorConstantTooltip(searchToken);

      GmlVariable var;
      string prefix;
      if (context == null)
      {
        // Without a context, the first match wins in this order: built-in function, built-in
        // variable, built-in constant, project asset. A function's specifier is the token itself,
        // so the function branch below finds it again through TryGetFunction.
        if (LanguageSpec.Spec.TryGetFunction(searchToken, out var func))
          var = new GmlVariable(searchToken, new GmlType(eGmlType.Function, searchToken), null);
        else if (LanguageSpec.Spec.TryGetVariable(searchToken, out var gmlVar))
          var = new GmlVariable(gmlVar.Name, gmlVar.ToRuntimeType(), null);
        else if (LanguageSpec.Spec.TryGetConstant(searchToken, out var constVar))
          var = new GmlVariable(constVar.Name, constVar.ToRuntimeType(), null);
        else if (ProjectAssetCache.Exists(searchToken))
          var = new GmlVariable(searchToken, GmlType.Asset, null);
        else
          var = null;
        prefix = "";
      }
      else
      {
        // Narrows the context to the innermost scope at the cursor and gets flow-adjusted
        // coordinates. Path resolution then also returns the prefix shown before the identifier in
        // variable tooltips.
        ContextUtility.ResolveContextAtPosition(context, lineNumber, charPos, out context, out var flowLineNumber, out var flowPos);
        (var, prefix, _) = ContextUtility.ResolveVariableFromPath(searchToken, context, flowLineNumber, flowPos);
      }

      if (var != null)
      {
        if (var.Type.Type == eGmlType.Function)
        {
          // A function with a specifier is looked up first in the built-in spec and then in the
          // project's extension functions. When neither knows it, control falls through to the
          // plain variable tooltip.
          if (var.Type.Specifier != null)
          {
            if (LanguageSpec.Spec.TryGetFunction(var.Type.Specifier, out var gmlFunc))
            {
              // Built-in parameters carry no default value, so null is passed for each one.
              return CreateFunctionTooltip(
                gmlFunc.Name,
                gmlFunc.Parameters.Select(x => new FunctionParameter(x.Name, x.Type, x.Optional, null, x.Description)).ToList(),
                gmlFunc.ReturnType,
                gmlFunc.Description,
                gmlFunc.Deprecated,
                false,
                null,
                context,
                request.Position
              );
            }

            if (context.Project.ExtensionFunctions.TryGetValue(var.Type.Specifier, out var extFunc))
            {
              JsDoc doc = extFunc.Documentation;

              var newParams = new List<FunctionParameter>(extFunc.Parameters.Count);
              // The JsDoc return type replaces the declared one unless it is null or has exactly
              // one entry. A documented union of two types is shown, but a single documented type
              // is not.
              var returnType = doc?.ReturnType.Type;
              if (returnType == null || returnType.Count == 1)
                returnType = extFunc.ReturnType;

              // Iterates over the declared parameters, so doc entries beyond that count are
              // ignored. Undocumented parameters get one-based placeholder names, so the third
              // becomes "arg3".
              for (int i = 0; i < extFunc.Parameters.Count; i++)
              {
                GmlCompositeType originalType = extFunc.Parameters[i];
                if (doc != null && i < doc.Parameters.Count)
                {
                  JsDocType param = doc.Parameters[i];

                  GmlCompositeType paramType = param.Type;
                  // A documented type that is only Any carries no information, so the declared
                  // type is kept.
                  if (paramType.IsOnly(eGmlType.Any))
                    paramType = originalType;

                  newParams.Add(new FunctionParameter(param.Name, paramType, param.IsOptional, param.Default, param.Description));
                }
                else
                {
                  newParams.Add(new FunctionParameter("arg" + (i + 1), originalType, false, null, ""));
                }
              }

              return CreateFunctionTooltip(
                extFunc.Function.name,
                newParams,
                returnType,
                doc?.Description ?? extFunc.Function.help,
                doc?.Deprecated ?? false,
                false,
                null,
                context,
                request.Position
              );
            }
          }
          else if (var.Type.Context is ResourceContext funcContext)
          {
            JsDoc doc = funcContext.Meta.Documentation;

            var newParams = new List<FunctionParameter>(funcContext.Meta.Parameters.Count);
            var returnType = doc.ReturnType.Type;
            if (returnType == null || returnType.Count == 1)
              returnType = funcContext.Meta.ReturnType;

            for (int i = 0; i < funcContext.Meta.Parameters.Count; i++)
            {
              ContextMetadata.NamedParameter param = funcContext.Meta.Parameters[i];
              if (i < doc.Parameters.Count)
              {
                JsDocType docParam = doc.Parameters[i];

                var paramType = docParam.Type;
                if (paramType.IsOnly(eGmlType.Any))
                  paramType = param.Type;

                // A parameter counts as optional if either the metadata or the documentation marks
                // it so.
                newParams.Add(new FunctionParameter(docParam.Name, paramType, param.IsOptional || docParam.IsOptional, docParam.Default, docParam.Description));
              }
              else
              {
                newParams.Add(new FunctionParameter(param.Name, param.Type, param.IsOptional, null, null));
              }
            }

            // The "@self" line shows the parent's name when the parent is a constructor. Otherwise
            // it shows the calling context's name, which may be null, and then no line is written.
            var constructorName = funcContext.ParentContext.Meta.IsConstructor
              ? funcContext.ParentContext.Name
              : funcContext.CallingContext?.Name;

            return CreateFunctionTooltip(
              var.Identifier ?? funcContext.Name,
              newParams,
              returnType,
              doc.Description,
              doc.Deprecated,
              funcContext.Meta.IsConstructor,
              constructorName,
              context,
              request.Position
            );
          }

          // Reached for a function variable whose specifier matched neither source, or whose
          // context is not a resource context.
          return CreateVariableTooltip(var, prefix);
        }

        if (var.Type.Type == eGmlType.Asset)
        {
          bool exists = ProjectAssetCache.TryGetValue(var.Identifier, out var resource);
          // Only sounds, shaders, fonts, objects and sprites get the asset tooltip. Other asset
          // kinds, or names missing from the cache, fall back to a variable tooltip.
          if (exists && resource is Sound or Shader or Font or GMObject or GMSprite)
          {
            return CreateAssetTooltip(resource);
          }

          return CreateVariableTooltip(var, prefix);
        }
        else if (var.Type == GmlType.Instance)
        {
          // An instance whose context is named after an object asset is shown as that object
          // asset.
          if (var.Type.Context != null && ProjectAssetCache.TryGetValue(var.Type.Context.Name, out var resource) && resource is GMObject obj)
          {
            return CreateAssetTooltip(obj);
          }

          return CreateVariableTooltip(var, prefix);
        }
        else if (context != null && context.Project.Macros.ContainsKey(searchToken))
        {
          GmlMacro macro = context.Project.Macros[searchToken];
          return CreateMacroTooltip(macro);
        }
        else if (var.Identifier != "self" && var.Identifier != "other" && var.Identifier != "global" && LanguageSpec.Spec.TryGetConstant(var.Identifier, out var gmlConst2))
        {
          return CreateConstantTooltip(gmlConst2);
        }
        else if (LanguageSpec.Spec.IsVariableVisibleIn(var.Identifier, var.Context, var.Context) && !LanguageSpec.Spec.IsArgumentLiteral(var.Identifier) && LanguageSpec.Spec.TryGetVariable(var.Identifier, out var gmlVar))
        {
          return CreateVariableTooltip(gmlVar);
        }
        else if (var.Context?.Type == ContextType.Enumeration)
        {
          // Enum members are shown without the path prefix.
          return CreateVariableTooltip(var, null);
        }
        else
        {
          return CreateVariableTooltip(var, prefix);
        }
      }

      // An unresolved token can still be a project macro.
      if (context != null && context.Project.Macros.ContainsKey(searchToken))
      {
        GmlMacro macro = context.Project.Macros[searchToken];
        return CreateMacroTooltip(macro);
      }
      return null;
    }

    protected override HoverRegistrationOptions CreateRegistrationOptions(HoverCapability capability, ClientCapabilities clientCapabilities)
    {
      return new HoverRegistrationOptions()
      {
        DocumentSelector = TextDocumentSelector.ForPattern("**/*.gml")
      };
    }

    /// <summary>
    /// Every tooltip is sent as Markdown markup content.
    /// </summary>
    private static Hover CreateHover(string contents)
    {
      return new Hover {
        Contents = new MarkedStringsOrMarkupContent(new MarkupContent {
          Kind = MarkupKind.Markdown,
          Value = contents
        })
      };
    }

    private Hover CreateColorConstantTooltip(string constant)
    {
      if (constant == null)
        throw new ArgumentNullException(nameof(constant));

      // Tokens shorter than six characters and the region and macro directives produce no hover. A
      // longer token such as "#a1b2c3" is echoed back verbatim.
      if (constant.Length < 6 || constant == "#endregion" || constant == "#region" || constant == "#macro")
        return null;

      return CreateHover(constant);
    }

    /// <summary>
    /// An immutable parameter record that merges spec, JsDoc and metadata information for the
    /// signature printer and the description table.
    /// </summary>
    private sealed class FunctionParameter
    {
      public string Name { get; }
      public GmlCompositeType Type { get; }
      public bool Optional { get; }
      public string Default { get; }
      public string Description { get; }

      public FunctionParameter(string name, GmlCompositeType type, bool optional, string defaultValue, string description)
      {
        this.Name = name;
        this.Type = type;
        this.Optional = optional;
        this.Default = defaultValue;
        this.Description = description;
      }
    }

    private Hover CreateFunctionTooltip(string name, IReadOnlyList<FunctionParameter> parameters, GmlCompositeType returnType, string description, bool deprecated, bool constructor, string callContext, ResourceContext context, Position cursorPos)
    {
      StringBuilder sb = new StringBuilder(128); 

      // "```feather" syntax overrides the GML highlighting
      string lineStr = PrettyPrintFunctionSignature(name, parameters, returnType, constructor);
      sb.AppendLine("```feather");
      sb.AppendLine($"{lineStr}");
      sb.AppendLine("```");

      if (deprecated)
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine("*This is deprecated, its usage is discouraged!*");
      }

      // Add constructor calling context
      if (!string.IsNullOrEmpty(callContext))
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine($"**@self** {callContext}");
      }

      // Add function description
      if (!string.IsNullOrWhiteSpace(description))
      {
        // The markdown processor does weird stuff to markup formatted
        // on multiple lines within the actual description, so we put each line in its own paragraph
        if (description.Contains('\n'))
          description = string.Join("\n\n", description.Split('\n').Select(x => x.Trim()));

        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine(description);
      }

      // Adds the per-parameter description table after the description; the table may be
      // suppressed by settings.
      AppendParameterDescriptionBlock(sb, parameters);

      // Color objects, show preview color block
      if (context != null && cursorPos != null && ColorFunctionNames.Contains(name))
      {
        var cache = new FindCallExpressionVisitor(context, cursorPos);
        // The visitor walks the whole context to find the call whose function name lies under the
        // cursor.
        context.Visit(cache);

        if (cache.ResultHexValue != null)
        {
          sb.AppendLine();
          sb.AppendLine("---");
          sb.AppendLine(cache.ResultHexValue);
        }
      }

      return CreateHover(sb.ToString());
    }

    private Hover CreateVariableTooltip(GmlVariable gmlVar, string prefix)
    {
      var sb = new StringBuilder(128); 
      // Documentation exists only when the variable's type carries a context with metadata, for
      // example a function or struct type.
      JsDoc doc = gmlVar.Type.Context?.Meta?.Documentation;
      // "```feather" syntax overrides the GML highlighting
      string typeName = PrettyTypeName(gmlVar.Type);
      // A null prefix concatenates as empty. With prefix "" and identifier "x" the header reads
      // "x: " followed by the type. If both are blank, only the type is shown.
      string varName = prefix + gmlVar.Identifier;
      if (!string.IsNullOrWhiteSpace(varName))
        typeName = varName + ": " + typeName;

      sb.AppendLine("```feather");
      sb.AppendLine($"{typeName}");
      sb.AppendLine("```");

      if (doc?.Deprecated == true)
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine("*This is deprecated, its usage is discouraged!*");
      }

      ResourceContext callContext = gmlVar.Type.Context?.CallingContext;
      if (callContext != null)
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine($"**@self** {callContext.Name}");
      }

      if (!string.IsNullOrWhiteSpace(doc?.Description))
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine($"{doc.Description}");
      }

      // Show description for struct fields
      if (gmlVar.Context != null && gmlVar.Context.Type == ContextType.Struct && LanguageSpec.Spec.TryGetStructure(gmlVar.Context.Name, out GMLSpecStructure structure))
      {
        GMLSpecStructureField field = structure.Fields.FirstOrDefault(y => y.Name == gmlVar.Identifier);
        if (field != null)
        {
          sb.AppendLine();
          sb.AppendLine("---");
          sb.AppendLine($"{field.Description}");
        }
      }

      // Show description for enum members
      if (gmlVar.Context != null && gmlVar.Context.Type == ContextType.Enumeration && LanguageSpec.Spec.TryGetEnumeration(gmlVar.Context.Name, out GMLSpecEnumeration enumeration))
      {
        GMLSpecEnumerationMember member = enumeration.Members.FirstOrDefault(y => y.Name == gmlVar.Identifier);
        if (member != null)
        {
          sb.AppendLine();
          sb.AppendLine("---");
          sb.AppendLine($"{member.Description}");
        }
      }

      return CreateHover(sb.ToString());
    }

    /// <summary>
    /// Overload for built-in variables that reads the name, type, deprecation and description
    /// straight from the spec entry.
    /// </summary>
    private Hover CreateVariableTooltip(GMLSpecVariable specVar)
    {
      StringBuilder sb = new StringBuilder(128);

      // "```feather" syntax overrides the GML highlighting
      string typeName = PrettyTypeName(specVar.Type);
      string varName = specVar.Name;
      if (!string.IsNullOrWhiteSpace(varName))
        typeName = varName + ": " + typeName;

      sb.AppendLine("```feather");
      sb.AppendLine($"{typeName}");
      sb.AppendLine("```");

      if (specVar.Deprecated)
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine("*This is deprecated, its usage is discouraged!*");
      }

      if (!string.IsNullOrWhiteSpace(specVar.Description))
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine($"{specVar.Description}");
      }

      return CreateHover(sb.ToString());
    }

    private Hover CreateConstantTooltip(GMLSpecConstant gmlConst)
    {
      // These three literal constants get no hover at all.
      switch (gmlConst.Name)
      {
        case "true":
        case "false":
        case "undefined":
          return null;
      }

      StringBuilder sb = new StringBuilder(128);

      // "```feather" syntax overrides the GML highlighting
      string typeName = PrettyTypeName(gmlConst.ToRuntimeType());

      sb.AppendLine("```feather");
      sb.AppendLine($"{typeName}");
      sb.AppendLine("```");

      // The extra blank line puts two line breaks before any following "---" section.
      sb.AppendLine();

      if (gmlConst.Deprecated)
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine("*This is deprecated, its usage is discouraged!*");
      }

      if (!string.IsNullOrWhiteSpace(gmlConst.Description))
      {
        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine($"{gmlConst.Description}");
      }

      return CreateHover(sb.ToString());
    }

    private Hover CreateMacroTooltip(GmlMacro macro)
    {
      // Reprints the macro body from its tokens and trims leading whitespace, so the hover reads
      // like the original "#macro NAME body" line.
      string macroCode = ReprintBuilder.Build(macro.BodyTokens).TrimStart();
      return CreateHover($"```gml\n#macro {macro.NameToken.Value} {macroCode}\n```");
    }

    private Hover CreateAssetTooltip(ResourceBase asset)
    {
      StringBuilder sb = new StringBuilder(128);

      // "```feather" syntax overrides the GML highlighting
      sb.AppendLine("```feather");
      // The header has the form "name: Asset.type", followed by an "@name" line.
      sb.AppendLine($"{asset.name}: Asset.{asset.resourceType}");
      sb.AppendLine("```");

      sb.AppendLine();

      sb.AppendLine($"@{asset.name}");

      return CreateHover(sb.ToString());
    }

    /// <summary>
    /// Walks a context's expressions to find the call under the cursor and, for colour constructors
    /// with literal numeric arguments, records the resulting colour.
    /// </summary>
    private class FindCallExpressionVisitor : ContextualVisitor
    {
      /// <summary>
      /// Each channel is formatted as two uppercase hex digits, so red 255, green 128 and blue 0
      /// give "#FF8000".
      /// </summary>
      public string ResultHexValue
        => result == null
          ? null
          : $"#{result.red:X2}{result.green:X2}{result.blue:X2}";

      private SolbeTec.Core.Utils.Colour result;

      private readonly Position cursorPosition;

      public FindCallExpressionVisitor(ResourceContext context, Position cursorPosition)
        : base(context)
      {
        this.cursorPosition = cursorPosition;
      }

      public override int Visit(CallExpression expression)
      {
        Token linkedToken = expression.FunctionToken;
        // Token lines are compared with the protocol line plus one. Example: a 14-character name
        // at Column 4 gives start 5 and end 19, so cursor characters 4 to 18 match. Character 18
        // sits just after the name and still counts, because end is inclusive.
        if (linkedToken.Line == cursorPosition.Line + 1)
        {
          int start = linkedToken.Column + 1;
          int end = start + linkedToken.Value.Length;
          if (cursorPosition.Character + 1 >= start && cursorPosition.Character + 1 <= end)
          {
            ParseColor(expression);
            // Returning 0 stops descent into this call once its colour has been read.
            return 0;
          }
        }
        return base.Visit(expression);
      }

      public override int Visit(BlockExpression expression)
      {
        Token token = expression.StartToken ?? expression.EndToken;
        // Blocks that start after the cursor line are skipped, which prunes the traversal. The end
        // token is used when there is no start token.
        if (token != null && token.Line > cursorPosition.Line + 1)
          return 0;

        return base.Visit(expression);
      }

      private void ParseColor(CallExpression expression)
      {
        var args = expression.Arguments;
        if (args == null)
          return;

        switch (expression.Function)
        {
          case "make_colour_rgb":
          case "make_color_rgb":
            // Only literal number arguments are read. Any other expression, or fewer than three
            // arguments, leaves the result unset.
            if (args.ElementAtOrDefault(0) is NumberExpression val1
                && args.ElementAtOrDefault(1) is NumberExpression val2
                && args.ElementAtOrDefault(2) is NumberExpression val3)
            {
              // Argument values are truncated to int, and alpha is always 255.
              result = new SolbeTec.Core.Utils.Colour((int)val1.Value, (int)val2.Value, (int)val3.Value, 255);
            }
            break;
          case "make_colour_hsv":
          case "make_color_hsv":
            if (args.ElementAtOrDefault(0) is NumberExpression hue
                && args.ElementAtOrDefault(1) is NumberExpression sat
                && args.ElementAtOrDefault(2) is NumberExpression val)
            {
              // Each argument is scaled from a 0–255 range: hue to degrees, saturation and value
              // to 0–1. For example, hue 128 becomes about 180.7 degrees, and saturation 255
              // becomes 1.
              SolbeTec.Core.Utils.Colour col = ColourHelper.HsvToRgb((float)(hue.Value * (360 / 255d)), (float)(sat.Value / 255d), (float)(val.Value / 255d));
              result = new SolbeTec.Core.Utils.Colour(col.red, col.green, col.blue, 255);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Static and shared by every call. Its depth sets the indentation width. Struct contexts
    /// pushed here let PrettyTypeStruct detect a struct that contains itself, and null entries only
    /// add indentation for function parameters.
    /// </summary>
    private static readonly Stack<ResourceContext> PrettyPrintStack = new Stack<ResourceContext>();

    /// <summary>
    /// Holds the function names currently being printed, so a signature that refers back to itself
    /// prints "..." instead of recursing.
    /// </summary>
    private static readonly Stack<string> PrettyPrintFunctionStack = new Stack<string>();

    /// <summary>
    /// Starts a new line indented by two spaces per stack entry, so a depth of 2 gives four spaces.
    /// </summary>
    private static void PrettyPrintWriteNewLine(StringBuilder sb)
    {
      sb.AppendLine();
      sb.Append(new string(' ', PrettyPrintStack.Count * 2));
    }

    private void AppendParameterDescriptionBlock(StringBuilder sb, IReadOnlyList<FunctionParameter> parameters)
    {
      // The table is skipped when compact tooltips are enabled, and also when no parameter has a
      // description.
      if (FeatherRuntime.Settings.CompactTooltips)
        return;

      var withDescriptions = parameters.Where(param => !string.IsNullOrWhiteSpace(param.Description)).ToList();
      if (withDescriptions.Count == 0)
        return;

      if (sb.Length > 0)
      {
        sb.AppendLine();
        sb.AppendLine("---");
      }

      // Writes a two-column Markdown table with empty headers, one row per described parameter,
      // with the name in code formatting.
      sb.AppendLine("| | |");
      sb.AppendLine("|-|-|");
      foreach (FunctionParameter param in withDescriptions)
        sb.AppendLine($"|`{param.Name}`|{param.Description}|");

      sb.AppendLine();
    }

    private static string PrettyPrintFunctionSignature(string name, IReadOnlyList<FunctionParameter> parameters, GmlCompositeType returnType, bool constructor = false)
    {
      // Guards against recursion, for example a parameter whose type is the same function being
      // printed.
      if (PrettyPrintFunctionStack.Contains(name))
        return "...";

      var sb = new StringBuilder(80);

      if (string.IsNullOrWhiteSpace(name))
      {
        sb.Append("Function");
      }
      else
      {
        // Keeps only the part after the last '$', so "a$b" prints as "b".
        int dollarIdx = name.LastIndexOf('$');
        if (dollarIdx != -1)
        {
          dollarIdx += 1;
          name = name.Substring(dollarIdx, name.Length - dollarIdx);
        }

        sb.Append("function ");
        sb.Append(name);
      }

      sb.Append('(');

      PrettyPrintFunctionStack.Push(name);
      PrettyPrintStack.Push(null);

      var isVertical = false;

      // Build up strings for each parameter so we can estimate the total width and 
      // determine if the content needs to be put on a vertical line
      var paramStrings = new string[parameters.Count];
      // The budget starts at the name length and grows with each parameter while it is below 75.
      // Example: a 10-character name with parameters of 40 and 30 characters reaches 80, so a
      // third parameter switches the whole list, earlier parameters included, to vertical layout.
      var totalStringBudget = name?.Length ?? 0;
      var tempStringBuilder = new StringBuilder(128);

      for (var i = 0; i < parameters.Count; i++)
      {
        tempStringBuilder.Clear();

        FunctionParameter param = parameters[i];
        var argName = param.Name;
        if (string.IsNullOrWhiteSpace(argName))
          argName = $"argument{i}";

        if (param.Optional)
          tempStringBuilder.Append('[');

        tempStringBuilder.Append(argName);
        tempStringBuilder.Append(": ");
        // Union types are joined with " OR ", and each member is expanded through PrettyTypeName.
        tempStringBuilder.Append(string.Join(" OR ", param.Type.Types.Select(x => PrettyTypeName(x))));

        if (!string.IsNullOrWhiteSpace(param.Default))
        {
          tempStringBuilder.Append(" = ");
          tempStringBuilder.Append(param.Default);
        }

        if (param.Optional)
          tempStringBuilder.Append(']');

        var paramString = tempStringBuilder.ToString();
        if (totalStringBudget < 75)
          totalStringBudget += paramString.Length;
        else
          isVertical = true;

        if (!isVertical)
        {
          // A parameter whose printed type spans several lines, such as an expanded struct, forces
          // vertical layout.
          if (paramString.Contains('\n') || paramString.Contains('\r'))
            isVertical = true;
        }

        paramStrings[i] = paramString;
      }

      for (var i = 0; i < paramStrings.Length; i++)
      {
        if (isVertical)
          PrettyPrintWriteNewLine(sb);

        sb.Append(paramStrings[i]);

        if (i < paramStrings.Length - 1)
          sb.Append(", ");
      }

      // Popped before the closing parenthesis, so the final newline uses the outer indentation.
      PrettyPrintStack.Pop();

      if (isVertical)
        PrettyPrintWriteNewLine(sb);

      sb.Append(')');

      // Constructors show " constructor" in place of a return type.
      if (constructor)
      {
        sb.Append(" constructor");
      }
      else
      {
        sb.Append(" -> ");
        sb.Append(string.Join(" OR ", returnType.Types.Select(x => PrettyTypeName(x))));
      }

      PrettyPrintFunctionStack.Pop();

      return sb.ToString();
    }

    private static void PrettyTypeEnum(StringBuilder sb, ResourceContext context)
    {
      var enumMembers = context.Meta.InstanceVariables.Values;
      var maxLineLength = 75;
      // lineLength starts at the maximum so that the first member always begins on a fresh
      // indented line. Members then wrap once a line would reach 75 characters, and each member,
      // including the last, is followed by ", ".
      var lineLength = maxLineLength;
      sb.Append("Enum {");
      if (enumMembers.Count > 0)
      {
        PrettyPrintStack.Push(context);
        foreach (GmlVariable member in enumMembers)
        {
          if (lineLength + member.Identifier.Length >= maxLineLength)
          {
            PrettyPrintWriteNewLine(sb);
            lineLength = 0;
          }

          sb.Append(member.Identifier);
          sb.Append(", ");
          lineLength += member.Identifier.Length + 2;
        }
        PrettyPrintStack.Pop();
        PrettyPrintWriteNewLine(sb);
      }
      else
      {
        sb.Append(' ');
      }
      sb.Append('}');
    }

    private static void PrettyTypeStruct(StringBuilder sb, ResourceContext context)
    {
      // A struct already being printed further up the stack is shown as "..." to break the cycle.
      if (PrettyPrintStack.Contains(context))
      {
        sb.Append("...");
        return;
      }

      var maxVars = FeatherRuntime.Settings.MaxStructFieldCount;
      // The global struct is printed with every field omitted. A negative setting means no limit.
      if (context == FeatherRuntime.Project.Global)
        maxVars = 0;

      var structVars = context.Meta.InstanceVariables.Values;
      var count = structVars.Count;
      if (maxVars < 0)
        maxVars = count;

      sb.Append("Struct {");
      if (count > 0)
      {
        bool isWideTooltip = false;
        PrettyPrintStack.Push(context);
        var limit = 0;
        foreach (GmlVariable variable in structVars)
        {
          if (limit >= maxVars)
          {
            if (limit == 0)
              isWideTooltip = true;
            if (isWideTooltip)
              sb.Append(' ');
            else
              PrettyPrintWriteNewLine(sb);
            sb.Append("/* ");
            sb.Append(count - maxVars);
            sb.Append(" field(s) omitted */");
            break;
          }

          PrettyPrintWriteNewLine(sb);
          sb.Append(variable.Identifier);
          sb.Append(": ");
          sb.Append(PrettyTypeName(variable.Type));
          sb.Append(',');
          limit++;
        }
        PrettyPrintStack.Pop();

        if (isWideTooltip)
          sb.Append(' ');
        else
          PrettyPrintWriteNewLine(sb);
      }
      else
      {
        sb.Append(' ');
      }
      sb.Append('}');
    }

    private static readonly HashSet<string> ColorFunctionNames = new HashSet<string>(new []
    {
      "make_colour_rgb",
      "make_color_rgb",
      "make_color_hsv",
      "make_colour_hsv",
      "merge_colour",
      "merge_color"
    });

    /// <summary>
    /// Expands instances with a context into enum or struct listings and context-bearing functions
    /// into signatures. Other types print through their own string form. Because name defaults to
    /// null, expanded function types print as "Function(...)".
    /// </summary>
    private static string PrettyTypeName(GmlType type, string name = null)
    {
      if (type == null)
        return null;

      var sb = new StringBuilder(128);

      if (type.Type == eGmlType.Instance && type.Specifier == null && type.Context != null)
      {
        if (type.Context.Type == ContextType.Enumeration)
          PrettyTypeEnum(sb, type.Context);
        else
          PrettyTypeStruct(sb, type.Context);
      }
      else if (type.Type == eGmlType.Function && type.Specifier == null && type.Context != null)
      {
        ContextMetadata meta = type.Context.Meta;

        var parameters = new List<FunctionParameter>(meta.Parameters.Count);

        var returnType = meta.Documentation.ReturnType.Type;
        // Uses the same return-type rule as Handle: the documented type is used unless it is null
        // or has exactly one entry.
        if (returnType == null || returnType.Count == 1)
          returnType = meta.ReturnType;

        var isConstructor = meta.IsConstructor;

        for (var i = 0; i < meta.Parameters.Count; i++)
        {
          ContextMetadata.NamedParameter param = meta.Parameters[i];
          if (i < meta.Documentation.Parameters.Count)
          {
            JsDocType docParam = meta.Documentation.Parameters[i];
            // Documented parameters use the display name and the documented default and
            // description. Undocumented ones fall back to the plain name.
            parameters.Add(new FunctionParameter(param.DisplayName, param.Type, param.IsOptional || docParam.IsOptional, docParam.Default, docParam.Description));
          }
          else
          {
            parameters.Add(new FunctionParameter(param.Name, param.Type, param.IsOptional, null, null));
          }
        }

        sb.Append(PrettyPrintFunctionSignature(name, parameters, returnType, isConstructor));
      }
      else
      {
        sb.Append(type);
      }

      return sb.ToString();
    }
  }
}
