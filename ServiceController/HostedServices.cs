/*
 * Exposes each hosted-service management call as a method that returns at once and reports its
 * outcome later through an event. Each XxxAsync method calls BeginInvoke on a delegate field that
 * the constructor binds to a private method for the same operation, and that method forwards its
 * arguments unchanged to the shared da data-access object on a thread-pool thread. When that call
 * finishes, the matching callback calls EndInvoke on the same delegate field to collect the
 * DataAccessResult. It then copies the fields relevant to that operation into a new
 * ServiceControllerEventArgs and raises the matching completion event. The caller's UserState
 * object travels through as the async state, so a handler can tell which request finished.
 */
using Entities;
using System;
namespace ServiceController
{
    /// <summary>
    /// Each delegate has the same parameter list as one private forwarding method below.
    /// BeginInvoke on it therefore takes those same arguments, followed by an AsyncCallback and a
    /// state object.
    /// </summary>
    public delegate DataAccess.DataAccessResult ChangeConfigurationFileDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string ConfigFile);
    public delegate DataAccess.DataAccessResult CreateDeployDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string DeployName, string PkgUrl, string ConfigFile, string Label);
    public delegate DataAccess.DataAccessResult DeleteDeploymentDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot);
    public delegate DataAccess.DataAccessResult GetDeploymentPropertyDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot);
    public delegate DataAccess.DataAccessResult GetHostServicePropertyDelegate(string SubscriptionID, string CertificatePath, string ServiceName, bool EmbedDetail);
    public delegate DataAccess.DataAccessResult ListHostServiceDelegate(string SubscriptionID, string CertificatePath);
    public delegate DataAccess.DataAccessResult SwapDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string ProductionName, string SourceDeploymentName);
    public delegate DataAccess.DataAccessResult UpdateDeploymentStatusDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string Status);
    /// <summary>
    /// mode and RoletoUpgrade are passed through to the data-access layer as plain strings, with no
    /// checking in this class.
    /// </summary>
    public delegate DataAccess.DataAccessResult UpgradeDeploymentDelegate(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string mode, string PkgURL, string ConfigFile, string Label, string RoletoUpgrade);
    /// <summary>
    /// RequestID here is the value returned as args.RequestID by an UpdateDeploymentStatus
    /// completion.
    /// </summary>
    public delegate DataAccess.DataAccessResult GetOperationStatusDelegate(string SubscriptionID, string CertificatePath, string RequestID);

    public partial class ServiceController
    {
        /// <summary>
        /// Every field below is assigned once in the constructor and reused for every call.
        /// EndInvoke must be called on the same delegate instance that started the call, so each
        /// callback reads these fields back instead of creating a new delegate.
        /// </summary>
        private ListHostServiceDelegate _ListHostServiceDelegate;
        private GetHostServicePropertyDelegate _GetHostServicePropertyDelegate;
        private GetDeploymentPropertyDelegate _GetDeploymentPropertyDelegate;
        private ChangeConfigurationFileDelegate _ChangeConfigurationFileDelegate;
        private UpdateDeploymentStatusDelegate _UpdateDeploymentStatusDelegate;
        private DeleteDeploymentDelegate _DeleteDeploymentDelegate;
        private UpgradeDeploymentDelegate _UpgradeDeploymentDelegate;
        private SwapDelegate _SwapDelegate;
        private CreateDeployDelegate _CreateDeployDelegate;
        private GetOperationStatusDelegate _GetOperationStatusDelegate;

        #region GetOperationStatus
        //Gets the Status of Create,Delete,Upder Deployment and Swap Operations
        public void GetOperationStatusAsync(string SubscriptionID, string CertificatePath, string RequestID, object UserState)
        {
            // The IAsyncResult from BeginInvoke is discarded, so the GetOperationStatusComplete
            // event is the only way the caller learns the result. UserState comes back as
            // ar.AsyncState.
            _GetOperationStatusDelegate.BeginInvoke(SubscriptionID, CertificatePath, RequestID, GetOperationStatusCallback, UserState);
        }

        private void GetOperationStatusCallback(IAsyncResult ar)
        {
            // EndInvoke returns the forwarded call's DataAccessResult, or rethrows here any
            // exception that the call threw.
            DataAccess.DataAccessResult DAR = _GetOperationStatusDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            // This callback is the only one that copies OperationStatus; the other completion
            // events leave it at its default.
            args.OperationStatus = DAR.OperationStatus;
            // The event is raised on the thread-pool thread that ran this callback, not on the
            // thread that called GetOperationStatusAsync.
            OnGetOperationStatusComplete(args);
        }

        /// <summary>
        /// Runs on a thread-pool thread through the delegate, not on the caller's thread.
        /// </summary>
        private DataAccess.DataAccessResult GetOperationStatus(string SubscriptionID, string CertificatePath, string RequestID)
        {
            return da.GetOperationStatus(SubscriptionID, CertificatePath, RequestID);
        }
        #endregion

        #region UpdateDeploymentStatus
        //Updates the status of deloyment ie starts or stops  a deployment
        public void UpdateDeploymentStatusAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string Status, object UserState)
        {
            // Status is handed to the data-access layer as an unchecked string, and this class
            // defines no allowed values for it.
            _UpdateDeploymentStatusDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, Status, UpdateDeploymentStatusCallback, UserState);
        }

        private void UpdateDeploymentStatusCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _UpdateDeploymentStatusDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            // RequestID is copied only for this operation. It is the value that can later be
            // handed to GetOperationStatusAsync as RequestID to poll the outcome.
            args.RequestID = DAR.RequestID;
            OnUpdateDeploymentStatusComplete(args);
        }
        private DataAccess.DataAccessResult UpdateDeploymentStatus(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string Status)
        {
            return da.UpdateDeploymentStatus(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, Status);
        }
        #endregion


        #region DeleteDeployment
        //Deletes deployment slot from The given Hosted Service
        public void DeleteDeploymentAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, object UserState)
        {
            // Completion is reported through DeleteDeploymentComplete; the result carries only the
            // error, the user state and the success flag.
            _DeleteDeploymentDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, DeleteDeploymentCallback, UserState);
        }

        private void DeleteDeploymentCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _DeleteDeploymentDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnDeleteDeploymentComplete(args);
        }

        private DataAccess.DataAccessResult DeleteDeployment(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot)
        {
            return da.DeleteDeployment(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot);
        }
        #endregion

        #region GetDeploymentProperty
        //Gets the property of deployment like package url, config file etc
        public void GetDeploymentPropertyAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, object UserState)
        {
            // The DeploymentProperty read here reaches the handler as args.DeploymentProperty.
            _GetDeploymentPropertyDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, GetDeploymentPropertyCallBack, UserState);
        }

        private void GetDeploymentPropertyCallBack(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _GetDeploymentPropertyDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            // Only this callback fills DeploymentProperty; for a failed call it holds whatever the
            // data-access result held.
            args.DeploymentProperty = DAR.DeploymentProperty;
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnGetDeploymentPropertyComplete(args);
        }

        private DataAccess.DataAccessResult GetDeploymentProperty(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot)
        {
            return da.GetDeploymentProperty(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot);
        }
        #endregion

        #region GetHostServicesProperties
        //Gets the list of deployment in a given Hosted Services
        public void GetHostServicePropertyAsync(string SubscriptionID, string CertificatePath, string ServiceName, bool EmbedDetail, object UserState)
        {
            // EmbedDetail is forwarded unchanged to the data-access call and has no effect in this
            // class.
            _GetHostServicePropertyDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, EmbedDetail, GetHostServicePropertyCallBack, UserState);
        }

        private void GetHostServicePropertyCallBack(IAsyncResult ar)
        {

            DataAccess.DataAccessResult DAR = _GetHostServicePropertyDelegate.EndInvoke(ar);
            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            // The data-access field is named ServiceProperty, but it surfaces to handlers as
            // HostServiceProperty.
            args.HostServiceProperty = DAR.ServiceProperty;
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnGetHostServicePropertyCompleted(args);
        }

        private DataAccess.DataAccessResult GetHostServiceProperty(string SubscriptionID, string CertificatePath, string ServiceName, bool EmbedDetail)
        {
            return da.GetHostServiceProperty(SubscriptionID, CertificatePath, ServiceName, EmbedDetail);
        }
        #endregion

        #region Create
        //Create an deployment slot in a hosted services
        public void CreateDeployAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string DeployName, string PkgUrl, string ConfigFile, string Label, object UserState)
        {
            // All eight arguments keep their order through the delegate, the private CreateDeploy
            // and da.CreateDeploy, so a reordered signature in one place must be matched in all
            // three.
            _CreateDeployDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, DeployName, PkgUrl, ConfigFile, Label, CreateDeployCallback, UserState);
        }

        private void CreateDeployCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _CreateDeployDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            // Create reports no RequestID, so its result cannot be fed to GetOperationStatusAsync
            // from this args object.
            OnCreateComplete(args);
        }

        private DataAccess.DataAccessResult CreateDeploy(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string DeployName, string PkgUrl, string ConfigFile, string Label)
        {
            return da.CreateDeploy(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, DeployName, PkgUrl, ConfigFile, Label);
        }
        #endregion

        #region GetListHostServices
        //Gets the list of Hosted Services In a given subscription
        public void GetListHostServicesAsync(string SubscriptionID, string CertificatePath, object UserState)
        {
            // Needs only the subscription and certificate; the list arrives in the
            // GetListHostServiceCompleted event.
            _ListHostServiceDelegate.BeginInvoke(SubscriptionID, CertificatePath, GetListHostServiceCallback, UserState);
        }

        private void GetListHostServiceCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _ListHostServiceDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            // HostServiceList from the data-access result becomes args.ListHostService.
            args.ListHostService = DAR.HostServiceList;
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnGetListHostServiceCompleted(args);
        }

        private DataAccess.DataAccessResult GetListHostServices(string SubscriptionID, string CertificatePath)
        {
            return da.GetListHostServices(SubscriptionID, CertificatePath);
        }
        #endregion

        #region ChangeConfigurationFile
        //CHANGE THE CONFIGURATION FILE OF A DEPLOYMENT
        public void ChangeConfigurationFileAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string ConfigFile, object UserState)
        {
            // ConfigFile is forwarded as a string to da.ChangeConfigFile; this class does not read
            // or check its contents.
            _ChangeConfigurationFileDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, ConfigFile, ChangeConfigurationFileCallback, UserState);
        }

        private void ChangeConfigurationFileCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _ChangeConfigurationFileDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnChangeConfigFileComplete(args);
        }

        private DataAccess.DataAccessResult ChangeConfigurationFile(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string ConfigFile)
        {
            // The data-access method is named ChangeConfigFile, while the delegate and event use
            // different names for the same operation.
            return da.ChangeConfigFile(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, ConfigFile);
        }
        #endregion       

        #region UpgradeDeployment
        //upgrades a deployment
        public void UpgradeDeploymentAsync(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string mode, string PkgURL, string ConfigFile, string Label, string RoletoUpgrade, object UserState)
        {
            // The nine arguments pass in the same order through the delegate and the private
            // method into da.UpgradeDeployment.
            _UpgradeDeploymentDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, mode, PkgURL, ConfigFile, Label, RoletoUpgrade, UpgradeDeploymentCallback, UserState);
        }


        private void UpgradeDeploymentCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _UpgradeDeploymentDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            OnUpgradeDeploymentComplete(args);
        }

        private DataAccess.DataAccessResult UpgradeDeployment(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot, string mode, string PkgURL, string ConfigFile, string Label, string RoletoUpgrade)
        {
            return da.UpgradeDeployment(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot, mode, PkgURL, ConfigFile, Label, RoletoUpgrade);
        }
        #endregion

        #region Swap
        //DESCRIPTION: Swaps Production and Staging Deployments

        public void SwapAsync(string SubscriptionID, string CertificatePath, string ServiceName, string ProductionName, string SourceDeploymentName, object UserState)
        {
            // ProductionName and SourceDeploymentName name deployments, not slots, and are passed
            // through unchanged.
            _SwapDelegate.BeginInvoke(SubscriptionID, CertificatePath, ServiceName, ProductionName, SourceDeploymentName, SwapCallback, UserState);
        }

        private void SwapCallback(IAsyncResult ar)
        {
            DataAccess.DataAccessResult DAR = _SwapDelegate.EndInvoke(ar);

            ServiceControllerEventArgs args = new ServiceControllerEventArgs();
            args.error = DAR.Error;
            args.UserState = ar.AsyncState;
            args.IsOperationSuccessful = DAR.IsOperationSuccessful;
            // Like most operations here, the swap reports only the error, the user state and the
            // success flag.
            OnSwapComplete(args);
        }

        private DataAccess.DataAccessResult Swap(string SubscriptionID, string CertificatePath, string ServiceName, string ProductionName, string SourceDeploymentName)
        {
            return da.Swap(SubscriptionID, CertificatePath, ServiceName, ProductionName, SourceDeploymentName);
        }
        #endregion
    }
}
