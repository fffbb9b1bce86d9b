using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    // The portal's games/mods and groups as the settings page offers them (no file declares these classes; written
    // from their callers): the lists come from the portal (UserDataRequestManager), the current item from the
    // project's publishing options.

    /// <summary>What coordinates the gadgets of a settings layout as they are made.</summary>
    public interface ILayoutMediator
    {
        void Add(GUIBase gui, Preference pref);
        void InitializeGadgets();
    }

    /// <summary>The games (or mods) of the user on the portal, and the one the project publishes as.</summary>
    public abstract class GxEntityInformationManager : IdAndNameInformationManager
    {
        protected abstract string CurrentId { get; }
        protected abstract string CurrentName { get; }

        public override ISelectionItem CurrentItemInGameOptions => new GroupSelectionItem(CurrentName, CurrentId) { ShowGuid = true };

        public override IReadOnlyList<ISelectionItem> GetItems() => items;

        public void SetGroups(List<OperaGxIdNamePair> _entities)
        {
            items = ToSelectionItems(_entities);
        }

        protected override ISelectionItem ToSelectionItem(OperaGxIdNamePair data) => new GroupSelectionItem(data.name, data.id) { ShowGuid = true };
    }

    /// <summary>The groups (teams) of the user on the portal, and the one the project publishes under.</summary>
    public abstract class GroupsInforamitonManager : IdAndNameInformationManager
    {
        protected abstract string CurrentId { get; }
        protected abstract string CurrentName { get; }

        public override ISelectionItem CurrentItemInGameOptions => new GroupSelectionItem(CurrentName, CurrentId);

        /// <summary>The project's group is not among the user's groups on the portal.</summary>
        public bool SelectedItemIsNotFoundOnGxc => items.Count > 0 && !string.IsNullOrEmpty(CurrentId) && !CurrentItemIsInList();

        public override IReadOnlyList<ISelectionItem> GetItems() => items;

        public void SetItems(List<OperaGxIdNamePair> _groups)
        {
            items = ToSelectionItems(_groups);
        }

        protected override ISelectionItem ToSelectionItem(OperaGxIdNamePair data) => new GroupSelectionItem(data.name, data.id);
    }

    public sealed class OperaGxGamesInformationManager : GxEntityInformationManager
    {
        public static OperaGxGamesInformationManager Instance { get; } = new OperaGxGamesInformationManager();
        protected override string CurrentId => GetOptions()?.option_operagx_guid;
        protected override string CurrentName => GetOptions()?.option_operagx_game_name;
    }

    public sealed class OperaGxModsInformationManager : GxEntityInformationManager
    {
        public static OperaGxModsInformationManager Instance { get; } = new OperaGxModsInformationManager();
        protected override string CurrentId => GetOptions()?.option_operagx_mod_guid;
        protected override string CurrentName => GetOptions()?.option_operagx_mod_game_name;
    }

    public sealed class OperaGxGameGroupsInformationManager : GroupsInforamitonManager
    {
        public static OperaGxGameGroupsInformationManager Instance { get; } = new OperaGxGameGroupsInformationManager();
        protected override string CurrentId => GetOptions()?.option_operagx_team_id;
        protected override string CurrentName => GetOptions()?.option_operagx_team_name;
    }

    public sealed class OperaGxModGroupsInformationManager : GroupsInforamitonManager
    {
        public static OperaGxModGroupsInformationManager Instance { get; } = new OperaGxModGroupsInformationManager();
        protected override string CurrentId => GetOptions()?.option_operagx_mod_team_id;
        protected override string CurrentName => GetOptions()?.option_operagx_mod_team_name;
    }

    /// <summary>
    /// Keeps the version and the next version of the publishing options in step: a synchronisation takes the
    /// portal's version; the next version is then one build above it (or what the user had typed for a new game).
    /// </summary>
    public sealed class BuildVersionsSynchronizer
    {
        private readonly OperaGxSettingsContext m_context;
        private BuildVersion m_nextVersionBefore;

        /// <summary>A new game takes the next version the user typed instead of one above the portal's.</summary>
        public bool UseUserNextVersionForNewGame { get; set; }

        public BuildVersionsSynchronizer(OperaGxSettingsContext _context)
        {
            m_context = _context;
        }

        public void RememberStateBeforeSynchronization()
        {
            m_nextVersionBefore = m_context.Adapter?.next_version;
        }

        public void UpdateVersion()
        {
            IGXOptionAccessor adapter = m_context.Adapter;
            if (adapter?.version == null)
                return;
            BuildVersion version = adapter.version;
            if (UseUserNextVersionForNewGame && m_nextVersionBefore != null)
            {
                adapter.next_version = m_nextVersionBefore;
                return;
            }
            var next = new BuildVersion(version.ToString(), version.Parts);
            if (next.Parts == 3)
                next.build++;
            else
                next.revision++;
            adapter.next_version = next;
        }
    }

    /// <summary>The version field of the publishing options: a text box holding the version.</summary>
    public class BuildVersionGadget : TextBox
    {
    }

    /// <summary>A link of the publishing options (edit page, share links): its button opens the address.</summary>
    public class URLButonGadget : StackPanel
    {
        public Button button { get; } = new Button("url_button");

        public URLButonGadget()
        {
            AddGadget(button);
        }
    }
}
