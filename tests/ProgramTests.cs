using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using PlcStandIn;
using TwinCAT.Ads;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Raw bytes as the PLC serves them; d_value counts seconds after the Unix epoch, so
        /// 1703980800 reads as 2023-12-31.
        /// </summary>
        static readonly Dictionary<string, byte[]> variables = new()
        {
            ["MAIN.a"] = BitConverter.GetBytes(11u),
            ["MAIN.i_value"] = BitConverter.GetBytes(21u),
            ["MAIN.f_value"] = BitConverter.GetBytes(2.5),
            ["MAIN.b_value"] = [1],
            ["MAIN.i_valuewritten"] = new byte[4],
            ["MAIN.s_value"] = PlcString("Hi test"),
            ["MAIN.s_valuewritten"] = PlcString("an older and longer text"),
            ["MAIN.t_value"] = BitConverter.GetBytes(2250u),
            ["MAIN.d_value"] = BitConverter.GetBytes(1703980800u),
        };
        /// <summary>
        /// Command 5 overwrites both states, so a DeviceState that is still 3 after Tester2 means
        /// the program's control write carried 3.
        /// </summary>
        static readonly Plc plc = new Plc(variables) { DeviceState = 3 };

        /// <summary>
        /// Starts the listener once, so all tests share it and its one handle list.
        /// </summary>
        static ProgramTests()
        {
            plc.Start();
        }

        /// <summary>
        /// Zero-pads to 81 bytes: "Hi test" gives 7 text bytes followed by 74 zeros.
        /// </summary>
        static byte[] PlcString(string text)
        {
            return Encoding.Latin1.GetBytes(text.PadRight(81, '\0'));
        }

        /// <summary>
        /// Redirects the console, then calls the named assembly's entry point with empty args;
        /// anything the program throws arrives wrapped in TargetInvocationException.
        /// </summary>
        static string Run(string program, string input = "")
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            Assembly.Load(program).EntryPoint.Invoke(null, [new string[0]]);
            return output.ToString();
        }

        [Theory]
        [InlineData("\nx\nR\n", 3, AdsState.Run)]
        [InlineData("s\n", 1, AdsState.Stop)]
        public void Tester2AsksForRorSThenSetsStateAndReadsA(string input, int prompts, AdsState state)
        {
            string output = Run("BeckhoffAdsTester2", input);
            // n prompts split the output into n+1 pieces; "\nx\nR\n" gives two rejected lines
            // before R, hence 3 prompts.
            Assert.Equal(prompts, output.Split("请选择R或者S").Length - 1);
            Assert.Equal(state, (AdsState)plc.AdsState);
            Assert.Equal(3, plc.DeviceState);
            Assert.Contains("读取到的变量值为：11", output);
            Assert.True(plc.HandlesReleased);
        }

        [Fact]
        public void Tester3ReadsThreeValues()
        {
            string output = Run("BeckhoffAdsTester3");
            Assert.Contains("i_value为：21", output);
            // Interpolation uses the current culture, so this expects a decimal comma wherever
            // that culture has one.
            Assert.Contains($"f_value为：{2.5}", output);
            Assert.Contains("b_value为：True", output);
            variables.Remove("MAIN.b_value");
            Assert.Equal("ADS error 0x710", Assert.Throws<TargetInvocationException>(() => Run("BeckhoffAdsTester3")).InnerException.Message);
        }

        [Fact]
        public void Tester4ReadsAndWritesStringsOrPrintsRefusal()
        {
            Assert.Contains("读取到的字符串为：Hi test", Run("BeckhoffAdsTester4"));
            Assert.Equal(PlcString("Hello TwinCAT"), variables["MAIN.s_valuewritten"]);
            variables["MAIN.s_value"] = new byte[10];
            Assert.Contains("ADS error 0x705", Run("BeckhoffAdsTester4"));
            variables.Remove("MAIN.s_valuewritten");
            Assert.Contains("ADS error 0x710", Run("BeckhoffAdsTester4"));
            Assert.True(plc.HandlesReleased);
        }

        [Fact]
        public void Tester5ReadsAndWritesBackTimeAndDate()
        {
            string output = Run("BeckhoffAdsTester5");
            Assert.Contains("读取到的时间为：00:00:02.2500000", output);
            Assert.Contains("日期为：D#2023-12-31", output);
            // 2250 is 0x08CA, which is CA-08-00-00 in little-endian order, so the write-back kept
            // the value; 1703980800 likewise gives 00-AF-90-65.
            Assert.Contains("MAIN.t_value <- CA-08-00-00", output);
            Assert.Contains("MAIN.d_value <- 00-AF-90-65", output);
            variables.Remove("MAIN.d_value");
            Assert.Equal("ADS error 0x710", Assert.Throws<TargetInvocationException>(() => Run("BeckhoffAdsTester5")).InnerException.Message);
        }
    }
}
