/*
 * Combines a group finder and a group ID updater built over one OperaAuthorization, so callers
 * list groups and change the group ID through a single object; the updater shares the finder and
 * the authorization's output module.
 */
using System.Collections.Generic;

namespace SolbeTec.Plugins.Build
{
    public sealed class OperaGroupsManagerFacade
    {
        private readonly IOperaGxGroupsFinder groupsFinder;
        private readonly OperaGxGroupIdUpdater groupIdUpdater;
    
        public OperaGroupsManagerFacade(OperaAuthorization _operaAuth)
        {
            groupsFinder = new OperaGxGroupsFinder(_operaAuth); 
            groupIdUpdater = new OperaGxGroupIdUpdater(_operaAuth.outputTextProvider, groupsFinder);
        }

        public List<OperaGxIdNamePair> GXC_GetGroups()
        {
            return groupsFinder.GXC_GetGroups();
        }

        public (bool Success,string Response) UpdateGroupId(string groupId)
        {
            return groupIdUpdater.UpdateGroupId(groupId);
        }
    }
}
