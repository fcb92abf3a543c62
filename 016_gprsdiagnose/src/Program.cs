using System;

namespace gprs_diagnose
{
	class Program
	{
		static void Main(string[] args)
		{
			int index = 0;
			int testresult = 0;
			selmeria.w406.GPRS gprs = new selmeria.w406.GPRS();
			// GPRS.Diagnose() can be used to detect the hardware errors. When error bit is set to be 1. there is a hardware breakdown.
			testresult = gprs.Diagnose();			
			// Checks only the low eight bits, one failure per bit; higher bits of the result are
			// never reported, and a result of 0 prints nothing.
			for (index = 0; index < 8; index++)
			{
				// The masked value is either 0 or exactly 1 << index, so each case matches one
				// bit, e.g. 0x24 prints flow control then signal strength.
				switch (testresult & (1 << index))
				{
					case 1:
						Console.WriteLine("COM3: Error\n");
						break;
					case 2:
						Console.WriteLine("COM4: Error\n");
						break;
					case 4:
						Console.WriteLine("GPRS Module Flow Control Error\n");
						break;
					case 8:
						Console.WriteLine("PIN Code Error\n");
						break;
					case 16:
						Console.WriteLine("Temperature Error:\n");
						break;
					case 32:
						Console.WriteLine("Signal Strength Error\n");
						break;
					case 64:
						Console.WriteLine("Radio Band Error\n");
						break;
					case 128:
						Console.WriteLine("GPRS Module Error\n");
						break;
					default:
						break;
				}
			}
		}
	}
}
