/*
 * Entry point that builds a web host with the default builder's configuration, logging and server
 * setup plus the Startup class, then runs it until the host shuts down.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace BriteLio.Service
{
    public class Program
    {
        public static void Main(string[] args)
        {
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args)
        {
            return WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .Build();
        }
    }
}
