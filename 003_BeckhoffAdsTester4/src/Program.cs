/*
 * Reads a string from one PLC variable over ADS on local port 851, prints it, then writes a fixed
 * string into a second variable; both symbol handles are released at the end even if a step fails.
 */
using System;
using System.Buffers.Binary;
using TwinCAT;
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace BeckhoffAdsTester4
{
    class Program
    {
        static void Main(string[] args)
        {
            AdsClient adsClient = new AdsClient();
            adsClient.Connect(AmsNetId.Local,  851);//可以根据远端设备的ams net id连接通信

            // Zero means not created, so the finally block skips a handle whose creation threw.
            uint handle1 = 0;
            uint handle2 = 0;
            
            try
            {
                handle1 = adsClient.CreateVariableHandle("MAIN.s_value");
                handle2 = adsClient.CreateVariableHandle("MAIN.s_valuewritten");
                int maxSize = 80;
                byte[] buffer = new byte[maxSize];
                int length = adsClient.Read(handle1, buffer.AsMemory());

                PrimitiveTypeMarshaler marshaler = new PrimitiveTypeMarshaler(StringMarshaler.DefaultEncoding);
                
                string text = null;
                // The whole 80-byte buffer is decoded, not just the length bytes read.
                marshaler.Unmarshal(buffer.AsSpan(), out text);

                Console.WriteLine("读取到的字符串为：{0}", text);



                byte[] buf2 = new byte[maxSize];
                text = "Hello TwinCAT";
                // The text fills the start of a zeroed buffer; all 80 bytes are written.
                marshaler.Marshal(text, buf2.AsSpan());

                adsClient.Write(handle2,buf2.AsMemory());




            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
            }
            finally
            {
                // Runs even after an error, so the handles created are released.
                if (handle1 != 0)
                {
                    adsClient.DeleteVariableHandle(handle1);
                }
                if (handle2 != 0)
                {
                    adsClient.DeleteVariableHandle(handle2);
                }
            }
            


        }
    }
}
