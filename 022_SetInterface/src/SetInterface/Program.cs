/*
 * Runs a console menu loop where choice 1 reads a port number and a mode, builds a port name and
 * passes both to SetComPortInterface. It prints the port and mode only when that call returns
 * true. Entering 0 ends the program, and int.Parse throws on non-numeric input.
 */
using System;

namespace SetInterface
{
    class Program
    {
        static void Main(string[] args)
        {
			string sPortNum = "";
			string sPortMode = "";
			int nPortNum = 0;
			int nPortMode = 0 ;

            Console.WriteLine("Digitial In/Out Test Program");
			Console.WriteLine("\t (0) Exit Program");
			Console.WriteLine("\t (1) Set UART Mode");
			string sTmp = Console.ReadLine();
            int nMyFun = int.Parse(sTmp);

            // Only 0 exits; any other number matches no case and just waits for the next choice.
            while (nMyFun != 0)
            {


                switch (nMyFun)
                {
					case 1:
							Console.Write("Input the Port Number (1 ~ 4) = ");
							sPortNum =  Console.ReadLine();
							nPortNum = int.Parse(sPortNum);
							Console.Write("Input the mode value (0 or 3) = ");
							sPortMode = Console.ReadLine();
							nPortMode= int.Parse(sPortMode);
							// Entering 2 gives "COM2:".
							string port = "COM" + nPortNum + ":";
							// The enum cast takes any parsed integer, not just 0 or 3.
							if (selmeria.v2401.SerialInterface.SetComPortInterface(port, (selmeria.v2401.SerialInterface.SerialMode)nPortMode))
								Console.WriteLine("{0}={1}", port, (selmeria.v2401.SerialInterface.SerialMode)nPortMode);
							break;
				}

                sTmp = Console.ReadLine();
                nMyFun = int.Parse(sTmp);
            }
        }
    }
}
