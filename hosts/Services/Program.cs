/*
 * The host of the report services: it does the part that IIS does in ASP.NET compatibility mode and no
 * more. It opens an ASP.NET application domain on the site folder (the parent of its own bin folder), a
 * WCF ServiceHost a service, each with the SOAP endpoint of IReportService at ".../soap" and the REST
 * endpoint of IReportServiceResources at ".../rest" on 127.0.0.1, and gives every call an HttpContext
 * with the request's URL and a session kept by the ASP.NET_SessionId cookie. What a call writes to that
 * context's Response is the body of the reply, as under IIS.
 *
 * Usage: mono site/bin/GarteTo.Reporting.Silverlight.Host.exe [port]   (the port defaults to 8080)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using GarteTo.Reporting.Silverlight.Server.Core;
using GarteTo.Reporting.Silverlight.Server.ReportingServices;

namespace GarteTo.Reporting.Silverlight.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string site = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            // Relative report paths and FontsProvider's "..\Fonts" (the folder beside the site) start here.
            Environment.CurrentDirectory = site;
            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
            foreach (string address in host.Open(port))
                Console.WriteLine("listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>Opens the services inside the site's application domain.</summary>
    public class SiteHost : MarshalByRefObject
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string[] Open(int port)
        {
            var services = new Dictionary<string, Type>
            {
                { "LocalReportService.svc", typeof(LocalReportService) },
                { "RemoteReportService.svc", typeof(MsReportServiceRemote) }
            };
            var addresses = new List<string>();
            foreach (KeyValuePair<string, Type> service in services)
            {
                var address = new Uri(string.Format("http://127.0.0.1:{0}/{1}", port, service.Key));
                var host = new ServiceHost(service.Value, address);
                host.AddServiceEndpoint(typeof(IReportService), new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, "soap");
                host.AddServiceEndpoint(typeof(IReportServiceResources), new WebHttpBinding(), "rest").Behaviors.Add(new WebHttpBehavior());
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    endpoint.Behaviors.Add(new HttpContextBehavior(address));
                    // Mono's WCF leaves out the contract's [ServiceKnownType]s; .NET serializes every operation with them.
                    Type[] knownTypes = endpoint.Contract.ContractType.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), true).Cast<ServiceKnownTypeAttribute>().Select(k => k.Type).ToArray();
                    if (knownTypes.Length > 0)
                        foreach (OperationDescription operation in endpoint.Contract.Operations)
                        {
                            operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                            operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation, knownTypes));
                        }
                }
                host.Open();
                _hosts.Add(host);
                addresses.Add(address.ToString());
            }
            return addresses.ToArray();
        }
    }

    internal class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly Type[] _knownTypes;

        public KnownTypesSerializerBehavior(OperationDescription operation, Type[] knownTypes)
            : base(operation)
        {
            _knownTypes = knownTypes;
        }

        public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Concat(_knownTypes).ToList());
        }
    }

    /// <summary>Sets HttpContext.Current for every call of an endpoint, as ASP.NET compatibility mode does.</summary>
    internal class HttpContextBehavior : IEndpointBehavior, ICallContextInitializer
    {
        private const string SessionCookie = "ASP.NET_SessionId";
        private static readonly Dictionary<string, HttpSessionStateContainer> Sessions = new Dictionary<string, HttpSessionStateContainer>();
        private readonly Uri _serviceAddress;

        public HttpContextBehavior(Uri serviceAddress)
        {
            _serviceAddress = serviceAddress;
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            // The SOAP endpoint stands for the service's own address, as it does under IIS.
            Uri url = message.Headers.To.AbsolutePath.EndsWith("/soap") ? _serviceAddress : message.Headers.To;
            var request = (HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name];
            var worker = new WorkerRequest(url, request);
            var context = new HttpContext(worker);
            HttpContext.Current = context;

            string sessionId = context.Request.Cookies[SessionCookie] == null ? null : context.Request.Cookies[SessionCookie].Value;
            HttpSessionStateContainer session;
            lock (Sessions)
            {
                if (sessionId == null || !Sessions.TryGetValue(sessionId, out session))
                {
                    sessionId = Guid.NewGuid().ToString("N");
                    session = new HttpSessionStateContainer(sessionId, new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.Custom, false);
                    Sessions[sessionId] = session;
                    // The SOAP endpoint sends the headers of the response property, the REST one those of its web context.
                    string cookie = SessionCookie + "=" + sessionId + "; path=/";
                    var response = new HttpResponseMessageProperty();
                    response.Headers[HttpResponseHeader.SetCookie] = cookie;
                    OperationContext.Current.OutgoingMessageProperties[HttpResponseMessageProperty.Name] = response;
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.SetCookie] = cookie;
                }
            }
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Items[typeof(WorkerRequest)] = worker;
            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            HttpContext.Current = null;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
            {
                operation.CallContextInitializers.Add(this);
                operation.Invoker = new ResponseInvoker(operation.Invoker);
            }
            if (endpoint.Binding is WebHttpBinding)
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new WebErrorHandler());
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>Keeps the host running after an error of a REST call, whose fault Mono's web encoder can't write.</summary>
        private class WebErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                return true;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = Message.CreateMessage(version, null, System.Xml.XmlReader.Create(new StringReader(new System.Xml.Linq.XElement("Error", error.Message).ToString())));
                fault.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Xml);
            }
        }

        /// <summary>Makes what a call wrote to HttpContext.Response the stream that it returns.</summary>
        private class ResponseInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _invoker;

            public ResponseInvoker(IOperationInvoker invoker)
            {
                _invoker = invoker;
            }

            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return _invoker.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                object result = _invoker.Invoke(instance, inputs, out outputs);
                HttpContext.Current.Response.Flush();
                byte[] output = ((WorkerRequest)HttpContext.Current.Items[typeof(WorkerRequest)]).Output.ToArray();
                return output.Length > 0 && result is Stream ? new MemoryStream(output) : result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>The request of one call: its URL, query string and cookies.</summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly Uri _url;
            private readonly HttpRequestMessageProperty _request;

            public WorkerRequest(Uri url, HttpRequestMessageProperty request)
                : base(url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), TextWriter.Null)
            {
                _url = url;
                _request = request;
                Output = new MemoryStream();
            }

            public MemoryStream Output { get; private set; }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(data, 0, length);
            }

            public override void SendResponseFromMemory(IntPtr data, int length)
            {
                var bytes = new byte[length];
                System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, length);
                Output.Write(bytes, 0, length);
            }

            public override string GetServerName()
            {
                return _url.Host;
            }

            public override int GetLocalPort()
            {
                return _url.Port;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return _request == null ? null : _request.Headers[GetKnownRequestHeaderName(index)];
            }
        }
    }
}
