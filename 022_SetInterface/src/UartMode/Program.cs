/*
 * Runs a console menu that shows or changes the interface mode of a serial port through one shared
 * ISerial object. For each request, the code opens the chosen port, reads or sets the mode, closes
 * the port, and prints the mode as a SerialMode name. The menu loop ends on a choice of 0 or on a
 * line that is not a number.
 */
using System;
using SELMERIA;
using selmeria.mxsp;

namespace UartMode
{
    class Program
    {
        /// <summary>
        /// Values count from 0, so a mode of 0 prints as RS232_MODE and 3 as RS485_4WIRE_MODE; a
        /// value outside 0 to 3 prints as the bare number.
        /// </summary>
        public enum SerialMode : byte { RS232_MODE, RS485_2WIRE_MODE, RS422_MODE, RS485_4WIRE_MODE };
        static void Main(string[] args)
        {
            int port = 1, mode = 1;
            System.Console.WriteLine("UART Mode Test Program");
            System.Console.WriteLine("\t (0) Exit Program");
            System.Console.WriteLine("\t (1) Display UART Mode");
            System.Console.WriteLine("\t (2) Set  UART Mode");
            string c;

            string inputValue = System.Console.ReadLine();
            int choice = Int32.Parse(inputValue);
            ISerial serial = new selmeria.mxsp.serial();
            // The first choice is read before the loop, so entering 0 at the start ends the program.
            while (choice != 0)
            {
                switch (choice)
                {
                    case 0:
                        break;

                    case 1:
                        System.Console.Write("Input the Port Number (1~2) = ");
                        c = System.Console.ReadLine();
                        port = Int32.Parse(c) ;
                        serial.mxsp_open(port); 
                        mode=serial.mxsp_get_interface();
                        serial.mxsp_close();
                        // The cast prints the enum name; for example, port 1 with mode 1 prints
                        // "COM1=RS485_2WIRE_MODE".
                        System.Console.WriteLine("COM{0}={1}", port, (SerialMode)mode);
                        break;

                    case 2:
                        System.Console.Write("Input the Port Number (1~2) = ");
                        c = System.Console.ReadLine();
                        port = Int32.Parse(c);
                        serial.mxsp_open(port);
                        System.Console.Write("Input the Mode value (0 ~ 3) = ");
                        c = System.Console.ReadLine();
                        // A mode that is no number becomes -1, which mxsp_set_interface refuses.
                        if (!Int32.TryParse(c, out mode))
                            mode = -1;
                        serial.mxsp_set_interface(mode);
                        // The mode is read back after setting, so the printed value is what the
                        // port reports rather than the number typed.
                        mode = serial.mxsp_get_interface();
                        serial.mxsp_close();
                        System.Console.WriteLine("COM{0}={1}", port, (SerialMode)mode);
                        break;

                    // Any number other than 1 or 2 does nothing, and the loop waits for the next
                    // choice.
                    default:
                        break;
                }

                // The menu is not printed again, so the next line typed is taken as the next
                // choice.
                inputValue = System.Console.ReadLine();
                try
                {
                    choice = Int32.Parse(inputValue);
                }
                catch
                {
                    // A choice that is not a number is treated as 0 and ends the loop.
                    choice = 0;
                }
            }
        }
    }
}
