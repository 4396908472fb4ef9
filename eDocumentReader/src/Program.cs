using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace eDocumentReader
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// The web host of the service; its URL comes from the host's usual settings (--urls).
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();
    }
}
