/*
 * Lets the user start or stop the local TwinCAT PLC over ADS on port 851, then reads one PLC
 * variable and prints it. Input is lowercased, so "R" and "r" both match, and any other answer
 * prompts again. After the state change, the variable "MAIN.a" is resolved to a handle and read as
 * a uint. Format, overflow and argument exceptions print a message, and other exceptions propagate
 * after the finally block runs.
 */
using System;
using TwinCAT;
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace BeckhoffAdsTester2
{
    class Program
    {
        static void Main(string[] args)
        {
            //建立实例
            AdsClient client = new AdsClient();
            // Zero means no handle was created, and the finally block checks for it before
            // deleting.
            uint MainMachineRunHandle = 0;
            uint RunLightVent = 0;
            
            try
            {
                //Ads通讯的端口号851
                client.Connect(851);
                Console.WriteLine(" R为PLC运行   S为PLC停止");
                Console.WriteLine("\r\n请选择R或者S来控制PLC的状态");

                //通过键盘输入 R和S
                string command_control = Console.ReadLine().ToLower();
                bool handled = false;
                // Loops until the input is "r" or "s"; otherwise the default branch reads a new
                // line.
                do
                {
                    switch (command_control)
                    {
                        case "r":
                            // Passes back the current DeviceState from ReadState, so only the ADS
                            // state changes to Run.
                            client.WriteControl(new StateInfo(AdsState.Run, client.ReadState().DeviceState));
                            handled = true;
                            break;
                        case "s":
                            client.WriteControl(new StateInfo(AdsState.Stop, client.ReadState().DeviceState));
                            handled = true;
                            break;
                        default:
                            Console.WriteLine("请选择R或者S来控制PLC的状态");
                            command_control = Console.ReadLine().ToLower();
                            break;
                    }
                } while (!handled);

                

                //连接指定端口
                client.Connect(AmsNetId.Local, 851);
                MainMachineRunHandle = client.CreateVariableHandle("MAIN.a");

                // ReadAny returns an object, so the cast to uint needs the PLC value read as that
                // type.
                RunLightVent = (uint)client.ReadAny(MainMachineRunHandle, typeof(uint));

                Console.WriteLine("读取到的变量值为：{0}", RunLightVent);
            }
            catch (System.FormatException)
            {
                Console.WriteLine("发生了类型转换异常");
            }
            catch (System.OverflowException)
            {
                Console.WriteLine("发生了溢出异常");
            }
            catch (System.ArgumentException )
            {
                Console.WriteLine("发生了冲突");
            }

            finally
            {
                // Runs on both success and failure, so the handle and connection are always released.
                if (MainMachineRunHandle != 0)
                {
                    client.DeleteVariableHandle(MainMachineRunHandle);
                }
                client.Dispose();
            }
        }
    }
}
