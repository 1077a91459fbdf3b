/*
 * Loads the users of the connection's selected team project on a separate thread and passes them
 * to a callback the caller supplies.
 */
using SmartOffice.TFSLibrary;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class TfsBusinessLogic : EVLENO.BaseBusinessLogic.BaseBusinessLogic
    {
        public TfsBusinessLogic(IWordApplication wordApplication, ConnectionInfo currentConnection)
            : base(wordApplication)
        {
            _currrentConnection = currentConnection;
        }

        public void LoadProjectUsers(Action<List<UserIdentity>> callbackAction)
        {
            // The callback is stored before any check, so a later call replaces the one that a
            // running load will invoke.
            _userLoadedActionAction = callbackAction;
            try
            {
                if (_currrentConnection == null)
                    return;
                // A new thread is made only when none exists or the last one has finished; a call
                // during a running load calls Start on that live thread, which throws
                // ThreadStateException and is logged below.
                if (_projectUserThread == null || !_projectUserThread.IsAlive)
                    _projectUserThread = new Thread(LoadUsers);
                _projectUserThread.Start();
            }
            catch (Exception exception)
            {
                EVLENO.Utility.LoggingHelper.LogException(GetType(), exception);
            }
            catch
            {
                // ignored
            }
        }

        private void LoadUsers()
        {
            if (_currrentConnection == null)
                return;
            if (_currrentConnection.SelectedTeamProject == null)
                return;
            //Details of selected project
            List<UserIdentity> userIdentities = _currrentConnection.SelectedTeamProject.GetProjectUsers();
            // This runs on the worker thread, so the callback does too; a null or empty user list
            // produces no callback.
            if (userIdentities != null && userIdentities.Count > 0 && _userLoadedActionAction != null)
            {
                _userLoadedActionAction(userIdentities);
            }
        }
    }
}
