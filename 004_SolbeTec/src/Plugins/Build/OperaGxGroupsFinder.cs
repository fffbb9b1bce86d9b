/*
 * Fetches the account's groups with an authorised GET on "gms/groups" against the server named by
 * the gxc_server macro. It reads the "data" array from the JSON reply and turns each dictionary
 * entry into an id/name pair. Entries that are not dictionaries are dropped. An empty result or
 * any exception outputs an error message and writes a log line, and the call still returns a list
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.Plugins.Build
{
    public sealed class OperaGxGroupsFinder : IOperaGxGroupsFinder
    {
        private readonly IOperaAuthorizedModule outputTextProvider;
        private readonly OperaAuthorization operaAuth;


        public OperaGxGroupsFinder(OperaAuthorization _operaAuth)
        {
            outputTextProvider = _operaAuth.outputTextProvider;
            operaAuth = _operaAuth;
        }

        public List<OperaGxIdNamePair> GXC_GetGroups()
        {
            var retVal = new List<OperaGxIdNamePair>();
          
            try
            {
                string gxc_server = MacroExpansion.Expand("${gxc_server}");
                // The reply is treated as a JSON object whose groups sit under "data".
                var allGroupsDictionary = JsonHelper.DeserializeObject(operaAuth.Get(gxc_server, "gms/groups"));
                

                if (allGroupsDictionary.TryGetValue("data", out var gamesObject))
                {
                    if (gamesObject is System.Collections.ArrayList allGroups)
                    {
                        // ToGroupData returns null for entries that are not dictionaries, and the
                        // Where clause removes those nulls.
                        retVal = allGroups.ToArray()
                            .Select(ToGroupData)
                            .Where(data => data != null).ToList();
                    }
                }
                // Zero covers a missing "data" key, a "data" value that is not an array, and an
                // array with no usable entries.
                if (retVal.Count == 0)
                {
                    outputTextProvider.Output("Error on getting a list of groups {0}.", "opera_sync_zero_groups");
                    Log.WriteLine(eLog.Info, "Error on getting a list of groups {0}.", "opera_sync_zero_groups");
                }

                return retVal;
            }
            catch (System.Exception e)
            {
                // On an exception the caller gets whatever list was built, which is empty when the
                // failure came before the conversion.
                outputTextProvider.Output("Error on getting a list of groups {0}.", "Unknown Error - see log for details");
                Log.WriteLine(eLog.Info, "Exception (Get Groups) : {0}", e);
                return retVal;
            }
        }

        private OperaGxIdNamePair ToGroupData(object deserializedObject)
        {
            var group = deserializedObject as Dictionary<string, object>;
            if (group != null)
            {
                var groupId = JsonHelper.ReadField<string>(group, "groupId");
                var groupName = JsonHelper.ReadField<string>(group, "name");
                return new OperaGxIdNamePair(groupId, groupName);
            }

            return null;
        }
    }
}
