// Stand-in for Xamarin.Forms.Maps (Geocoder): GET {VIRTUALTRACKER_SERVER}geocoding?address=... on the Server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        static readonly HttpClient client = new HttpClient();

        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            var server = Environment.GetEnvironmentVariable("VIRTUALTRACKER_SERVER");
            if (string.IsNullOrEmpty(server))
                server = "http://127.0.0.1:5080/";
            if (!server.EndsWith("/"))
                server += "/";
            // Unlike Xamarin.Forms, which asks the platform's geocoding service, this stub fetches
            // positions by HTTP from a configured server.
            var json = await client.GetStringAsync(server + "geocoding?address=" + Uri.EscapeDataString(address)).ConfigureAwait(false);
            var found = JsonConvert.DeserializeObject<List<Coordinates>>(json) ?? new List<Coordinates>();
            return found.Select(c => new Position(c.Latitude, c.Longitude)).ToList();
        }

        class Coordinates
        {
            public double Latitude { get; set; }

            public double Longitude { get; set; }
        }
    }
}
