/*
 * Declares the WCF contract: Start is one-way and also exposed as HTTP GET /start, while
 * ServiceStatus and CheckFlag return replies.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;


namespace FedrampService
{
    [ServiceContract]
    public interface IFedrampService
    {
        [OperationContract(IsOneWay = true)]
        [WebInvoke(Method = "GET", UriTemplate = "/start")]
        void Start();

        [OperationContract()]
        string ServiceStatus();

        [OperationContract()]
        bool CheckFlag();
    }
}
