/*
 * IOperaAuthorizedModule gives authorized code a window, a cancellation source and formatted
 * output, and IOperaPackageProgram adds a settable edit URL.
 */
using System;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using System.Threading;

namespace SolbeTec.Plugins.Build
{
    public interface IOperaAuthorizedModule
    {
        Window WindowOperaGx { get; }
        CancellationTokenSource CancelTokenOperaGx { get; }

        void Output(String _format, params object[] _parameters);
    }

    public interface IOperaPackageProgram : IOperaAuthorizedModule
    {
        String EditUrlOperaGx { get; set; }
    }
}
