/*
 * Carries the outcome of one asynchronous service operation to its completion handler. Each
 * callback sets error, UserState and IsOperationSuccessful, and only the member that fits the
 * operation among ListHostService, HostServiceProperty, DeploymentProperty, RequestID and
 * OperationStatus. Members that an operation does not set keep their defaults: null for the
 * references and false for the flags. The class is a plain class, not derived from
 * System.EventArgs.
 */
using System;
using System.Collections.Generic;
using Entities;
namespace ServiceController
{
    public class ServiceControllerEventArgs
    {
        /// <summary>
        /// Set only by the list-hosted-services callback; null in every other event.
        /// </summary>
        private List<HostedService> _ListHostService;
        private HostedServiceProperty _HostServiceProperty;
        /// <summary>
        /// Holds the data-access result's Error. Handlers should read it together with
        /// IsOperationSuccessful rather than assume it is null on success.
        /// </summary>
        private Exception _error;
        private DeploymentProperty _DeploymentProperty;
        private bool _IsConfigFileUpdateSuccessful;
        private bool _IsUpdateStatusSuccessful;
        private bool _IsDeleteSuccessful;
        private bool _IsUpgradeSuccessful;
        private bool _IsSwapSuccessful;
        private bool _IsCreateSuccessful;
        /// <summary>
        /// The object passed as UserState to the XxxAsync call, returned untouched so a handler can
        /// match this result to its request.
        /// </summary>
        private object _UserState;
        /// <summary>
        /// The flag that the shown callbacks actually set; the operation-specific success flags
        /// above stay false.
        /// </summary>
        private bool _IsOperationSuccessful;
        /// <summary>
        /// Filled only by the update-deployment-status callback, for later use with
        /// GetOperationStatusAsync.
        /// </summary>
        private string _RequestID;
        private OperationStatus _OperationStatus;        

        public List<HostedService> ListHostService
        {
            get { return _ListHostService; }
            set { _ListHostService = value; }
        }

        public HostedServiceProperty HostServiceProperty
        {
            get { return _HostServiceProperty; }
            set { _HostServiceProperty = value; }
        }

        public Exception error
        {
            get { return _error; }
            set { _error = value; }
        }

        public DeploymentProperty DeploymentProperty
        {
            get { return _DeploymentProperty; }
            set { _DeploymentProperty = value; }
        }

        public bool IsConfigFileUpdateSuccessful
        {
            get { return _IsConfigFileUpdateSuccessful; }
            set { _IsConfigFileUpdateSuccessful = value; }
        }

        public bool IsUpdateStatusSuccessful
        {
            get { return _IsUpdateStatusSuccessful; }
            set { _IsUpdateStatusSuccessful = value; }
        }

        public bool IsDeleteSuccessful
        {
            get { return _IsDeleteSuccessful; }
            set { _IsDeleteSuccessful = value; }
        }
        
        public bool IsUpgradeSuccessful
        {
            get { return _IsUpgradeSuccessful; }
            set { _IsUpgradeSuccessful = value; }
        }

        public bool IsSwapSuccessful
        {
            get { return _IsSwapSuccessful; }
            set { _IsSwapSuccessful = value; }
        }

        public bool IsCreateSuccessful
        {
            get { return _IsCreateSuccessful; }
            set { _IsCreateSuccessful = value; }
        }
                
        public object UserState
        {
            get { return _UserState; }
            set { _UserState = value; }
        }

        public bool IsOperationSuccessful
        {
            get { return _IsOperationSuccessful; }
            set { _IsOperationSuccessful = value; }
        }

        public string RequestID
        {
            get { return _RequestID; }
            set { _RequestID = value; }
        }

        public OperationStatus OperationStatus
        {
            get { return _OperationStatus; }
            set { _OperationStatus = value; }
        }

        public ServiceControllerEventArgs()
        {
        }
    }
}
