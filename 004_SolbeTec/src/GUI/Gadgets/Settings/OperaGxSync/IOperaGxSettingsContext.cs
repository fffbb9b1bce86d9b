/*
 * Supplies the sync code with the option accessor, window, options saver and a cancellation
 * source, which SettingsRequestManager renews through GenerateNewCancelToken before each request.
 */
using System.Threading;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public interface IOperaGxSettingsContext
    {
        IGXOptionAccessor Adapter { get; }
        
        Window Window { get; }

        CancellationTokenSource CancelToken { get; }

        IOptionsSaver OptionsSaver { get; }

        void GenerateNewCancelToken();
    }
}
