// Stand-in for the SignalR hub that MainApp talks to: that hub is not in this tree.
// ProcessDto logs the Dto and answers the caller's ReceiveMessage; Subscribe streams the Dtos of
// DtoEventProvider to the caller until it calls Unsubscribe.
using ConfigurationLib;
using LogLib;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace SignalRHub
{
    public class ProgramSignalRHub
    {
        static void Main(string[] args)
        {
            Log.Instance.Info("SignalRHub started");
            Build(new Configuration().Get("SignalRHub:url")).Run();
        }

        /// <summary>
        /// The hub's web application, listening on url with the hub at /hub
        /// </summary>
        public static WebApplication Build(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Services.AddSignalR();
            var app = builder.Build();
            app.MapHub<DtoHub>("/hub");
            return app;
        }
    }
}
