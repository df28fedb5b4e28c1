// Stand-in for the assistant web service that Jeannie asks: a small HTTP server on this machine that
// answers each question (GET /?q=...) with a reply made from it. It listens on http://localhost:5000
// unless --urls names another address.
using Microsoft.AspNetCore.Builder;

public static class Assistant
{
    public static void Main(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        app.MapGet("/", (string q) => "You said " + q);
        app.Run();
    }
}
