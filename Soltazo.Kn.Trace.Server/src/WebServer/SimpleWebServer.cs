using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Web;

namespace Soltazo.Kn.Trace.Server.WebServer
{
    /// <summary>
    /// Minimal HTTP server that answers GET requests through the GetContent event, one connection
    /// at a time on a background thread.
    /// </summary>
    public class SimpleWebServer
    {
        private TcpListener myListener;
        private int port;
        private bool started = false;

        public SimpleWebServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Událost, ke které se pomocí += napojuje adresát zprávy; vyvolá se při každém požadavku GET.
        /// </summary>
        public event EventHandler<GetDataEventArgs> GetContent;

        public int Port
        {
            get { return this.port; }
        }

        public void Start()
        {
            // A second Start call does nothing.
            if (this.started)
            {
                return;
            }

            this.started = true;

            this.myListener = new TcpListener(this.port);
            this.myListener.Start();

            Thread th = new Thread(new ThreadStart(StartListen));
            // A background thread does not keep the process alive.
            th.IsBackground = true;
            th.Start();
        }

        protected string FireGetContent(string file, string dir, out int code, out string mime)
        {
            // Without subscribers the answer is an empty 404. All subscribers get the same
            // arguments, so the last one to set a value wins.
            if (GetContent != null)
            {
                var e = new GetDataEventArgs(file, dir);

                GetContent(this, e);

                code = e.Code;
                mime = e.Mime;
                return e.Data;
            }

            code = 404;
            mime = "text/plain";
            return string.Empty;
        }

        /// <summary>
        /// Metoda SendHeader sestaví a odešle hlavičku odpovědi
        /// </summary>
        /// <param name="httpVersion">Protokol, Typicky HTTP v1.0 nebo HTTP v1.1</param>
        /// <param name="totBytes">Celková délka tělesa odpovědi v bajtech</param>
        /// <param name="statusCode">HTTP odpověď typicky 200 OK, ale může to být i třeba 401 Unauthorized </param>
        /// <param name="mime">Typ odpovědi MIME</param>
        /// <param name="socket">Připojení v síti, kam se hlavička odešle</param>
        private void SendHeader(string httpVersion, int totBytes, string statusCode, string mime, ref Socket socket)
        {
            StringBuilder Buf = new StringBuilder();

            // statusCode must start with a space because it follows httpVersion directly:
            // "HTTP/1.1" + " 200 OK".
            Buf = Buf.Append(httpVersion + statusCode + "\r\n");

            Buf = Buf.Append("Server: SOLTAZO.WebServer\r\n");
            Buf = Buf.Append(string.Format("Content-Type: {0}\r\n", mime));
            Buf = Buf.Append("Accept-Ranges: bytes\r\n");
            // Spojení se po odpovědi zavírá, klient ho tedy nesmí použít znovu.
            Buf = Buf.Append("Connection: close\r\n");
            // totBytes counts body bytes after UTF-8 encoding, not characters.
            Buf = Buf.Append("Content-Length: " + totBytes + "\r\n\r\n");

            // Převod z kódu na četbu
            Byte[] bHeader = Encoding.ASCII.GetBytes(Buf.ToString());

            SendToBrowser(bHeader, ref socket);
        }

        private void SendToBrowser(String sData, ref Socket socket)
        {
            SendToBrowser(Encoding.ASCII.GetBytes(sData), ref socket);
        }

        private void SendToBrowser(Byte[] sendData, ref Socket socket)
        {
            // Send errors are swallowed; the caller closes the socket in any case.
            try
            {
                if (socket.Connected)
                {
                    socket.Send(sendData, sendData.Length, SocketFlags.None);
                }
            }
            catch
            {
            }
        }

        private void StartListen()
        {
            while (true)
            {
                //wait for new connection
                Socket socket = myListener.AcceptSocket();

                if (socket.Connected)
                {
                    // Only one Receive of at most 1024 bytes is read, so the request line must
                    // arrive within it.
                    Byte[] incomingBuffer = new Byte[1024];
                    int i;
                    try
                    {
                        i = socket.Receive(incomingBuffer, incomingBuffer.Length, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        socket.Close();
                        continue;
                    }

                    // The whole buffer is decoded, so sBuffer is always 1024 characters long and
                    // Substring(0, 3) cannot throw; unfilled bytes become NUL characters.
                    string sBuffer = Encoding.ASCII.GetString(incomingBuffer);

                    if (sBuffer.Substring(0, 3) != "GET")
                    {
                        socket.Close();
                        continue;
                    }

                    int iHTTP = sBuffer.IndexOf("HTTP", 1);
                    // There must be room for the 8-character version, such as "HTTP/1.1".
                    if (iHTTP < 1 || iHTTP + 8 > sBuffer.Length)
                    {
                        socket.Close();
                        continue;
                    }

                    string sHttpVersion = sBuffer.Substring(iHTTP, 8);

                    // Nalézt/extrahovat samotný název GET souboru
                    string sData = sBuffer.Substring(0, iHTTP - 1);

                    // Náhrada za lepší opačné lomítko
                    sData = sData.Replace("\\", "/");

                    // Adresář se získá jako poslední složka / ústřední výskyt v řetězci - 1
                    int indexOfLastSlash = sData.LastIndexOf("/") + 1;

                    // For "GET /tiles/a/b.png HTTP/1.1", sData is "GET /tiles/a/b.png" and sFile
                    // is "b.png".
                    string sFile = sData.Substring(indexOfLastSlash);

                    int indexOfFirstSlash = sData.IndexOf("/");
                    // The - 3 assumes the first slash at index 4, right after "GET ", so the
                    // substring ends on the last slash. "/tiles/a/" becomes dir "tiles/a", and
                    // "GET /b.png" gives an empty dir.
                    int dirLength = sData.LastIndexOf("/") - 3;
                    if (indexOfFirstSlash < 0 || dirLength < 0 || indexOfFirstSlash + dirLength > sData.Length)
                    {
                        socket.Close();
                        continue;
                    }

                    string dir = sData.Substring(indexOfFirstSlash, dirLength).Trim(new char[] { '/' });

                    // Získat mime a kód kódování
                    string mime;
                    int code;

                    string body;
                    try
                    {
                        body = FireGetContent(sFile, dir, out code, out mime);
                    }
                    catch (Exception ex)
                    {
                        // Selhání obsluhy odpoví kódem 500 s textem výjimky a naslouchání běží dál.
                        code = 500;
                        mime = "text/plain";
                        body = ex.ToString();
                    }

                    // The body is sent as UTF-8, while the header is ASCII.
                    var bBody = Encoding.UTF8.GetBytes(body);

                    // GetStatusDescription supplies the reason phrase; 200 gives "OK".
                    SendHeader(sHttpVersion, bBody.Length, string.Format(" {0} {1}", code, HttpWorkerRequest.GetStatusDescription(code)), mime, ref socket);
                    SendToBrowser(bBody, ref socket);
                    socket.Close();
                }
            }
        }

    }
}
