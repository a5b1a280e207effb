/*
 * Bundles the outcome of a data access operation into one mutable object: a success flag, an
 * exception, a request identifier and several payload slots, each exposed through a plain get/set
 * property with no validation.
 */
using System;
using System.Collections.Generic;
using Entities;

namespace DataAccess
{
    public class DataAccessResult
    {
        /// <summary>
        /// Nothing ties this to the success flag; each is set on its own by whoever fills the
        /// result.
        /// </summary>
        private Exception error;
        /// <summary>
        /// Defaults to false, so a result whose flag is never set reads as a failure.
        /// </summary>
        private bool isOperationSuccessful;
        /// <summary>
        /// Reference-type fields like this list stay null until assigned, so callers should
        /// null-check payloads an operation did not fill.
        /// </summary>
        private List<HostedService> hostServiceList;
        private HostedServiceProperty serviceProperty;
        private DeploymentProperty deploymentProperty;
        private OperationStatus operationStatus;
        private string requestID;         
           
        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }

        public bool IsOperationSuccessful
        {
            get { return isOperationSuccessful; }
            set { isOperationSuccessful = value; }
        }

        public List<HostedService> HostServiceList
        {
            get { return hostServiceList; }
            set { hostServiceList = value; }
        }

        public HostedServiceProperty ServiceProperty
        {
            get { return serviceProperty; }
            set { serviceProperty = value; }
        }

        public DeploymentProperty DeploymentProperty
        {
            get { return deploymentProperty; }
            set { deploymentProperty = value; }
        }

        public OperationStatus OperationStatus
        {
            get { return operationStatus; }
            set { operationStatus = value; }
        }

        /// <summary>
        /// Stores any string as given, including null or empty.
        /// </summary>
        public string RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }         
    }
}
