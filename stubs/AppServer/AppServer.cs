// Stand-in for the application server, a host program that can't be had here: it serves the contract
// IKNmPreemWCF over net.tcp so that KNmPreem runs end to end, each answer computed from what the call
// sent. It keeps the provider tables in memory and runs no SQL. Run with Mono:
//   mono stubs/AppServer/bin/Debug/net48/AppServer.exe PORT
// It listens on net.tcp://localhost:PORT/KNmPreemWCF and ends when its standard input closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmPreemBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPreemWCF
    {
        // Shared by all sessions of the process: provider name -> rows, and provider name -> params.
        static readonly Dictionary<string, List<object>> tables = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        // Per session.
        string user;
        object company;

        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPreemWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/KNmPreemWCF");
            endpoint.Behaviors.Add(new RelatesToReplies());
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArrayKnown(operation));
            }
            host.Open();
            // Mono's net.tcp listener checks each new connection against the channels it accepted
            // before, and throws when one of them was just closed or reset by its client, which loses
            // the new connection. It only needs that list for that check, so it is kept empty.
            BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            object listener = ((ChannelDispatcher)host.ChannelDispatchers[0]).Listener;
            listener = listener.GetType().GetField("inner_listener", hidden).GetValue(listener);
            listener.GetType().GetField("accepted_channels", hidden).SetValue(listener, new Unkept<IDuplexSessionChannel>());
            Console.WriteLine("listening on " + endpoint.Address);
            while (Console.ReadLine() != null)
            {
            }
            host.Abort();
        }

        static void Call(object first, [CallerMemberName] string operation = null)
        {
            object[] array = first as object[];
            Console.WriteLine(operation + " " + (array != null ? "{" + string.Join(",", array) + "}" : first));
        }

        void LoggedIn(object first, [CallerMemberName] string operation = null)
        {
            Call(first, operation);
            if (user == null)
            {
                throw new FaultException("Sesion sin login");
            }
        }

        static object First(object[] data)
        {
            return data != null && data.Length > 0 ? data[0] : null;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call(pDataIN);
            string login = First(pDataIN) as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(login))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn(ProviderName);
            lock (tables)
            {
                if (!tables.ContainsKey(ProviderName))
                {
                    tables[ProviderName] = new List<object>();
                }
                tables[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn(ProviderName);
            List<object> rows;
            lock (tables)
            {
                if (!tables.TryGetValue(ProviderName, out rows))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                rows = Count == -1 ? rows.ToList() : rows.Take(Count).ToList();
            }
            RecsOut = rows.Count;
            return rows.ToArray();
        }

        public object AS_GetProviderNames()
        {
            LoggedIn(null);
            lock (tables)
            {
                return string.Join(",", tables.Keys);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn(ProviderName);
            lock (parameters)
            {
                parameters[ProviderName] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn(ProviderName);
            object kept;
            lock (parameters)
            {
                parameters.TryGetValue(ProviderName, out kept);
            }
            return kept;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn(ProviderName);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn(ProviderName);
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn(pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn(pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call(null);
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn(pDataIN);
            company = First(pDataIN);
        }

        // The call's own line, with the code, is what the stand-in does with it.
        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn(pArrPrograma);
            pDataOUT = pArrPrograma.Select(code => (object)(pStTipUsua + "/" + code)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn(pDataIN);
            string sql = First(pDataIN) as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "Falta el texto SQL";
                return 1;
            }
            pDataOUT = new object[] { sql, user, company };
            pStError = "";
            return 0;
        }
    }

    // Mono's WCF ignores ServiceKnownType on synchronous operations, so an object parameter or result
    // holding an object[] would not (de)serialize: this serializer knows object[].
    class ObjectArrayKnown : DataContractSerializerOperationBehavior
    {
        public ObjectArrayKnown(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    class Unkept<T> : SynchronizedCollection<T>
    {
        /// <summary>
        /// Every item added lands here and nothing is stored, so the collection stays empty.
        /// SynchronizedCollection itself would insert the item at the given index.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
        }
    }

    // Mono's fault replies carry no RelatesTo header, and the .NET client matches replies by it.
    class RelatesToReplies : IEndpointBehavior, IDispatchMessageInspector
    {
        /// <summary>
        /// WCF passes the value returned here to BeforeSendReply as its correlation state, so each
        /// reply can be tied to the MessageId of its request.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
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
    }
}
