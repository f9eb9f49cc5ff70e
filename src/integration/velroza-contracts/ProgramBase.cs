/*
 * Runs one import pass. It reads the settings from XML, points the shared ServiceAgent at the
 * service URL and loads the XSLT named in the settings. Each pending order is then transformed and
 * handed to the importer the subclass creates. The outcome goes back to the service as the order's
 * new number or its error message, so one failing order does not stop the others. The importer is
 * opened before the loop and closed in finally, even when fetching the orders throws. Settings is
 * filled before CreateImporter is called, so a subclass may read it there.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using log4net;
using log4net.Config;
using Selletec.ErpLink.ErpLinkWS;

namespace Selletec.ErpLink
{
    public abstract class ProgramBase<T> where T : SettingsBase, new()
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProgramBase<>));

        protected T Settings { get; private set; }

        protected abstract IImporter CreateImporter();

        public void Start(ImportProgram program, string[] args)
        {
            // log4net's basic setup sends the log output to the console.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(ProgramBase<T>).Assembly));

            // The first argument, if any, is the settings path; without arguments settings.xml
            // beside the executable is read.
            var settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.xml");
            _log.Info("Read settings from " + settingsFile);
            using (var reader = File.OpenRead(settingsFile))
            {
                Settings = (T) new XmlSerializer(typeof(T)).Deserialize(reader);
            }

            // Current is static, so every later ServiceAgent.Current call in this method uses the
            // agent created here.
            ServiceAgent.Current = new ServiceAgent(Settings.ServiceUrl, program);
            var transform = new XslCompiledTransform();
            // A relative TransformationFile is resolved against the executable's folder;
            // Path.Combine keeps an absolute one as it is.
            transform.Load(Path.Combine(AppContext.BaseDirectory, Settings.TransformationFile));

            var importer = CreateImporter();
            importer.Open();
            try
            {
                var arguments = new XsltArgumentList();
                // The extension objects are added once, and this one argument list is shared by
                // every order's transform.
                if (importer.IsXsltExtensionsExists)
                {
                    importer.AddXsltExtensions(arguments);
                }

                foreach (var order in ServiceAgent.Current.GetOrders())
                {
                    try
                    {
                        var data = new XmlDocument();
                        // The transform writes straight into the new document. Disposing the
                        // writer closes it before Import reads the data.
                        using (var writer = data.CreateNavigator().AppendChild())
                        {
                            transform.Transform(order.Value, arguments, writer);
                        }

                        var orderNumber = importer.Import(data);
                        _log.Info(string.Format("Order {0} imported as {1}", order.Key, orderNumber));
                        ServiceAgent.Current.SaveOrderNumber(order.Key, orderNumber);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the transform, the import or the save of the number is
                        // posted as this order's error, and the loop goes on. If SaveError itself
                        // throws, the loop ends and finally still closes the importer.
                        _log.Error(string.Format("Order {0} failed", order.Key), ex);
                        ServiceAgent.Current.SaveError(order.Key, ex.Message);
                    }
                }
            }
            finally
            {
                importer.Close();
            }
        }
    }
}
