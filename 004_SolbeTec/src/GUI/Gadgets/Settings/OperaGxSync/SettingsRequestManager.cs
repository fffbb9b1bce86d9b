/*
 * Base class for one background round trip to the OperaGX server behind a settings screen.
 * RequestDataFromGxc marks a sync as running, may save options first, starts GetData on a task and
 * then polls on every post-layout pass. GetData authorizes, by reauthorising or by fetching a
 * token, with DoRequestData as the callback, and DoRequestData runs the subclass's MakeRequest and
 * its success or failure hook. Once syncIsOn drops to false, the poll applies the data on the UI
 * pass, raises DataApplied and unregisters itself. Events report each stage to listeners.
 */
using System.Threading.Tasks;
using SolbeTec.GUI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Plugins.Build;
using System;
using System.Threading;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public enum RequestResult
    {
        Ok,
        Failed,
    }

    public abstract class SettingsRequestManager
    {
        /// <summary>
        /// Stays true until the post-layout step has applied the data, while the private syncIsOn
        /// clears as soon as the background work ends; TryApplyDataFromGxc waits on that gap.
        /// </summary>
        public bool SettingsSyncIsOn { get; private set; } = false;

        public RequestResult Result { get; protected set; }

        public IOptionsSaver OptionsSaver => context.OptionsSaver;

        public CancellationTokenSource CancelToken => context.CancelToken;

        protected readonly IOperaGxSettingsContext context;

        protected OperaAuthorization operaAuthorization { get; private set; }

        private GUI.Window Window => context.Window;

        public WeakEventStruct<Action> SynchronizationStarted = new WeakEventStruct<Action>();
        public WeakEventStruct<Action> SettingsDataReceivedFromServer = new WeakEventStruct<Action>();
        public WeakEventStruct<Action> DataApplied = new WeakEventStruct<Action>();
        public WeakEventStruct<Action> LoginStarted = new WeakEventStruct<Action>();
        public WeakEventStruct<Action> WindowClosedDuringRequest = new WeakEventStruct<Action>();
        public WeakEventStruct<IncorrectDataEvent> IncorrectDataReceived = new WeakEventStruct<IncorrectDataEvent>();
        public WeakEventStruct<Action> CreationCancelled = new WeakEventStruct<Action>();

        /// <summary>
        /// Authorization task of the current run; the window-close handler checks it to decide
        /// whether to cancel.
        /// </summary>
        private Task<bool> CurrentTask;

        private bool syncIsOn;
        /// <summary>
        /// Set when authorization returns false, so the apply step is skipped for that run.
        /// </summary>
        private bool authCancelled = false;
        private SystemWeakEventRegistration<PostLayoutEvent> m_registration_TryApplyDataFromGxc;


        public SettingsRequestManager(OperaAuthorization operaAuthorization, IOperaGxSettingsContext context)
        {
            this.operaAuthorization = operaAuthorization;
            this.context = context;
        }

        public void RequestDataFromGxc(bool saveBeforeRequest)
        {
            if (syncIsOn) return;

            // Stays Failed unless DoRequestData succeeds, so a cancelled or failed run reports
            // Failed.
            Result = RequestResult.Failed;
            syncIsOn = true;
            SettingsSyncIsOn = true;

            if (saveBeforeRequest)
                OptionsSaver?.ForceSave("");
            
            SetupBeforeSynchronization();
            SynchronizationStarted.Throw();

            // GetData is async void, so the started task finishes at its first await; completion
            // is signalled only through syncIsOn.
            Task.Factory.StartNew(GetData);
            // The registration is kept so TryApplyDataFromGxc can remove itself after one apply.
            m_registration_TryApplyDataFromGxc = WindowManager.OnPostLayout.DoEveryTime(TryApplyDataFromGxc);
        }

        private void TryApplyDataFromGxc()
        {
            // Runs on each layout pass and returns until the background work clears syncIsOn.
            if (syncIsOn) return;

            SettingsDataReceivedFromServer.Throw();

            // After failed or cancelled authorization nothing is applied, but SettingsSyncIsOn
            // still resets and DataApplied still fires so listeners can finish.
            if (!authCancelled)
            {
                ApplyDataFromGxcInMainThread();
            }

            SettingsSyncIsOn = false;

            DataApplied.Throw();

            m_registration_TryApplyDataFromGxc?.Remove();
        }

        protected abstract bool MakeRequest();
        protected abstract void SetupBeforeSynchronization();
        protected abstract void OnRequestNotSucceeded();
        protected abstract void OnRequestSucceeded();
        protected abstract void ApplyDataFromGxcInMainThread();

        private async void GetData()
        {
            // Reset for each run so a previous failed run does not skip applying this one.
            authCancelled = false;

            operaAuthorization.TryTakeTokensFromIDECurrentUser();
            operaAuthorization.GetNonce();

            // A fresh source for each run, since the close handler may have cancelled the previous
            // one.
            context.GenerateNewCancelToken();

            if (Window != null)
            {
                // Cancels only while the authorization task is still running; a handler is added
                // on each run.
                Window.OnCloseBegin.DoEveryTime(() =>
                {
                    if (CurrentTask != null && !CurrentTask.IsCompleted)
                    {
                        CancelToken.Cancel();
                        WindowClosedDuringRequest.Throw();
                    }
                });
            }

            LoginStarted.Throw();

            // Both paths take DoRequestData as the action to run once authorized; a false result
            // from the task is treated as cancelled authorization.
            if (operaAuthorization.AlreadyAuthorized)
            {
                CurrentTask = operaAuthorization.OAUTH2_Reauthorise_Act(DoRequestData);
            }
            else
            {
                CurrentTask = operaAuthorization.OAUTH2_GetToken_ASync_Act(DoRequestData);
            }

            // syncIsOn is cleared here as well, since DoRequestData may never have run;
            // authCancelled then stops the apply step.
            if (!await CurrentTask)
            {
                authCancelled = true;
                syncIsOn = false;
            }
        }

        private bool DoRequestData()
        {
            bool result = false;

            // Cancellation is checked before and after MakeRequest, so a window closed mid-request
            // skips the success hook and leaves Result at Failed.
            if (operaAuthorization.AlreadyAuthorized && !CancelToken.IsCancellationRequested)
            {
                if (!MakeRequest())
                {
                    OnRequestNotSucceeded();

                    syncIsOn = false;

                    return false;
                }

                if (!CancelToken.IsCancellationRequested)
                {
                    OnRequestSucceeded();

                    Result = RequestResult.Ok;
                    result = true;
                }
            }

            // Every path ends with syncIsOn false, which releases the post-layout poll.
            syncIsOn = false;

            return result;
        }

        /// <summary>
        /// Listeners receive a localization key and its arguments; UserDataRequestManager passes
        /// null for both.
        /// </summary>
        public delegate void IncorrectDataEvent(string _locMsg, string[] _locArgs);
    }
}
