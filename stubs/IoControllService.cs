// 替身：IO板（指示灯与人体感应器），本机没有这块板子。
// 灯的每次变化写到控制台；感应器的值取自工作目录下sensor文件里的数字，没有该文件时为0。
using System;
using System.IO;

namespace irisIoControll
{
    public class IoControllService
    {
        public void GreenOff()
        {
            Console.WriteLine("GreenOff");
        }

        public void RedOff()
        {
            Console.WriteLine("RedOff");
        }

        public void YellowOn()
        {
            Console.WriteLine("YellowOn");
        }

        public void setYellowFlash(bool flash)
        {
            Console.WriteLine("YellowFlash " + flash);
        }

        public int getSensorVal()
        {
            int val;
            try
            {
                return int.TryParse(File.ReadAllText("sensor").Trim(), out val) ? val : 0;
            }
            catch (IOException)
            {
                return 0;
            }
        }
    }
}
