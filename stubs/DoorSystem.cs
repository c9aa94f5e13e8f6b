// 替身：门锁（设备），本机没有。开门时写"door open"到控制台并计数。
using System;

namespace irisRefactor.IrisDoor
{
    public static class DoorSystem
    {
        public static int openCount = 0;

        public static void open()
        {
            openCount++;
            Console.WriteLine("door open");
        }
    }
}
