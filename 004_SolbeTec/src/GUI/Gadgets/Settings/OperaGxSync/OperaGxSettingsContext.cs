/*
 * Holds mutable state shared among one mediator's collaborators. CancelToken stays null until
 * GenerateNewCancelToken runs, and each call replaces it without cancelling the previous one.
 */
using System.Threading;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class OperaGxSettingsContext : IOperaGxSettingsContext
    {
        public IGXOptionAccessor Adapter { get; set; }

        public Window Window { get; set; }

        public CancellationTokenSource CancelToken { get; private set; }

        public IOptionsSaver OptionsSaver { get; set; }

        public void GenerateNewCancelToken()
        {
            CancelToken = new CancellationTokenSource();
        }
    }
}
