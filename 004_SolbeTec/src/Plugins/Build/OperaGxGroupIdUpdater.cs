/*
 * Checks a group id against the groups returned by the finder and reports whether it is valid
 * together with the id to use. A non-empty id must match a fetched group. An empty or null id is
 * replaced by the first group's id, or by an empty string when no groups came back.
 */
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
    public sealed class OperaGxGroupIdUpdater
    {
        private readonly IOperaAuthorizedModule outputTextProvider;
        private readonly IOperaGxGroupsFinder groupsFinder;


        public OperaGxGroupIdUpdater(IOperaAuthorizedModule outputTextProvider, IOperaGxGroupsFinder groupsFinder)
        {
            this.outputTextProvider = outputTextProvider;
            this.groupsFinder = groupsFinder;
        }

        public (bool validationSuccessfull, string groupId) UpdateGroupId(string groupId)
        {
            var allGroups = groupsFinder.GXC_GetGroups();
            bool groupIdIsEmpty = string.IsNullOrEmpty(groupId);
            if (!groupIdIsEmpty)
            {
                // For example, with groups A and B, id "C" yields (false, null), while id ""
                // yields (true, "A").
                if (!allGroups.Any(group => group.id == groupId))
                {
                    return (false, null);
                }
            }

            if (groupIdIsEmpty)
            {
                groupId = GetDefaultGroupId(allGroups);
            }

            return (true, groupId);
        }




        string GetDefaultGroupId(System.Collections.Generic.List<OperaGxIdNamePair> allGroups)
        {
            // The assignment message is output before the choice is made, so it appears even when
            // the list is empty and the result is "".
            outputTextProvider.Output("operagx_assigning_default_group");
            return allGroups.FirstOrDefault()?.id ?? "";
        }
    }
}
