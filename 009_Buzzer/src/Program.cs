/*
 * Calls BeepOn, blocks for 20 milliseconds, then calls BeepOff and exits.
 */
namespace Buzzer
{
    class Program
    {
        static void Main(string[] args)
        {
            selmeria.w406.Buzzer.BeepOn();
            System.Threading.Thread.Sleep(20);
            selmeria.w406.Buzzer.BeepOff();
        }
    }
}
