// A plain stand-in for a TwinCAT 3 PLC runtime and its AMS router on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PlcStandIn
{
    public class Plc(Dictionary<string, byte[]> variables)
    {
        readonly List<string> handles = [];
        public ushort AdsState;
        public ushort DeviceState;
        public bool HandlesReleased => handles.All(name => name == null);

        static void Main(string[] args)
        {
            var plc = new Plc(new Dictionary<string, byte[]>
            {
                ["MAIN.a"] = BitConverter.GetBytes(7u),
                ["MAIN.i_value"] = BitConverter.GetBytes(42u),
                ["MAIN.f_value"] = BitConverter.GetBytes(3.14),
                ["MAIN.b_value"] = [1],
                ["MAIN.i_valuewritten"] = new byte[4],
                ["MAIN.s_value"] = Encoding.Latin1.GetBytes("Hello PLC".PadRight(81, '\0')),
                ["MAIN.s_valuewritten"] = new byte[81],
                ["MAIN.t_value"] = BitConverter.GetBytes(1500u),
                ["MAIN.d_value"] = BitConverter.GetBytes((uint)(new DateTime(2024, 5, 1) - DateTime.UnixEpoch).TotalSeconds),
            });
            plc.AdsState = 5;
            plc.Start();
            Console.WriteLine("PLC stand-in listens on 127.0.0.1:48898, AMS port 851; Ctrl+C ends it");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 48898);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client.GetStream())) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(NetworkStream stream)
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    // Each frame here holds only a length prefix, the AMS port and the command.
                    // Real AMS/TCP frames carry a 32-byte AMS header with source and target net
                    // IDs.
                    var request = new BinaryReader(new MemoryStream(reader.ReadBytes(reader.ReadInt32())));
                    var reply = new MemoryStream();
                    var writer = new BinaryWriter(reply);
                    writer.Write(0L);
                    uint result = Answer(request.ReadUInt16(), request.ReadUInt16(), request, writer);
                    if (result != 0)
                    {
                        reply.SetLength(8);
                    }
                    writer.Seek(0, SeekOrigin.Begin);
                    writer.Write((int)reply.Length - 4);
                    writer.Write(result);
                    reply.WriteTo(stream);
                }
            }
            catch (IOException)
            {
                stream.Dispose();
            }
        }

        uint Answer(ushort port, ushort command, BinaryReader request, BinaryWriter reply)
        {
            if (port != 851)
            {
                return 0x6;
            }
            if (command == 4)
            {
                reply.Write(AdsState);
                reply.Write(DeviceState);
                return 0;
            }
            if (command == 5)
            {
                // Write control only stores both values here, while a real runtime acts on the
                // requested state.
                AdsState = request.ReadUInt16();
                DeviceState = request.ReadUInt16();
                Console.WriteLine($"ADS state <- {AdsState}, device state <- {DeviceState}");
                return 0;
            }
            uint group = request.ReadUInt32();
            uint offset = request.ReadUInt32();
            int length = request.ReadInt32();
            if (group == 0xF003)
            {
                string symbol = Encoding.Latin1.GetString(request.ReadBytes(request.ReadInt32()));
                if (!variables.ContainsKey(symbol))
                {
                    return 0x710;
                }
                handles.Add(symbol);
                reply.Write(4);
                reply.Write(handles.Count);
                return 0;
            }
            uint handle = group == 0xF006 ? request.ReadUInt32() : offset;
            string name = handles.ElementAtOrDefault((int)handle - 1);
            if (name == null)
            {
                return 0x703;
            }
            if (group == 0xF006)
            {
                handles[(int)handle - 1] = null;
                return 0;
            }
            byte[] value = variables[name];
            if (length > value.Length)
            {
                return 0x705;
            }
            if (command == 2)
            {
                reply.Write(length);
                reply.Write(value, 0, length);
                return 0;
            }
            request.ReadBytes(length).CopyTo(value, 0);
            Console.WriteLine($"{name} <- {BitConverter.ToString(value, 0, length)}");
            return 0;
        }
    }
}
