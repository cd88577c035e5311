// Stand-in for the MajesticSEO External RPC connector, which is not a package any registry here
// serves. It sends a command with its parameters and keys to the endpoint over HTTP and reads
// the XML reply: <Result Code="OK"> with <DataTable Name=".." Headers="a|b" param=".."> tables
// whose <Row> elements hold pipe-separated values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace MajesticSEO.External.RPC
{
    public class APIService
    {
        private readonly string _app_api_key;
        private readonly string _endpoint;

        public APIService(string appApiKey, string endpoint)
        {
            _app_api_key = appApiKey;
            _endpoint = endpoint;
        }

        public Response ExecuteOpenAppRequest(string command, Dictionary<string, string> parameters, string accessToken)
        {
            var query = new Dictionary<string, string>
            {
                { "app_api_key", _app_api_key },
                { "cmd", command },
                { "accesstoken", accessToken }
            };
            foreach (var parameter in parameters)
                query[parameter.Key] = parameter.Value;

            string url = _endpoint + "?" + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            using (var client = new WebClient())
                return new Response(XElement.Parse(client.DownloadString(url)));
        }
    }

    public class Response
    {
        private readonly XElement _root;

        public Response(XElement root)
        {
            _root = root;
        }

        public bool IsOK()
        {
            return (string)_root.Attribute("Code") == "OK";
        }

        /// <summary>
        /// The named table, or null when the reply has none of that name.
        /// </summary>
        public DataTable GetTableForName(string name)
        {
            var table = _root.Descendants("DataTable").FirstOrDefault(t => (string)t.Attribute("Name") == name);
            return table == null ? null : new DataTable(table);
        }
    }

    public class DataTable
    {
        private readonly XElement _table;

        public DataTable(XElement table)
        {
            _table = table;
        }

        /// <summary>
        /// The table's own attributes other than its name and headers.
        /// </summary>
        public Dictionary<string, string> GetTableParams()
        {
            return _table.Attributes()
                .Where(a => a.Name.LocalName != "Name" && a.Name.LocalName != "Headers")
                .ToDictionary(a => a.Name.LocalName, a => a.Value);
        }

        /// <summary>
        /// One dictionary a row, keyed by the headers.
        /// </summary>
        public List<Dictionary<string, string>> GetTableRows()
        {
            string[] headers = ((string)_table.Attribute("Headers") ?? "").Split('|');
            return _table.Elements("Row").Select(row =>
            {
                string[] values = row.Value.Split('|');
                var result = new Dictionary<string, string>();
                for (int i = 0; i < headers.Length; i++)
                    result[headers[i]] = i < values.Length ? values[i] : "";
                return result;
            }).ToList();
        }
    }
}
