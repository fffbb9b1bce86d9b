/*
 * Window plus ForceSave, which RequestDataFromGxc calls with an empty string.
 */
namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync {
    public interface IOptionsSaver {
        Window Window { get; }

        void ForceSave(string _value);
    }
}
