/*
 * Runs one search from the command-line query, login and password. It prints the engine name, each
 * progress value as a percentage and each find as a tab-separated link, URL and path. Fewer than
 * three arguments, or any exception from the search, prints a message and exits with 1; otherwise
 * it exits with 0.
 */
using System;
using Sites.Search;

namespace ralrovan
{
    public static class Program
    {
        //-- Main(args)
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Ralrovan <query> <login> <password>");
                return 1;
            }
            UfsSearchEngine engine = new UfsSearchEngine();
            Console.WriteLine(engine.Name);
            engine.SearchProgressEvent += (sender, e) => Console.WriteLine(e.Progress + "%");
            engine.SearchFoundEvent += (sender, e) => Console.WriteLine(e.Link + "\t" + e.Url + "\t" + e.Path);
            try
            {
                engine.Search(args[0], args[1], args[2]);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
