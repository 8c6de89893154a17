/*
 * Entry point that creates the console sample and runs its blocking Start.
 */
namespace DorraNo.IxlaNex.SDK.Samples.SimpleWireSourcesDisplayConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            new SimpleWireSourcesDisplayConsole().Start();
        }
    }
}
