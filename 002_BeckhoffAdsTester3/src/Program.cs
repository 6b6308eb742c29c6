/*
 * Connects an ADS client to the local router on port 851 and resolves handles for four MAIN
 * variables. It then reads three of those variables as uint, double and bool and prints them. The
 * finally block deletes whichever handles were created.
 */
#region Imports

using System;
using TwinCAT;
using TwinCAT.Ads;

#endregion

namespace BeckhoffAdsTester3
{
    class Program
    {
        static void Main(string[] args)
        {
            // 使用.net格式
            // 创建Ads客户端,并连接
            AdsClient client = new AdsClient();
            // Zero means no handle was obtained, so the finally block deletes only handles that
            // were actually created before any failure.
            uint hanIValue = 0;
            uint hanFValue = 0;
            uint hanBValue = 0;
            uint hanIValuewritten = 0;
            // Connect runs before the try, so if it throws, no handles exist yet and nothing needs
            // deleting.
            client.Connect(AmsNetId.Local, 851);
            try
            {
                uint ivalue = 0;
                double fvalue = 0;
                bool bvalue;

                // 创建PLC变量
                hanIValue = client.CreateVariableHandle("MAIN.i_value");
                hanFValue = client.CreateVariableHandle("MAIN.f_value");
                hanBValue = client.CreateVariableHandle("MAIN.b_value");
                hanIValuewritten = client.CreateVariableHandle("MAIN.i_valuewritten");

                // 读取PLC变量
                ivalue = (uint)client.ReadAny(hanIValue, typeof(uint));
                fvalue = (double)client.ReadAny(hanFValue, typeof(double));
                bvalue = (bool)client.ReadAny(hanBValue, typeof(bool));

                Console.WriteLine("读取到的变量值i_value为：{0}", ivalue);
                Console.WriteLine("读取到的变量值f_value为：{0}", fvalue);
                Console.WriteLine("读取到的变量值b_value为：{0}", bvalue);
            }
            finally
            {
                // 销毁PLC变量
                if (hanIValue != 0)
                {
                    client.DeleteVariableHandle(hanIValue);
                }
                if (hanFValue != 0)
                {
                    client.DeleteVariableHandle(hanFValue);
                }
                if (hanBValue != 0)
                {
                    client.DeleteVariableHandle(hanBValue);
                }
                if (hanIValuewritten != 0)
                {
                    client.DeleteVariableHandle(hanIValuewritten);
                }
            }

        }

    }
}
