/*
 * Switches COM3 to RS-232 mode through selmeria.v460.SerialInterface, opens it at 921600 baud 8N1
 * with RTS handshaking, writes the same ten-digit line ten times half a second apart, then closes
 * the port.
 */
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SerialSend
{
    class Program
    {
        static void Main(string[] args)
        {
            selmeria.v460.SerialInterface.SetComPortInterface("COM3:", selmeria.v460.SerialInterface.SerialMode.RS232_MODE);
            SerialPort SP = new SerialPort("COM3:", 921600, Parity.None, 8, StopBits.One);
            SP.Handshake = Handshake.RequestToSend;

            SP.Open();
            if (SP.IsOpen == true)
            {
                string data;

                for (int i = 0; i < 10; i++)
                {
                    data = "1234567890";
                    Console.WriteLine("Send:" + data);
                    // WriteLine appends the port's NewLine, "\n" by default, so each send is 11
                    // characters.
                    SP.WriteLine(data);
                    // Ten sends at 500 ms each make the loop take about five seconds.
                    Thread.Sleep(500);
                }
            }
            SP.Close();
            SP = null;
        }

    }
}
