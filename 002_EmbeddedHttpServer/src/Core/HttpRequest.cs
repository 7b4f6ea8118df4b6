/*
 * Assembles one incoming HTTP request from text lines, then prepares its body and session. The
 * connection code feeds each line to Parse. Parse moves `_Step` from 1 (request line) to 2
 * (headers) to 0 (complete), and hands each finished header to `_ParseHeader`, which fills the
 * typed fields and the Headers collection. Once headers are complete, Finalize must run. It
 * records the remote endpoint and sets VersionPolaris from the user agent. It then wraps the body
 * stream, fills QueryData and attaches any existing session, relying on the chunked flag, length,
 * cookies and user agent that parsing stored.
 */
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Utils;
using LoadResources;
using logger;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TemplateObjet;

namespace EmbeddedHttpServer.Core
{
    public class HttpRequest
    {
        internal readonly HttpClientSlot _ClientSlot;

        private int _RequestLength;

        private long _ContentLength;

        private string _Origin;

        private string _ApiToken;

        private Stream _RequestBodyStream;

        private Uri _URI;

        private string _UserAgent = "unknown";

        private string _ContentType = "";

        private string _RootURI;

        private DateTime _IfModifiedSince = new DateTime(2000, 1, 1);

        private string _IfNoneMatch;

        internal HttpSession _Session;

        private Version _VersionPolaris;

        /// <summary>
        /// 1 means the request line is expected, 2 means header lines, and 0 means the blank line
        /// ended the header block (see `_Complete`).
        /// </summary>
        private int _Step = 1;

        private string _UriLine;

        /// <summary>
        /// Holds the header currently being read, so folded continuation lines can be joined to it
        /// before it is parsed.
        /// </summary>
        private StringBuilder _HeaderLine = new StringBuilder();

        private char[] _HeaderSeparator = { ':' };

        private HttpValues _QueryData = new HttpValues();

        private HttpValues _Cookies = new HttpValues();

        internal HttpHeadersCollection _Headers = new HttpHeadersCollection();

        internal string _RangeRequest;

        internal string _AuthorizationString;

        private string _Method = "";

        private string _Accept = "";

        private CultureInfo _Culture = CultureInfo.CurrentCulture;

        private bool _Chunked;

        internal IPEndPoint _RemoteEndPoint;

        private bool _KeepAlive;

        private HttpCompressionMethod _AcceptEncoding;

        public readonly ULog Logs;

        private string _RequestId;

        public ProgressTraitment Traitment { get; private set; }

        public int RequestLength => _RequestLength;

        public long ContentLength => _ContentLength;

        public string Origin => _Origin;

        public string ApiToken => _ApiToken;

        public Stream RequestBodyStream => _RequestBodyStream;

        public Uri URI => _URI;

        public string UserAgent => _UserAgent;

        /// <summary>
        /// Resolves a fixed host name by DNS on every read and reports whether the remote address
        /// is among its addresses; any lookup failure yields false.
        /// </summary>
        public bool IsProxy
        {
            get
            {
                try
                {
                    IPAddress[] hostAddresses = Dns.GetHostAddresses("proxysync.example");
                    foreach (IPAddress other in hostAddresses)
                    {
                        if (RemoteEndpoint.Address.Equals(other))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string ContentType => _ContentType;

        public string RootURI
        {
            get
            {
                if (_RootURI == null)
                {
                    _RootURI = _URI.ToString();
                    int pathStart = _RootURI.IndexOf('/', 8);
                    if (pathStart > 0)
                    {
                        _RootURI = _RootURI.Substring(0, pathStart + 1);
                    }
                }
                return _RootURI;
            }
        }

        public DateTime IfModifiedSince => _IfModifiedSince;

        public string IfNoneMatch => _IfNoneMatch;

        public HttpSession Session => _Session;

        public Version VersionPolaris => _VersionPolaris;

        internal bool _Complete => _Step == 0;

        public HttpValues QueryData => _QueryData;

        public HttpValues Cookies => _Cookies;

        public string RangeRequest => _RangeRequest;

        public string AuthorizationString => _AuthorizationString;

        public HttpHeadersCollection Headers => _Headers;

        public bool IsSSL => _ClientSlot._AccessPoint.IsSSL;

        public IPEndPoint RemoteEndpoint => _RemoteEndPoint;

        public LinkType LinkType => _ClientSlot._LinkType;

        public bool KeepAlive => _KeepAlive;

        public string Method => _Method;

        public string Accept => _Accept;

        public HttpCompressionMethod AcceptEncoding => _AcceptEncoding;

        public HttpServer HttpServer => _ClientSlot._AccessPoint._HttpServer;

        internal HttpRequest(HttpClientSlot clientSlot, ProgressTraitment tt, ULog logs)
        {
            _ClientSlot = clientSlot;
            this.Traitment = tt;
            this.Logs = logs;
        }

        internal void _DisableKeepAlive()
        {
            _KeepAlive = false;
        }

        /// <summary>
        /// Must follow a complete Parse, since the body wrapper and the version check read
        /// `_Chunked`, `_ContentLength` and `_UserAgent`.
        /// </summary>
        internal async Task Finalize(TcpClient client, Stream requestBodyReader)
        {
            _RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
            if (_UserAgent != null)
            {
                // Substring(8) skips "polaris" plus one separator character, so "polaris/5.2.1"
                // parses "5.2.1"; an unparsable remainder leaves VersionPolaris null.
                if (_UserAgent.StartsWith("polaris", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (Version.TryParse(_UserAgent.Substring(8), out Version version))
                    {
                        _VersionPolaris = version;
                    }
                }
                else if (_UserAgent == "" || _UserAgent == "unknow" || _UserAgent == "unknown")
                {
                    _VersionPolaris = new Version(5, 15, 0, 0);
                }
            }
            // Without chunked transfer encoding, the length limit is `_ContentLength`, which stays
            // 0 when no Content-Length header arrived.
            _RequestBodyStream = !_Chunked ? new CappedStream(requestBodyReader, _ContentLength) : new ChunkedReadStream(requestBodyReader);
            // When filling the query data reports true, the body is closed and dropped, so later
            // readers see a null RequestBodyStream.
            if (await _QueryData.FillFromRequestAsync(this))
            {
                _RequestBodyStream.Close();
                _RequestBodyStream = null;
            }
            // Runs after QueryData is filled because the query's "sessionId" takes precedence over
            // the "SESSION_ID" cookie; an empty id from either source is ignored.
            HttpSessionsManager sessionsManager = HttpServer._SessionsManager;
            if (sessionsManager != null)
            {
                string sessionId = QueryData["sessionId"];
                if (sessionId == null)
                {
                    sessionId = Cookies["SESSION_ID"];
                }
                if (sessionId != null && sessionId != "")
                {
                    _Session = sessionsManager.FetchById(sessionId);
                    if (_Session != null)
                    {
                        _Session.UpdateLastUsed(_RemoteEndPoint.Address);
                        _Session.SetLogInformation(Logs);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the session attached in Finalize, refreshing its last use with this request's
        /// address; passing null detaches it. Needs Finalize to have set the remote endpoint.
        /// </summary>
        public void ReinitSession(HttpSession session)
        {
            _Session = session;
            if (session != null)
            {
                session.UpdateLastUsed(_RemoteEndPoint.Address);
                session.SetLogInformation(Logs);
            }
        }

        /// <summary>
        /// Returns false only for a request line with no space. An unknown verb throws; all other
        /// lines return true.
        /// </summary>
        public bool Parse(string lineToParse)
        {
            // Adds the length of each line as passed in, so the total excludes line terminators;
            // ToString reports it as the request size.
            _RequestLength += lineToParse.Length;
            // A blank line ends the headers. It flushes the last pending header, which was held
            // until now.
            if (lineToParse.Length == 0)
            {
                _ParseHeader();
                if (_URI == null)
                {
                    _URI = new Uri("http://default" + _UriLine);
                }
                _Step = 0;
            }
            else if (_Step == 2)
            {
                // A line starting with a tab or space continues the previous header and is
                // appended to it. Any other line first parses the pending header, then starts a
                // new one.
                if (lineToParse[0] != '\t' && lineToParse[0] != ' ')
                {
                    _ParseHeader();
                }
                _HeaderLine.Append(lineToParse.Trim());
            }
            else
            {
                string[] requestLine = lineToParse.Split(' ');
                if (requestLine.Length <= 1)
                {
                    return false;
                }
                // The verb is upper-cased before the check, so "get" is accepted as GET.
                _Method = requestLine[0].ToUpper();
                switch (_Method)
                {
                    case "GET":
                    case "PUT":
                    case "HEAD":
                    case "POST":
                    case "PATCH":
                    case "TRACE":
                    case "CONNECT":
                    case "OPTIONS":
                    case "DELETE":
                        {
                            // An absolute target is used directly. A relative one is kept in
                            // `_UriLine` until the Host header or the blank line supplies the URI.
                            if (requestLine[1].StartsWith("http://", StringComparison.InvariantCulture) || requestLine[1].StartsWith("https://", StringComparison.InvariantCulture))
                            {
                                _URI = new Uri(requestLine[1]);
                            }
                            else
                            {
                                _UriLine = requestLine[1];
                            }
                            _Step = 2;
                            break;
                        }
                    default:
                        throw new Exception(LoadPack.StringFormat("Erreur de protocole HTTP : verbe '{0}' inconnu !", _Method));
                }
            }
            return true;
        }

        private void _ParseHeader()
        {
            if (_HeaderLine.Length == 0)
            {
                return;
            }
            // Splits at the first colon only, so "Host: a:8080" keeps "a:8080" as the value; a
            // line with no colon gets an empty value.
            string[] header = _HeaderLine.ToString().Split(_HeaderSeparator, 2);
            _HeaderLine = new StringBuilder();
            string name = header[0].Trim().ToLower();
            string value = "";
            if (header.Length > 1)
            {
                value = header[1].Trim();
            }
            switch (name)
            {
                case "accept":
                    _Accept = value;
                    break;
                case "host":
                    {
                        if (_UriLine == null)
                        {
                            break;
                        }
                        StringBuilder uriBuilder = new StringBuilder();
                        if (IsSSL)
                        {
                            uriBuilder.Append("https://");
                        }
                        else
                        {
                            uriBuilder.Append("http://");
                        }
                        uriBuilder.Append(value.Trim().ToLower());
                        uriBuilder.Append(_UriLine);
                        _URI = new Uri(uriBuilder.ToString());
                        break;
                    }
                case "connection":
                    // Any value other than keep-alive, case-insensitively, turns keep-alive off;
                    // with no Connection header it stays false.
                    if (value.ToLower() == "keep-alive")
                    {
                        _KeepAlive = true;
                    }
                    else
                    {
                        _KeepAlive = false;
                    }
                    break;
                case "origin":
                    _Origin = value;
                    break;
                case "user-agent":
                    _UserAgent = value;
                    break;
                case "content-type":
                    _ContentType = value.Trim().ToLower();
                    break;
                case "content-length":
                    // Convert.ToInt64 throws on a non-numeric value, and the exception escapes
                    // Parse.
                    _ContentLength = Convert.ToInt64(value);
                    break;
                case "if-modified-since":
                    // Requires the RFC 1123 form, for example "Sun, 06 Nov 1994 08:49:37 GMT"; any
                    // other format throws. Without the header the initial value remains.
                    _IfModifiedSince = DateTime.ParseExact(value, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    break;
                case "if-none-match":
                    _IfNoneMatch = value.Trim();
                    break;
                case "cookie":
                    {
                        // Each non-empty part between semicolons is handed to the cookie
                        // collection, so "a=1; b=2;" yields two calls.
                        string[] cookies = value.Split(';');
                        for (int j = 0; j < cookies.Length; j++)
                        {
                            string cookie = cookies[j].Trim();
                            if (cookie != "")
                            {
                                _Cookies.GetFromCookieString(cookie);
                            }
                        }
                        break;
                    }
                case "accept-encoding":
                    {
                        string[] encodings = value.Split(',');
                        for (int i = 0; i < encodings.Length; i++)
                        {
                            // Tokens must equal gzip or deflate exactly after trimming. A token
                            // carrying parameters such as "gzip;q=1" sets no flag.
                            switch (encodings[i].Trim())
                            {
                                case "gzip":
                                    _AcceptEncoding |= HttpCompressionMethod.gzip;
                                    break;
                                case "deflate":
                                    _AcceptEncoding |= HttpCompressionMethod.deflate;
                                    break;
                            }
                        }
                        break;
                    }
                case "bytes":
                case "range":
                    _RangeRequest = value.Trim();
                    break;
                case "transfer-encoding":
                    if (value.Trim().ToLower() == "chunked")
                    {
                        _Chunked = true;
                    }
                    break;
                case "authorization":
                    _AuthorizationString = value.Trim();
                    break;
            }
            // Every header is stored under its lower-cased name, including those already copied
            // into typed fields above.
            Headers.Add(name, value);
        }

        /// <summary>
        /// On an SSL access point this is the port of the request URI; otherwise the client slot
        /// chooses one.
        /// </summary>
        public int GetSSLPort()
        {
            if (_ClientSlot._AccessPoint._IsSSL)
            {
                return _URI.Port;
            }
            return _ClientSlot.GuessBestSSLPort();
        }

        public override string ToString()
        {
            // Built once and cached, but only once a URI exists; before that each call returns
            // "?".
            if (_RequestId == null && _URI != null)
            {
                string uri = _URI.ToString();
                if (uri.Length > 1000)
                {
                    uri = uri.Substring(0, 1000) + "…";
                }
                string unit = "o";
                // Divides by 1000 at most twice. For example, 2500 characters gives 2.5 with unit
                // "ko", formatted with F2 as "2.50ko."; below 1001 the count is shown as an
                // integer with "o".
                double size = _RequestLength;
                if (size > 1000.0)
                {
                    size /= 1000.0;
                    unit = "ko";
                }
                if (size > 1000.0)
                {
                    size /= 1000.0;
                    unit = "mo";
                }
                if (unit == "o")
                {
                    _RequestId = $"{_Method} {uri} ({(int)size}{unit}.)";
                }
                else
                {
                    _RequestId = $"{_Method} {uri} ({size:F2}{unit}.)";
                }
            }
            if (_RequestId != null)
            {
                return _RequestId;
            }
            return "?";
        }
    }
}
