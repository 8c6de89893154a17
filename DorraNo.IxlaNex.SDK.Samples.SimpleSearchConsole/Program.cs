namespace DorraNo.IxlaNex.SDK.Samples.SimpleSearchConsole
{
    class Program
    {
        /// <summary>
        /// Main entry point to the application
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Start blocks until the search finishes or sign-in fails, then waits for a key press.
            new SearchConsole().Start();
        }
    }
}
