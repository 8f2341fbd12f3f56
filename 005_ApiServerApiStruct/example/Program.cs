/*
 * Runs one client session against ApiServer: it stores a small data file and checks it, then
 * stores a passport and checks it by melt number. Every raw reply is printed.
 */
using System;
using System.Net.Http;
using System.Text;
using ApiServer.ApiStruct;
using DataClient.Struct;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// A client of ApiServer: stores a data file and a passport, then checks both.
    /// Argument: the server address, for example http://127.0.0.1:64400
    /// </summary>
    class Program
    {
        static HttpClient http;

        static T Post<T>(string action, object request)
        {
            // Blocks on Result, so each call finishes before the next is sent. The action is
            // relative to BaseAddress.
            var reply = http.PostAsync(action, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")).Result;
            string text = reply.Content.ReadAsStringAsync().Result;
            Console.WriteLine(action + ": " + text);
            return JsonConvert.DeserializeObject<T>(text);
        }

        static void Main(string[] args)
        {
            // The first argument, when given, replaces the default server on loopback port 64400.
            http = new HttpClient { BaseAddress = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:64400") };
            DateTime now = DateTime.Now;

            Post<DataCreateClient>("Data/create", new DataCreateApi { Status = true, DateAndTime = now, Name = "example.dat", Struct = Encoding.ASCII.GetBytes("example") });
            DataCheckClient data = Post<DataCheckClient>("Data/check", new DataCheckApi { Status = true, DateAndTime = now, Name = "example.dat" });
            Console.WriteLine("Data exists: " + data.Exist + ", size " + data.DataSize);

            var pasp = new Pasport { numVDP = 8, dStart = now.AddHours(-8), dEnd = now, hasPasport = true, nplav = "10-11495", splav = "VT3-1" };
            Post<PasportCreateClient>("Pasport/create", new PasportCreateApi { Status = true, Pasp = pasp });
            // Uses now, which is also the passport's dEnd, so the check looks in the same day the
            // create used. PaspSum is the sum of the stored bytes.
            PasportCheckClient check = Post<PasportCheckClient>("Pasport/check", new PasportCheckApi { Status = true, DateAndTime = now, Name = pasp.nplav });
            Console.WriteLine("Pasport exists: " + check.Exist + ", byte sum " + check.PaspSum);
        }
    }
}
