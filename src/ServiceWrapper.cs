namespace KactusDiscovery
{
    /// <summary>
    /// Builds the sessionful net.tcp channel to a service: direccion is the server's address
    /// (host:port) and servicio the service's name, so the endpoint is net.tcp://direccion/servicio.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private System.ServiceModel.ChannelFactory<T> factory;

        public ServiceWrapper(string direccion, string servicio)
        {
            this.factory = new System.ServiceModel.ChannelFactory<T>(
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
                new System.ServiceModel.EndpointAddress("net.tcp://" + direccion + "/" + servicio));
            TiposConocidosBehavior.Aplicar(this.factory.Endpoint);
        }

        /// <summary>
        /// A new channel, connected to the endpoint.
        /// </summary>
        public T Channel
        {
            get { return this.factory.CreateChannel(); }
        }
    }

    /// <summary>
    /// Makes the ServiceKnownType types declared on each operation take effect, which Mono's WCF
    /// leaves out of a synchronous operation's serializer. Without them an object[] inside an
    /// object-typed value cannot cross. Client and server apply it to their endpoints alike.
    /// </summary>
    public class TiposConocidosBehavior : System.ServiceModel.Description.DataContractSerializerOperationBehavior
    {
        private System.Type[] tiposConocidos;

        public TiposConocidosBehavior(System.ServiceModel.Description.OperationDescription operacion, System.Type[] tiposConocidos)
            : base(operacion)
        {
            this.tiposConocidos = tiposConocidos;
        }

        /// <summary>
        /// Replaces the serializer behavior of every operation of the endpoint's contract.
        /// </summary>
        public static void Aplicar(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            foreach (System.ServiceModel.Description.OperationDescription operacion in endpoint.Contract.Operations)
            {
                System.Collections.Generic.List<System.Type> tipos = new System.Collections.Generic.List<System.Type>();
                foreach (System.ServiceModel.ServiceKnownTypeAttribute atributo in operacion.SyncMethod.GetCustomAttributes(typeof(System.ServiceModel.ServiceKnownTypeAttribute), false))
                    tipos.Add(atributo.Type);
                operacion.Behaviors.Remove<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidosBehavior(operacion, tipos.ToArray()));
            }
        }

        public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(System.Type type, string name, string ns, System.Collections.Generic.IList<System.Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.Agregar(knownTypes));
        }

        public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(System.Type type, System.Xml.XmlDictionaryString name, System.Xml.XmlDictionaryString ns, System.Collections.Generic.IList<System.Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.Agregar(knownTypes));
        }

        private System.Collections.Generic.IList<System.Type> Agregar(System.Collections.Generic.IList<System.Type> knownTypes)
        {
            System.Collections.Generic.List<System.Type> tipos = new System.Collections.Generic.List<System.Type>(this.tiposConocidos);
            if (knownTypes != null)
                tipos.AddRange(knownTypes);
            return tipos;
        }
    }
}
