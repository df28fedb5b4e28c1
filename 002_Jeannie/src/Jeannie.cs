using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Jeannie
{
    /// <summary>
    /// Asks the assistant web service for the reply to what the user said. The service's address is
    /// the setting JEANNIE_SERVICE (an environment variable), http://localhost:5000/ where it is unset.
    /// </summary>
    public static class Jeannie
    {
        private static readonly HttpClient client = new HttpClient();

        public static Task<string> Handle(string text)
        {
            string service = Environment.GetEnvironmentVariable("JEANNIE_SERVICE") ?? "http://localhost:5000/";
            return client.GetStringAsync(service + "?q=" + Uri.EscapeDataString(text));
        }
    }
}
