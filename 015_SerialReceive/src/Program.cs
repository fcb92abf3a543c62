using System;
using System.IO.Ports;
using selmeria.v2101;

namespace SerialReceive
{
    class Program
    {
        static void Main(string[] args)
        {
            // Otherwise you need to define the Interface to the Serial Port
            SerialInterface.SetComPortInterface("COM2:", SerialInterface.SerialMode.RS232_MODE);

            SerialPort serial = new SerialPort("COM2:", 115200, Parity.None, 8, StopBits.One);
            // Set Handshake for TxD (RTS), RxD is always set by the driver
            serial.Handshake = Handshake.RequestToSend;
            // Subscribed before Open so no incoming data is missed.
            serial.DataReceived += new SerialDataReceivedEventHandler(serial_DataReceived);

            // Open COM2
            serial.Open();

            // Blocks the main thread until Enter; DataReceived runs on a worker thread meanwhile,
            // so received lines print while this waits.
            Console.ReadLine();

            serial.Close();
            serial = null;
        }

        static void serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serial = (SerialPort)sender;

            // ReadLine blocks until a full NewLine-terminated line arrives.
            Console.WriteLine("Recv:" + serial.ReadLine());
        }
    }
}
