/*
 * Finds the username of the signed-in account and reports it through three events.
 * RequestProfileInfo returns at once when nothing listens to OnSetOperaUserName or a request is
 * already running. Otherwise it reports signed out, reuses the cached username, or fetches the
 * profile on a background task. Any change of authorization tokens clears the cached name and
 * requests again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Plugins.Build;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class ProfileRequestManager
    {
        public WeakEventStruct<SetOperaUsernameDelegate> OnSetOperaUserName = new WeakEventStruct<SetOperaUsernameDelegate>();
        public WeakEventStruct<Action> OnBeginCheckingCredentials = new WeakEventStruct<Action>();
        public WeakEventStruct<Action> OnProfileError = new WeakEventStruct<Action>();

        /// <summary>
        /// Cached username; null or empty means the next request goes to the server.
        /// </summary>
        private string m_username;
        /// <summary>
        /// Blocks overlapping requests; every exit path clears it, the last one at the end of the
        /// background task.
        /// </summary>
        private bool requestIsRunning;
        private OperaAuthorization operaAuth;

        public ProfileRequestManager(OperaAuthorization operaAuth)
        {
            this.operaAuth = operaAuth;
            // Clearing the cache first forces the following request to fetch the name for the new
            // tokens.
            operaAuth.TokensChanged.DoEveryTime(() => { m_username = null; RequestProfileInfo(); });
        }

        public void RequestProfileInfo()
        {
            // With no listeners the result would go unseen, so no work or network call is made.
            if (!OnSetOperaUserName.HasListeners)
                return;
            
            if (requestIsRunning)
                return;
            requestIsRunning = true;
            operaAuth.TryTakeTokensFromIDECurrentUser();

            if (!operaAuth.UserIsLogged())
            {
                OnSetOperaUserName.Throw(false, null);
                requestIsRunning = false;
                return;
            }

            // A cached name is reported synchronously, with no network call.
            if (!string.IsNullOrEmpty(m_username))
            {
                OnSetOperaUserName.Throw(true, m_username);
                requestIsRunning = false;
                return;
            }

            OnBeginCheckingCredentials.Throw();
            // The events below are raised on the worker thread, so handlers that touch the UI must
            // defer their work.
            Task.Run(() =>
            {
                m_username = RequestUsername();
                if (string.IsNullOrEmpty(m_username))
                {
                    OnProfileError.Throw();
                }
                else
                {
                    OnSetOperaUserName.Throw(true, m_username);
                }

                requestIsRunning = false;
            });
        }

        private string RequestUsername()
        {
            try
            {
                var gxcUrl = MacroExpansion.Expand("${gxc_server}");
                var profileInfo = JsonHelper.DeserializeObject(operaAuth.Get(gxcUrl, "gms/profile"));
                var data = JsonHelper.ReadField<Dictionary<string, object>>(profileInfo, "data");
                // A missing data object or username field both yield "", which the caller reports
                // as a profile error; for example {"data":{}} gives "".
                return (data != null ? JsonHelper.ReadField<string>(data, "username") : null) ?? "";
            }
            catch (Exception e)
            {
                // Any failure, deserialization included, is written to the console and the log and
                // mapped to "", which raises OnProfileError.
                var message = $"Exception during receiving the profile information: {e}";
                StudioConsole.WriteLine(eOutputStream.Error, message);
                Log.WriteLine(eLog.Error, message);
                return "";
            }
        }

        public delegate void SetOperaUsernameDelegate(bool _isSignedIn, string _userName);
    }
}
