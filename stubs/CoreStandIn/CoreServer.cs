/*
 * Stand-in for the core system's socket service, which can't be had here. It answers the
 * connector's one-line requests from a JSON data file and applies each change in memory.
 *
 * A request is fields joined by '~': message id, command word, member, PIN, system user, system
 * password, then "H<path>" (a record path such as SHARE#0001:HOLD, segments joined by ':') and
 * "J<name>[=value]" fields. A reply is the message id, "~K0" and "~J<name>=<value>" for each field
 * asked, or the message id and "~K<code>~<text>" for an error.
 * Commands: INQ reads fields of a record or of each record in a list; FM sets fields on a record
 * (JFMTYPE=0 creates it); TRANSFER, CHECK and FEE post money from an account (JTRFMTYPE, JTRFMID),
 * TRANSFER to another (JTRTOTYPE, JTRTOID). Amounts are whole cents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CoreStandIn
{
    public class CoreServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private int lastLocator;

        public CoreServer(string dataFile, int port, string certificateName = null)
        {
            this.Data = JObject.Parse(File.ReadAllText(dataFile));
            if (!string.IsNullOrEmpty(certificateName))
            {
                this.certificate = MakeCertificate(certificateName);
            }

            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Task.Run(this.Accept);
        }

        public JObject Data { get; }

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        public JObject Member(string id) => (JObject)this.Data["Members"].FirstOrDefault(m => (string)m["ID"] == id);

        public void Dispose() => this.listener.Stop();

        private static X509Certificate2 MakeCertificate(string name)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(name);
            request.CertificateExtensions.Add(names.Build());
            using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await this.listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => this.Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (this.certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(this.certificate);
                        stream = ssl;
                    }

                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string request;
                    while ((request = reader.ReadLine()) != null)
                    {
                        var reply = this.Handle(request);
                        Console.WriteLine($"> {request}{Environment.NewLine}< {reply}");
                        var bytes = Encoding.ASCII.GetBytes(reply + "\n");
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException)
            {
                Console.WriteLine($"connection closed: {e.Message}");
            }
        }

        private string Handle(string request)
        {
            var parts = request.Split('~');
            var id = parts[0];
            if (parts.Length < 6)
            {
                return $"{id}~K9~Malformed request";
            }

            string path = null;
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var part in parts.Skip(6))
            {
                if (part.StartsWith("H"))
                {
                    path = part.Substring(1);
                }
                else if (part.StartsWith("J"))
                {
                    var equals = part.IndexOf('=');
                    fields.Add(equals < 0
                        ? new KeyValuePair<string, string>(part.Substring(1), null)
                        : new KeyValuePair<string, string>(part.Substring(1, equals - 1), part.Substring(equals + 1)));
                }
            }

            lock (this.Data)
            {
                if (parts[4] != (string)this.Data["Login"]["User"] || parts[5] != (string)this.Data["Login"]["Password"])
                {
                    return $"{id}~K1~Invalid system login";
                }

                var member = this.Member(parts[2]);
                if (member == null)
                {
                    return $"{id}~K2~Member not found";
                }

                if ((string)member["PREFERENCE"]["AUDIOACCESS"] != parts[3])
                {
                    return $"{id}~K3~Invalid PIN";
                }

                switch (parts[1])
                {
                    case "INQ":
                        return Inquire(id, Resolve(member, path, false), fields);
                    case "FM":
                        return this.Maintain(id, member, path, fields);
                    case "TRANSFER":
                    case "CHECK":
                    case "FEE":
                        return this.Post(id, parts[1], member, fields);
                    default:
                        return $"{id}~K9~Unknown command {parts[1]}";
                }
            }
        }

        /// <summary>
        /// Follows a path from the member. A keyed segment (SHARE#0001) picks a record from a list
        /// by ID or RECORDHANDLE, and ACCOUNT#id names the member itself. A sub-record that is not
        /// there is empty: created on the record when create is set, detached otherwise.
        /// </summary>
        private static JToken Resolve(JObject member, string path, bool create)
        {
            JToken current = member;
            foreach (var segment in (path ?? "").Split(':', StringSplitOptions.RemoveEmptyEntries))
            {
                var name = segment.Split('=')[0].Split('#');
                if (name[0] == "ACCOUNT")
                {
                    if (name.Length < 2 || name[1] != (string)member["ID"])
                    {
                        return null;
                    }

                    continue;
                }

                var next = ((JObject)current)[name[0]];
                if (name.Length > 1)
                {
                    current = (next as JArray)?.FirstOrDefault(r => (string)(r["ID"] ?? r["RECORDHANDLE"]) == name[1]);
                    if (current == null)
                    {
                        return null;
                    }
                }
                else if (next == null)
                {
                    current = create ? current[name[0]] = new JObject() : new JObject();
                }
                else
                {
                    current = next;
                }
            }

            return current;
        }

        private static string Inquire(string id, JToken record, List<KeyValuePair<string, string>> fields)
        {
            if (record == null)
            {
                return $"{id}~K5~Record not found";
            }

            var records = record as JArray ?? new JArray(record);
            var reply = new StringBuilder($"{id}~K0");
            foreach (var item in records)
            {
                foreach (var field in fields)
                {
                    reply.Append($"~J{field.Key}={(string)item[field.Key]}");
                }
            }

            return reply.ToString();
        }

        private string Maintain(string id, JObject member, string path, List<KeyValuePair<string, string>> fields)
        {
            var create = fields.Any(f => f.Key == "FMTYPE" && f.Value == "0");
            var record = Resolve(member, path, create) as JObject;
            if (record == null || (record.Parent == null && record != member))
            {
                return $"{id}~K5~Record not found";
            }

            if (create && record["LOCATOR"] == null)
            {
                record["LOCATOR"] = (++this.lastLocator).ToString(CultureInfo.InvariantCulture);
            }

            foreach (var field in fields.Where(f => f.Key != "FMTYPE"))
            {
                record[field.Key] = field.Value ?? "";
            }

            return $"{id}~K0";
        }

        private string Post(string id, string command, JObject member, List<KeyValuePair<string, string>> fields)
        {
            string Field(string name) => fields.FirstOrDefault(f => f.Key == name).Value;
            JObject Account(string type, string number) => Resolve(member, $"{(type == "L" ? "LOAN" : "SHARE")}#{number}", false) as JObject;

            var from = Account(Field("TRFMTYPE"), Field("TRFMID"));
            var to = command == "TRANSFER" ? Account(Field("TRTOTYPE"), Field("TRTOID")) : null;
            if (from == null || (command == "TRANSFER" && to == null))
            {
                return $"{id}~K5~Account not found";
            }

            var amount = long.Parse(command == "FEE" ? (string)this.Data["StopPaymentFee"] : Field("TRAMOUNT"), CultureInfo.InvariantCulture);
            if (amount <= 0 || long.Parse((string)from[Available(from)], CultureInfo.InvariantCulture) < amount)
            {
                return $"{id}~K4~Amount over the available balance";
            }

            Move(from, -amount);
            if (to != null)
            {
                Move(to, amount);
            }

            return $"{id}~K0~JTRDATE={DateTime.Today:MMddyyyy}";
        }

        /// <summary>
        /// Credits (amount above 0) or debits an account: a share's balance goes with the amount, a
        /// loan's owed balance against it; the available balance or credit goes with it for both.
        /// </summary>
        private static void Move(JObject account, long amount)
        {
            var loan = account["59"] != null;
            Add(account, loan ? "59" : "BALANCE", loan ? -amount : amount);
            Add(account, Available(account), amount);
        }

        private static string Available(JObject account) => account["59"] != null ? "AVAILABLECREDIT" : "AVAILABLEBALANCE";

        private static void Add(JObject account, string field, long amount)
        {
            account[field] = (long.Parse((string)account[field], CultureInfo.InvariantCulture) + amount).ToString(CultureInfo.InvariantCulture);
        }
    }
}
