/*
 * Round-trips a PLC TIME and DATE variable over ADS: it reads each one through a symbol handle,
 * unmarshals the raw bytes to print the value, then marshals that same value back and writes it.
 * Handles are released in finally.
 */
using System;
using TwinCAT.Ads;
using TwinCAT.PlcOpen;
using TwinCAT.TypeSystem;

namespace BeckhoffAdsTester5
{
    class Program
    {
        // Test reading and writing TIME, DATE structures
        static void Main(string[] args)
        {
            var client = new AdsClient();
            client.Connect(AmsNetId.Local, 851);

            // Zero marks a handle not yet created, so finally skips deleting it if creation threw.
            uint timeHnd = 0;
            uint dateHnd = 0;
            try
            {
                timeHnd = client.CreateVariableHandle("MAIN.t_value");
                dateHnd = client.CreateVariableHandle("MAIN.d_value");
                // Each read and write slices these buffers to the type's MarshalSize, so only that
                // many bytes travel.
                byte[] buff = new byte[8];
                byte[] newBuff = new byte[8];

                // 读取示例
                client.Read(timeHnd, buff.AsMemory(0, TimeBase.MarshalSize));
                TIME time = null;
                PrimitiveTypeMarshaler.Default.Unmarshal(buff.AsSpan(0, TimeBase.MarshalSize), out time);
                var v1 = time.Time;
                Console.WriteLine("读取到的时间为：{0}", time.Time);

                // 写入示例
                PrimitiveTypeMarshaler.Default.Marshal(v1, newBuff.AsSpan());
                client.Write(timeHnd, newBuff.AsMemory(0, TimeBase.MarshalSize));

                // The buffer is reused here, and the slice bounds the read to DateBase.MarshalSize
                // bytes.
                client.Read(dateHnd, buff.AsMemory(0, DateBase.MarshalSize));
                DATE date = null;
                PrimitiveTypeMarshaler.Default.Unmarshal(buff.AsSpan(0, DateBase.MarshalSize), out date);
                var v2 = date.Date;
                Console.WriteLine("日期为：{0}", date);
                PrimitiveTypeMarshaler.Default.Marshal(v2, newBuff.AsSpan());
                client.Write(dateHnd, newBuff.AsMemory(0, DateBase.MarshalSize));
            }
            finally
            {
                if (timeHnd != 0)
                {
                    client.DeleteVariableHandle(timeHnd);
                }
                if (dateHnd != 0)
                {
                    client.DeleteVariableHandle(dateHnd);
                }
            }
        }
    }
}
