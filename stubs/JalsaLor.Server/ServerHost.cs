// Stand-in for the JalsaLor back-end (not part of the app): builds the web app with the
// /Mobile/ endpoint (BaseModel's protocol), the /chat SignalR hub and the seeded store.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JalsaLor.Server
{
    public static class ServerHost
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static WebApplication Create(string url, string seedFile = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton(new Store(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
            builder.Services.AddSingleton<MobileApi>();

            WebApplication app = builder.Build();
            app.MapPost("/Mobile", HandleMobile);
            app.MapHub<ChatHub>("/chat");
            return app;
        }

        private static async Task HandleMobile(HttpContext context, MobileApi api)
        {
            List<List<string>> reply;
            try
            {
                List<List<string>> request = await JsonSerializer.DeserializeAsync<List<List<string>>>(context.Request.Body);
                reply = await api.Handle(request);
            }
            catch (JsonException)
            {
                reply = new List<List<string>> { new List<string> { "Bad request" } };
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(reply, _jsonOptions));
        }
    }
}
