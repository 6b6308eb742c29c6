// Stands in for Beckhoff's TwinCAT.Ads library, which no registry here serves.
using System;
using System.Buffers.Binary;
using System.Text;
using TwinCAT.PlcOpen;

namespace TwinCAT.TypeSystem
{
    /// <summary>
    /// Converts PLC byte spans to .NET values and back: strings as Latin-1 ending at the first zero
    /// byte, TIME as little-endian unsigned milliseconds, and DATE as unsigned seconds after the
    /// Unix epoch.
    /// </summary>
    public class StringMarshaler
    {
        public static readonly Encoding DefaultEncoding = Encoding.Latin1;
    }

    public class PrimitiveTypeMarshaler(Encoding encoding)
    {
        public static readonly PrimitiveTypeMarshaler Default = new PrimitiveTypeMarshaler(StringMarshaler.DefaultEncoding);

        public void Unmarshal(ReadOnlySpan<byte> source, out string value)
        {
            int end = source.IndexOf((byte)0);
            value = encoding.GetString(end < 0 ? source : source[..end]);
        }

        public void Marshal(string value, Span<byte> target)
        {
            encoding.GetBytes(value, target);
        }

        public void Unmarshal(ReadOnlySpan<byte> source, out TIME value)
        {
            value = new TIME(TimeSpan.FromMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(source)));
        }

        public void Marshal(TimeSpan value, Span<byte> target)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(target, (uint)value.TotalMilliseconds);
        }

        public void Unmarshal(ReadOnlySpan<byte> source, out DATE value)
        {
            value = new DATE(DateTime.UnixEpoch.AddSeconds(BinaryPrimitives.ReadUInt32LittleEndian(source)));
        }

        public void Marshal(DateTime value, Span<byte> target)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(target, (uint)(value - DateTime.UnixEpoch).TotalSeconds);
        }
    }
}

namespace TwinCAT.PlcOpen
{
    public class TimeBase
    {
        public const int MarshalSize = 4;
    }

    public class DateBase
    {
        public const int MarshalSize = 4;
    }

    public class TIME(TimeSpan time)
    {
        public TimeSpan Time { get; } = time;
    }

    public class DATE(DateTime date)
    {
        public DateTime Date { get; } = date;

        public override string ToString()
        {
            return $"D#{Date:yyyy-MM-dd}";
        }
    }
}
