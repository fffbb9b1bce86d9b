/*
 * Property views of option sets: IGXOptionAccessor exposes OperaGX URLs, names, ids and versions,
 * and IRedditOptionAccessor only a game name. Throw_Change notifies listeners after edits, as
 * UpdateModFromDataStrategy does once all fields are set.
 */
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    public interface IGXOptionAccessor
    {
        string editUrl { get; set; }
        string internalShareUrl { get; set; }
        string publicShareUrl { get; set; }
        string game_name { get; set; }
        string team_name { get; set; }
        string team_id { get; set; }
        string guid { get; set; }
        BuildVersion version { get; set; }
        BuildVersion next_version { get; set; }

        void Throw_Change();
    }

    public interface IRedditOptionAccessor
    {
        string game_name { get; set; }

        void Throw_Change();
    }
}
