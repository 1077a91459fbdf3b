using SmartOffice.TFSLibrary;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class TfsBusinessLogic
    {
        /// <summary>
        /// Readonly: the connection is fixed when this instance is constructed.
        /// </summary>
        private readonly ConnectionInfo _currrentConnection;

        private Action<List<UserIdentity>> _userLoadedActionAction;

        private Thread _projectUserThread;
    }
}
