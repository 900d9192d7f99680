// Plain stand-in for the remote application server, which can't be had here: it serves
// IAppServerFacadeWCF over net.tcp (duplex session framing, binary encoding, no security)
// on 127.0.0.1, one AppService per connection, so that the facade's code runs end to end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmLivxdBD.ServiceReference;

namespace AppServer
{
    public class AppServerHost
    {
        private static readonly string Namespace = typeof(IAppServerFacadeWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> Operations =
            typeof(IAppServerFacadeWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public static void Main(string[] args)
        {
            new AppServerHost().Start(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start(listener);
        }

        /// <summary>Closes the listener and every open connection.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private void Accept(object state)
        {
            try
            {
                while (true)
                {
                    TcpClient client = ((TcpListener)state).AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(Serve) { IsBackground = true }.Start(client);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(object state)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            AppService service = new AppService();
            try
            {
                using (TcpClient client = (TcpClient)state)
                {
                    Stream stream = client.GetStream();
                    int record;
                    while ((record = stream.ReadByte()) >= 0)
                    {
                        switch (record)
                        {
                            case 0x00: Read(stream, 2); break;                     // version
                            case 0x01: case 0x03: Read(stream, 1); break;          // mode, known encoding
                            case 0x02: Read(stream, ReadSize(stream)); break;      // via
                            case 0x0C: stream.WriteByte(0x0B); break;              // preamble end: ack
                            case 0x07: stream.WriteByte(0x07); return;             // end
                            case 0x06:                                             // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            // Any other record, an upgrade request included, just drops the
                            // connection here, where a WCF net.tcp listener would first answer
                            // with a framing fault record.
                            default: return;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private static Message Dispatch(AppService service, Message request)
        {
            MethodInfo method = Operations[request.Headers.Action];
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            for (int i = 0; i < parameters.Length; i++)
                if (!parameters[i].IsOut)
                    args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(body);

            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(writer =>
                {
                    writer.WriteStartElement(method.Name + "Response", Namespace);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    for (int i = 0; i < parameters.Length; i++)
                        if (parameters[i].ParameterType.IsByRef)
                            Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
                    writer.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), ex.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            Console.WriteLine(method.Name);
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer);
            return buffer;
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0, b, shift = 0;
            do
            {
                if ((b = stream.ReadByte()) < 0)
                    throw new IOException("connection closed");
                size |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return size;
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        private class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
