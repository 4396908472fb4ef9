using eDocumentReader.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace eDocumentReader
{
    public class Startup
    {
        /// <summary>
        /// One Document is shared: BackgroundPrinter fills it and DocumentReaderController reads
        /// and clears it.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Document>();
            services.AddHostedService<BackgroundPrinter>();
            services.AddMvc();
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseMvc();
        }
    }
}
