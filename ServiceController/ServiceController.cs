/*
 * Declares the completion events and the constructor that wires the asynchronous operations
 * together. The constructor creates one DataAccess instance that every operation shares, then
 * binds each delegate field to its private forwarding method, so any constructed instance is ready
 * for every XxxAsync call. Each On... method raises its event with this instance as sender, and
 * does nothing when no handler is attached.
 */
using Entities;

namespace ServiceController
{
    public partial class ServiceController
    {
        public event ServiceControllerEventHandler GetListHostServiceCompleted;
        public event ServiceControllerEventHandler GetHostServicePropertyCompleted;
        public event ServiceControllerEventHandler GetDeploymentPropertyComplete;
        public event ServiceControllerEventHandler ChangeConfigFileComplete;
        public event ServiceControllerEventHandler UpdateDeploymentStatusComplete;
        public event ServiceControllerEventHandler DeleteDeploymentComplete;
        public event ServiceControllerEventHandler UpgradeDeploymentComplete;
        public event ServiceControllerEventHandler SwapComplete;
        public event ServiceControllerEventHandler CreateComplete;
        public event ServiceControllerEventHandler GetOperationStatusComplete;

        /// <summary>
        /// A single instance serves every operation, so several asynchronous calls in flight at
        /// once use it from different thread-pool threads.
        /// </summary>
        DataAccess.DataAccess da = null;
        public ServiceController()
        {
            // da is created before the delegates are bound; their target methods read it when they
            // run.
            this.da = new DataAccess.DataAccess();
            _ListHostServiceDelegate = new ListHostServiceDelegate(this.GetListHostServices);
            _GetHostServicePropertyDelegate = new GetHostServicePropertyDelegate(this.GetHostServiceProperty);
            _GetDeploymentPropertyDelegate = new GetDeploymentPropertyDelegate(this.GetDeploymentProperty);
            _ChangeConfigurationFileDelegate = new ChangeConfigurationFileDelegate(this.ChangeConfigurationFile);
            _CreateDeployDelegate = new CreateDeployDelegate(this.CreateDeploy);
            _DeleteDeploymentDelegate = new DeleteDeploymentDelegate(this.DeleteDeployment);
            _SwapDelegate = new SwapDelegate(this.Swap);
            _UpdateDeploymentStatusDelegate = new UpdateDeploymentStatusDelegate(this.UpdateDeploymentStatus);
            _UpgradeDeploymentDelegate = new UpgradeDeploymentDelegate(this.UpgradeDeployment);
            _GetOperationStatusDelegate = new GetOperationStatusDelegate(this.GetOperationStatus);
        }

        #region "event"
        #region asyncevent
        /// <summary>
        /// Called from the completion callbacks, so handlers run on a thread-pool thread and must
        /// marshal to a UI thread themselves.
        /// </summary>
        public void OnGetOperationStatusComplete(ServiceControllerEventArgs e)
        {
            if (GetOperationStatusComplete != null)
            {
                GetOperationStatusComplete(this, e);
            }
        }
        /// <summary>
        /// If no handler is attached, the result of the list call is dropped without notice.
        /// </summary>
        public void OnGetListHostServiceCompleted(ServiceControllerEventArgs e)
        {
            if (GetListHostServiceCompleted != null)
            {
                GetListHostServiceCompleted(this, e);
            }

        }

        public void OnGetHostServicePropertyCompleted(ServiceControllerEventArgs e)
        {

            if (GetHostServicePropertyCompleted != null)
            {
                GetHostServicePropertyCompleted(this, e);
            }

        }

        public void OnGetDeploymentPropertyComplete(ServiceControllerEventArgs e)
        {

            if (GetDeploymentPropertyComplete != null)
            {
                GetDeploymentPropertyComplete(this, e);
            }

        }

        /// <summary>
        /// Public like the other raisers, so outside code can also raise this event with its own
        /// arguments.
        /// </summary>
        public void OnChangeConfigFileComplete(ServiceControllerEventArgs e)
        {
            if (ChangeConfigFileComplete != null)
            {
                ChangeConfigFileComplete(this, e);
            }
        }

        public void OnUpdateDeploymentStatusComplete(ServiceControllerEventArgs e)
        {
            if (UpdateDeploymentStatusComplete != null)
            {
                UpdateDeploymentStatusComplete(this, e);
            }
        }

        public void OnDeleteDeploymentComplete(ServiceControllerEventArgs e)
        {
            if (DeleteDeploymentComplete != null)
            {
                DeleteDeploymentComplete(this, e);
            }
        }
        public void OnUpgradeDeploymentComplete(ServiceControllerEventArgs e)
        {
            if (UpgradeDeploymentComplete != null)
            {
                UpgradeDeploymentComplete(this, e);
            }
        }

        public void OnSwapComplete(ServiceControllerEventArgs e)
        {
            if (SwapComplete != null)
            {
                SwapComplete(this, e);
            }
        }

        /// <summary>
        /// CreateComplete fires for CreateDeployAsync; its name does not follow the Deploy naming
        /// of the operation.
        /// </summary>
        public void OnCreateComplete(ServiceControllerEventArgs e)
        {
            if (CreateComplete != null)
            {
                CreateComplete(this, e);
            }
        }
        #endregion
        #endregion
    }
}
