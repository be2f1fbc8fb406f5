using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://host:port/
    /// followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(CreateBinding(), Address(host, port));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint);
            this.Channel = factory.CreateChannel();
        }

        public static NetTcpBinding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        public static string Address(string host, string port)
        {
            return "net.tcp://" + host + ":" + port + "/" + typeof(T).Name;
        }
    }

    /// <summary>
    /// Mono reads [ServiceKnownType] into OperationDescription.KnownTypes but does not hand them
    /// to the serializer, so an object[] sent as object fails. This behavior hands them on.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.operation.KnownTypes);
        }

        /// <summary>
        /// Replaces the serializer behavior of every operation of the endpoint's contract.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }
    }
}
