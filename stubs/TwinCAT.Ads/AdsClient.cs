// Stands in for Beckhoff's TwinCAT.Ads library, which no registry here serves.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TwinCAT.Ads
{
    public class AdsClient : IDisposable
    {
        TcpClient router;
        int port;

        public void Connect(int port)
        {
            Connect(AmsNetId.Local, port);
        }

        public void Connect(AmsNetId netId, int port)
        {
            router ??= new TcpClient("127.0.0.1", 48898);
            this.port = port;
        }

        public StateInfo ReadState()
        {
            var reply = Request(4, []);
            return new StateInfo((AdsState)reply.ReadInt16(), reply.ReadInt16());
        }

        public void WriteControl(StateInfo state)
        {
            Request(5, [], (uint)(ushort)state.DeviceState << 16 | (ushort)state.AdsState, 0);
        }

        public uint CreateVariableHandle(string name)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(name);
            var reply = Request(9, bytes, 0xF003, 0, 4, (uint)bytes.Length);
            reply.ReadInt32();
            return reply.ReadUInt32();
        }

        public void DeleteVariableHandle(uint handle)
        {
            Request(3, [], 0xF006, 0, 4, handle);
        }

        public int Read(uint handle, Memory<byte> data)
        {
            var reply = Request(2, [], 0xF005, handle, (uint)data.Length);
            byte[] bytes = reply.ReadBytes(reply.ReadInt32());
            bytes.CopyTo(data);
            return bytes.Length;
        }

        public void Write(uint handle, ReadOnlyMemory<byte> data)
        {
            Request(3, data.ToArray(), 0xF005, handle, (uint)data.Length);
        }

        public object ReadAny(uint handle, Type type)
        {
            if (type == typeof(uint))
            {
                return ReadValue(handle, 4).ReadUInt32();
            }
            if (type == typeof(double))
            {
                return ReadValue(handle, 8).ReadDouble();
            }
            if (type == typeof(bool))
            {
                return ReadValue(handle, 1).ReadBoolean();
            }
            // Only uint, double and bool are handled here, while the real library reads many more
            // types.
            throw new NotSupportedException(type.Name);
        }

        BinaryReader ReadValue(uint handle, int size)
        {
            byte[] value = new byte[size];
            Read(handle, value);
            return new BinaryReader(new MemoryStream(value));
        }

        BinaryReader Request(ushort command, byte[] bytes, params uint[] values)
        {
            var frame = new MemoryStream();
            var writer = new BinaryWriter(frame);
            writer.Write(0);
            writer.Write((ushort)port);
            writer.Write(command);
            foreach (uint value in values)
            {
                writer.Write(value);
            }
            writer.Write(bytes);
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((int)frame.Length - 4);
            frame.WriteTo(router.GetStream());
            var reader = new BinaryReader(router.GetStream());
            int count = reader.ReadInt32();
            uint result = reader.ReadUInt32();
            byte[] reply = reader.ReadBytes(count - 4);
            if (result != 0)
            {
                throw new AdsErrorException(result);
            }
            return new BinaryReader(new MemoryStream(reply));
        }

        public void Dispose()
        {
            router?.Dispose();
        }
    }

    public class AmsNetId
    {
        public static readonly AmsNetId Local = new AmsNetId();
    }

    public enum AdsState : short
    {
        Run = 5,
        Stop = 6
    }

    public class StateInfo(AdsState adsState, short deviceState)
    {
        public AdsState AdsState { get; } = adsState;
        public short DeviceState { get; } = deviceState;
    }

    public class AdsErrorException(uint code) : Exception($"ADS error 0x{code:X}");
}
