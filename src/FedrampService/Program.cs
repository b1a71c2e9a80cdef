using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using FedrampService.SelfCall;
using log4net;
using Model;

namespace FedrampService
{
    /// <summary>
    /// The console host: opens the service for SOAP and for GET /start on the addresses in the
    /// config file, and keeps the job going through its own SelfCall client.
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        public static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Open();
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost[] Open()
        {
            ServiceHost soapHost = new ServiceHost(typeof(Service), new Uri(ConfigurationManager.AppSettings["ServiceAddress"]));
            soapHost.AddServiceEndpoint(typeof(IFedrampService), new BasicHttpBinding(), "");
            ServiceHost webHost = new WebServiceHost(typeof(Service), new Uri(ConfigurationManager.AppSettings["WebAddress"]));
            soapHost.Open();
            webHost.Open();
            log.Info("FedrampService is open at " + soapHost.BaseAddresses[0] + " and " + webHost.BaseAddresses[0]);
            new Thread(WakeUp) { IsBackground = true }.Start();
            return new ServiceHost[] { soapHost, webHost };
        }

        /// <summary>
        /// Starts the job when CheckFlag says it is not running, and asks again every WAKE_UP_TIME
        /// seconds.
        /// </summary>
        private static void WakeUp()
        {
            UserModel model = new UserModel();
            while (true)
            {
                int wakeUpTime = 0;
                try
                {
                    FedrampServiceClient client = new FedrampServiceClient();
                    if (!client.CheckFlag())
                    {
                        client.Start();
                    }
                    client.Close();
                    wakeUpTime = model.GetWakeUpTime();
                }
                catch (Exception ex)
                {
                    log.Error("Exception during the wake-up call", ex);
                }
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(wakeUpTime, 1)));
            }
        }
    }
}
