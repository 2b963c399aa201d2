// Stand-in for the live update server (outside the product, not available): serves the manifests with their ALURC
// header, the Fixpack D/B zips with fpex.xml signed by its own DSA key, and answers report posts with ALURC: 0.
// Bound to 127.0.0.1 only; the client reaches it through UpdaterEnvironment's LiveUpdateServerUrl setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LiveUpdateServer
{
    public class ServedRequest
    {
        public string Method;
        public string Path;
        public WebHeaderCollection Headers;
        public string Body;
    }

    public class LiveUpdateServer : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly DSACryptoServiceProvider m_dsa = new DSACryptoServiceProvider(1024);
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> m_manifests = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ServedRequest> m_requests = new List<ServedRequest>();
        private Thread m_thread;

        public LiveUpdateServer()
        {
            m_listener.Start();
            this.Url = "http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/";
            this.ReportAlurc = "0";
        }

        /// <summary>
        /// Base address, ending with a slash.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// ALURC value sent back to report posts.
        /// </summary>
        public string ReportAlurc { get; set; }

        public List<ServedRequest> Requests
        {
            get
            {
                lock (m_requests)
                {
                    return new List<ServedRequest>(m_requests);
                }
            }
        }

        public void Start()
        {
            m_thread = new Thread(Serve);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void WritePublicKey(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, m_dsa.ToXmlString(false), Encoding.ASCII);
        }

        /// <summary>
        /// Answer GETs of path (e.g. "/ALU/fp.xml") with the ALURC header and the body.
        /// </summary>
        public void SetManifest(string path, string alurc, string body)
        {
            lock (m_manifests)
            {
                m_manifests[path] = new KeyValuePair<string, byte[]>(alurc, body == null ? new byte[0] : Encoding.UTF8.GetBytes(body));
            }
        }

        /// <summary>
        /// Serve a zip at path holding the files and an fpex.xml that lists them with the DSA signature
        /// over their RIPEMD160 hashes; extraXml goes into the FixpackExtension element.
        /// </summary>
        public void SetPackage(string path, IDictionary<string, string> files, bool breakSignature = false, string extraXml = "")
        {
            CompareInfo compare = new CultureInfo("en-US").CompareInfo;
            List<string> names = files.Keys.ToList();
            names.Sort((a, b) => compare.Compare(a, b));
            List<byte> hashes = new List<byte>();
            using (RIPEMD160 ripemd160 = RIPEMD160.Create())
            {
                foreach (string name in names)
                {
                    hashes.AddRange(ripemd160.ComputeHash(Encoding.UTF8.GetBytes(files[name])));
                }
            }
            byte[] digest = SHA1.Create().ComputeHash(hashes.ToArray());
            DSASignatureFormatter formatter = new DSASignatureFormatter(m_dsa);
            formatter.SetHashAlgorithm("SHA1");
            byte[] signature = formatter.CreateSignature(digest);
            if (breakSignature)
            {
                signature[0] ^= 0xFF;
            }
            Array.Reverse(signature);
            StringBuilder fpex = new StringBuilder("<FixpackExtension><Validation><Files>");
            foreach (string name in names)
            {
                fpex.Append("<File>").Append(name).Append("</File>");
            }
            fpex.Append("</Files><Pattern>").Append(Convert.ToBase64String(signature)).Append("</Pattern></Validation>");
            fpex.Append(extraXml).Append("</FixpackExtension>");

            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, string> file in files)
                    {
                        Write(zip, file.Key, file.Value);
                    }
                    Write(zip, "fpex.xml", fpex.ToString());
                }
                lock (m_files)
                {
                    m_files[path] = ms.ToArray();
                }
            }
        }

        public void Dispose()
        {
            try
            {
                m_listener.Stop();
            }
            catch (Exception)
            {
            }
        }

        private static void Write(ZipArchive zip, string name, string content)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread answer = new Thread(() =>
                {
                    try
                    {
                        using (client)
                        {
                            // Keep-alive: answer requests on the connection until the client closes it.
                            while (Answer(client.GetStream()))
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
                answer.IsBackground = true;
                answer.Start();
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        /// <summary>
        /// Serves one request; false once the client has closed the connection.
        /// </summary>
        private bool Answer(NetworkStream stream)
        {
            ServedRequest served = new ServedRequest();
            string[] requestLine = ReadLine(stream).Split(' ');
            if (requestLine.Length < 2)
            {
                return false;
            }
            served.Method = requestLine[0];
            served.Path = Uri.UnescapeDataString(requestLine[1].Split('?')[0]);
            served.Headers = new WebHeaderCollection();
            string header;
            while ((header = ReadLine(stream)).Length > 0)
            {
                int colon = header.IndexOf(':');
                served.Headers.Add(header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
            }
            int length = 0;
            int.TryParse(served.Headers["Content-Length"], out length);
            byte[] content = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(content, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            served.Body = Encoding.UTF8.GetString(content, 0, read);
            lock (m_requests)
            {
                m_requests.Add(served);
            }

            string status = "200 OK";
            string alurc = null;
            string contentType = "text/xml";
            byte[] body = new byte[0];
            KeyValuePair<string, byte[]> manifest;
            byte[] file;
            bool known;
            lock (m_manifests)
            {
                known = m_manifests.TryGetValue(served.Path, out manifest);
            }
            if (served.Method == "POST")
            {
                alurc = this.ReportAlurc;
            }
            else if (known)
            {
                alurc = manifest.Key;
                body = manifest.Value;
            }
            else
            {
                lock (m_files)
                {
                    known = m_files.TryGetValue(served.Path, out file);
                }
                if (known)
                {
                    contentType = "application/zip";
                    body = file;
                }
                else
                {
                    status = "404 Not Found";
                }
            }
            StringBuilder head = new StringBuilder("HTTP/1.1 " + status + "\r\n");
            head.Append("Content-Type: " + contentType + "\r\n");
            head.Append("Content-Length: " + body.Length + "\r\n");
            if (alurc != null)
            {
                head.Append("ALURC: " + alurc + "\r\n");
            }
            head.Append("\r\n");
            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
            return true;
        }
    }
}
