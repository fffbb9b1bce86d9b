/*
 * Defines a record that holds a token's position, its length, an optional type and its modifiers,
 * plus extra token types and modifiers built from plain names.
 */
using System;
using BrivaVel.Services;
using Microsoft.Extensions.DependencyInjection;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;

namespace BrivaVel.Handlers;

/// <summary>
/// Type is nullable, so a token can have modifiers and no type.
/// </summary>
internal record TokenInfo(int Line, int Column, int Length, SemanticTokenType? Type, SemanticTokenModifier[] Modifiers);

internal static class GmlSemanticTokenType {
  /// <summary>
  /// Only the name string given to the constructor identifies this value.
  /// </summary>
  public static SemanticTokenType Constant { get; } = new("constant");
}

internal static class GmlSemanticTokenModifier {
  public static SemanticTokenModifier Global { get; } = new("global");
  public static SemanticTokenModifier Unset { get; } = new("unset");
}
