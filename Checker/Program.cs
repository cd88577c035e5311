/*
 * Command-line host: the first argument names the service, and the remaining arguments become
 * options, flags or addresses. CreateModule builds and initializes the matching module. Main
 * queues each address as a UrlAnalysis and blocks until the module raises Finished. Results go to
 * standard output as one JSON line each, while progress lines go to standard error, so standard
 * output carries only results. Ctrl+C calls Stop instead of ending the process, so the workers
 * finish their current address and Finished still releases Main.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;

using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Service.Serpstat;
using Checker.Services.Ahrefs;
using Checker.Services.Majestic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Checker
{
    /// <summary>
    /// Консольный запуск: создаёт модуль, запускает его на адресах и печатает результаты
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Printed to standard error, with exit code 2, when the service is unknown or no address
        /// is given.
        /// </summary>
        private const string _usage =
@"usage: mono Checker.exe SERVICE [options] URL...
SERVICE: bing serpstat ahrefs alexa dmoz majestic moz social html server webarchive whois
         ahrefs-subscription (prints the subscription info of --key)
options: --param CODE (repeatable)  --threads N  --delay MS  --attempts N  --proxy HOST:PORT (repeatable)
         --key KEY  --secret SECRET  --se LABEL  --mode LABEL  --scope LABEL
         --subnets (server)  --subdomains --user-agent UA --timeout MS (html)";

        /// <summary>
        /// Keeps every value of an option in order: Option reads the last one, while --param and
        /// --proxy use them all.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _options = new Dictionary<string, List<string>>();
        private static readonly HashSet<string> _flags = new HashSet<string>();

        private static int Main(string[] args)
        {
            // Модели языков лежат рядом с программой, а ищутся от рабочей папки
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var urls = new List<string>();
            string service = args.Length > 0 ? args[0] : null;

            // Starts at 1 because args[0] is the service name.
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                // --subnets and --subdomains take no value. Any other argument starting with --
                // consumes the next argument, except when it is last, in which case it is taken as
                // an address. For example, "html --threads 4 a.com" gives --threads = ["4"] and
                // addresses = ["a.com"].
                if (arg == "--subnets" || arg == "--subdomains")
                    _flags.Add(arg);
                else if (arg.StartsWith("--") && i + 1 < args.Length)
                {
                    if (!_options.ContainsKey(arg))
                        _options[arg] = new List<string>();
                    // The pre-increment consumes the value, so it is not read again as an address.
                    _options[arg].Add(args[++i]);
                }
                else
                    urls.Add(arg);
            }

            // Handled before module creation, so it needs neither addresses nor a known service.
            if (service == "ahrefs-subscription")
            {
                Console.WriteLine(JsonConvert.SerializeObject(AhrefsServiceAPI.GetSubscriptionInfo(Option("--key", ""))));
                return 0;
            }

            // The same array goes both to the module and to every UrlAnalysis.
            string[] parameters = _options.ContainsKey("--param") ? _options["--param"].ToArray() : new string[0];
            IAnalysis module = CreateModule(service, parameters);
            if (module == null || urls.Count == 0)
            {
                Console.Error.WriteLine(_usage);
                return 2;
            }

            // Main must wait here because the workers are background threads and would be cut off
            // when Main returns.
            var finished = new ManualResetEvent(false);
            var output_lock = new object();
            // NewResult fires on several worker threads; the lock keeps each result's
            // serialization and write together.
            module.NewResult += result => { lock (output_lock) Console.WriteLine(ToJson(result)); };
            module.StartWorking += (url, service_key) => Console.Error.WriteLine("{0}: {1}", service_key, url.Url);
            module.Finished += () => finished.Set();
            // e.Cancel = true keeps the process running, so Stop can end the workers in order and
            // Finished then sets the event.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; module.Stop(); };

            // ID is the address's position in the command line; the third address gets ID 2.
            module.Start(urls.Select((url, index) => new UrlAnalysis { ID = index, Url = url, Parameters = parameters }).ToArray());
            finished.WaitOne();
            return 0;
        }

        private static string Option(string name, string default_value)
        {
            // The last value wins, so "--key a --key b" gives "b".
            return _options.ContainsKey(name) ? _options[name].Last() : default_value;
        }

        private static int Number(string name, int default_value)
        {
            // int.Parse throws on a non-numeric value, which ends the program with an unhandled
            // exception.
            return int.Parse(Option(name, default_value.ToString()));
        }

        /// <summary>
        /// Создаёт и инициализирует модуль; null для неизвестного сервиса
        /// </summary>
        private static IAnalysis CreateModule(string service, string[] parameters)
        {
            // These are read before the service is checked, so a bad number throws even for an
            // unknown service.
            int threads = Number("--threads", 1);
            int delay = Number("--delay", 0);
            int attempts = Number("--attempts", 1);
            string key = Option("--key", "");
            string secret = Option("--secret", "");
            // One provider, built only when at least one --proxy is given, is shared by the
            // module's requests.
            var proxy_provider = _options.ContainsKey("--proxy") ? new ProxyProvider(_options["--proxy"]) : null;

            switch (service)
            {
                case "bing":
                    {
                        var module = new Checker.SE.Bing.BingService(service, parameters);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "serpstat":
                    {
                        string se = Option("--se", null);
                        // Without --se an empty string is passed; otherwise the label is mapped
                        // through Constants.SemRushCountries.
                        var module = new SerpstatService(service, parameters, key, se == null ? "" : Service.Serpstat.Constants.SemRushCountries[se]);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "ahrefs":
                    {
                        string mode = Option("--mode", null);
                        // Without --mode the module uses MODE.DOMAIN; otherwise the label is
                        // mapped through Constants.AhrefsModes.
                        var module = new AhrefsService(service, parameters, key, mode == null ? MODE.DOMAIN : Services.Ahrefs.Constants.AhrefsModes[mode]);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "alexa":
                    {
                        var module = new Checker.Services.Alexa.AlexaService(service);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "dmoz":
                    {
                        var module = new Checker.Services.Dmoz.DmozService(service);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "majestic":
                    {
                        string scope = Option("--scope", null);
                        // Without --scope the module uses SCOPE.ROOT_DOMAIN; otherwise the label
                        // is mapped through Constants.MajesticScope.
                        var module = new MajesticService(service, parameters, key, secret, scope == null ? SCOPE.ROOT_DOMAIN : Services.Majestic.Constants.MajesticScope[scope]);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "moz":
                    {
                        var module = new Checker.Services.Moz.MozService(service, key, secret);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "social":
                    {
                        var module = new Checker.Services.Social.SocialServices(service, parameters);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "html":
                    {
                        // The user agent defaults to "*", and null is passed in place of the
                        // parameters.
                        var module = new Checker.Site.HtmlAnalysis.HtmlAnalysis(service, null, _flags.Contains("--subdomains"), Option("--user-agent", "*"));
                        // This Initialize overload takes a request timeout between delay and
                        // attempts, with a default of 30000 ms.
                        module.Initialize(threads, delay, Number("--timeout", 30000), attempts, proxy_provider);
                        return module;
                    }
                case "server":
                    {
                        var module = new Checker.Site.Server.Server(service, _flags.Contains("--subnets"));
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "webarchive":
                    {
                        var module = new Checker.Site.WebArchive.WebArchive(service, parameters);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
                case "whois":
                    {
                        var module = new Checker.Site.Whois.WhoIs(service);
                        module.Initialize(threads, delay, attempts, proxy_provider);
                        return module;
                    }
            }
            // Reached for an unknown service and for a missing one (service is null), which makes
            // Main print usage.
            return null;
        }

        /// <summary>
        /// Результат одной строкой JSON; изображение печатается размером, IP-адрес текстом
        /// </summary>
        internal static string ToJson(IResult result)
        {
            var json = new JObject();
            // Reflection over the runtime type lists the concrete result's own public properties,
            // not only those of IResult.
            foreach (var property in result.GetType().GetProperties())
            {
                object value = property.GetValue(result, null);
                // An image is written as its size, for example "120x90", and an address as its
                // text.
                if (value is Image image)
                    json[property.Name] = image.Width + "x" + image.Height;
                else if (value is IPAddress)
                    json[property.Name] = value.ToString();
                else
                    json[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            // Formatting.None keeps each result on a single line.
            return json.ToString(Formatting.None);
        }
    }
}
