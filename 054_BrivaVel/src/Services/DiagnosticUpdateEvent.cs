/*
 * Pairs a document Uri with the diagnostics list reported for it.
 */
using System;
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;

namespace BrivaVel.Services;

#region Events

public record struct DiagnosticUpdateEvent(Uri Uri, List<Diagnostic> Diagnostics) {
    /// <summary>
    /// Redeclaring the positional members with setters makes both of them mutable after
    /// construction.
    /// </summary>
    public Uri Uri { get; set; } = Uri;
    public List<Diagnostic> Diagnostics { get; set; } = Diagnostics;
}
#endregion
