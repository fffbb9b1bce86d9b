/*
 * Applies a parsed game-data dictionary to options, as UpdateModFromDataStrategy does.
 */
using System.Collections.Generic;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public interface IOptionsUpdatingStrategy
    {
        void UpdateOptions(Dictionary<string,object> _gameData);
    }
}
