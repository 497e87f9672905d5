// Stand-in for the application server, which can't be had here. It listens on the loopback address,
// speaks the net.tcp message framing and the binary session encoding, and hands each request, by its
// Action, to a ServicioKNmTaber: one instance a connection, the contract's session.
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
using System.Text;
using System.Threading;
using System.Xml;
using KNmTaberBD.ServiceReference;

namespace KNmTaberBD.AppServer
{
    public class Servidor
    {
        const string Ns = "http://kactus";
        const string Servicio = "KNmTaberWCF";
        static readonly Type[] Conocidos = { typeof(object[]) };

        readonly TcpListener escucha;
        readonly List<TcpClient> sesiones = new List<TcpClient>();
        internal readonly Dictionary<string, Proveedor> Proveedores = new Dictionary<string, Proveedor>();

        public int Puerto { get { return ((IPEndPoint)escucha.LocalEndpoint).Port; } }
        public int Sesiones { get { lock (sesiones) { return sesiones.Count; } } }
        /// <summary>
        /// The line printed for the last call: the operation and the arguments it received.
        /// </summary>
        public string UltimaLlamada { get; private set; }

        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + servidor.Puerto + "/" + Servicio);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Port 0 takes a free port; Puerto tells which.
        /// </summary>
        public Servidor(int puerto)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        void Aceptar()
        {
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                lock (sesiones)
                {
                    sesiones.Add(cliente);
                }
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Closes the socket of every open session, as a server that went away would.
        /// </summary>
        public void Cortar()
        {
            lock (sesiones)
            {
                foreach (TcpClient cliente in sesiones)
                {
                    cliente.Close();
                }
                sesiones.Clear();
            }
        }

        void Atender(TcpClient cliente)
        {
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            ServicioKNmTaber servicio = new ServicioKNmTaber(Proveedores);
            try
            {
                Stream red = cliente.GetStream();
                int registro;
                while ((registro = red.ReadByte()) >= 0)
                {
                    switch (registro)
                    {
                        case 0x00: // version
                            Leer(red, 2);
                            break;
                        // The mode and encoding bytes are read past unchecked, so any value is
                        // taken; a WCF net.tcp listener answers a mode or encoding it does not
                        // support with a framing fault.
                        case 0x01: // mode
                        case 0x03: // known encoding
                            Leer(red, 1);
                            break;
                        case 0x02: // via
                            string via = Encoding.UTF8.GetString(Leer(red, LeerTamano(red)));
                            if (new Uri(via).AbsolutePath.Trim('/') != Servicio)
                            {
                                Escribir(red, 0x08, Encoding.UTF8.GetBytes("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound"));
                                return;
                            }
                            break;
                        case 0x0C: // preamble end
                            red.WriteByte(0x0B);
                            break;
                        case 0x06: // sized message
                            Message peticion = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                            Escribir(red, 0x06, codificador.WriteMessage(Responder(servicio, peticion), int.MaxValue, buffers).ToArray());
                            break;
                        case 0x07: // end
                            lock (sesiones)
                            {
                                sesiones.Remove(cliente);
                            }
                            red.WriteByte(0x07);
                            return;
                        default:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sesión terminada: " + ex.Message);
            }
            finally
            {
                lock (sesiones)
                {
                    sesiones.Remove(cliente);
                }
                cliente.Close();
            }
        }

        Message Responder(ServicioKNmTaber servicio, Message peticion)
        {
            MethodInfo metodo = typeof(IKNmTaberWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            ParameterInfo[] entrada = metodo.GetParameters().Where(p => !p.IsOut).ToArray();
            object[] valores = new object[metodo.GetParameters().Length];
            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(metodo.Name, Ns);
            foreach (ParameterInfo parametro in entrada)
            {
                valores[parametro.Position] = Serializador(parametro).ReadObject(lector);
            }
            UltimaLlamada = metodo.Name + "(" + string.Join(", ", entrada.Select(p => Texto(valores[p.Position]))) + ")";
            Console.WriteLine(UltimaLlamada);
            Message respuesta;
            try
            {
                servicio.Validar(metodo.Name);
                object resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(metodo, resultado, valores));
            }
            catch (Exception ex)
            {
                string texto = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
                Console.WriteLine("Falla: " + texto);
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), texto, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(ParameterInfo parametro)
        {
            Type tipo = parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
            return new DataContractSerializer(tipo, parametro.Name, Ns, Conocidos);
        }

        static string Texto(object valor)
        {
            if (valor is object[] arreglo)
            {
                return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
            }
            return valor == null ? "null" : valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        static byte[] Leer(Stream red, int tamano)
        {
            byte[] datos = new byte[tamano];
            red.ReadExactly(datos);
            return datos;
        }

        /// <summary>
        /// Sizes are 7-bit groups, low group first; a set high bit says another follows.
        /// </summary>
        static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int octeto = red.ReadByte();
                if (octeto < 0)
                {
                    throw new EndOfStreamException();
                }
                tamano |= (octeto & 0x7F) << corrimiento;
                if (octeto < 0x80)
                {
                    return tamano;
                }
            }
        }

        static void Escribir(Stream red, byte registro, byte[] datos)
        {
            red.WriteByte(registro);
            int tamano = datos.Length;
            while (tamano >= 0x80)
            {
                red.WriteByte((byte)(tamano | 0x80));
                tamano >>= 7;
            }
            red.WriteByte((byte)tamano);
            red.Write(datos);
        }

        /// <summary>
        /// The reply body: the wrapper "Method"Response, the result unless void, then every out and
        /// ref parameter by name.
        /// </summary>
        class Cuerpo : BodyWriter
        {
            readonly MethodInfo metodo;
            readonly object resultado;
            readonly object[] valores;

            public Cuerpo(MethodInfo metodo, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", Ns, Conocidos).WriteObject(escritor, resultado);
                }
                foreach (ParameterInfo parametro in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializador(parametro).WriteObject(escritor, valores[parametro.Position]);
                }
                escritor.WriteEndElement();
            }
        }
    }
}
