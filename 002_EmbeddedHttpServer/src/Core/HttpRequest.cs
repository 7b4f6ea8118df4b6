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

        private int _Step = 1;

        private string _UriLine;

        private StringBuilder _HeaderLine = new StringBuilder();

        private char[] _HeaderSeparator = new char[1]
        {
            ':'
        };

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
                    int num = _RootURI.IndexOf('/', 8);
                    if (num > 0)
                    {
                        _RootURI = _RootURI.Substring(0, num + 1);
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

        internal async Task Finalize(TcpClient client, Stream requestBodyReader)
        {
            _RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
            if (_UserAgent != null)
            {
                if (_UserAgent.StartsWith("polaris", StringComparison.InvariantCultureIgnoreCase))
                {
                    Version result = null;
                    if (Version.TryParse(_UserAgent.Substring(8), out result))
                    {
                        _VersionPolaris = result;
                    }
                }
                else if (_UserAgent == "" || _UserAgent == "unknow" || _UserAgent == "unknown")
                {
                    _VersionPolaris = new Version(5, 15, 0, 0);
                }
            }
            _RequestBodyStream = ((!_Chunked) ? ((Stream)new CappedStream(requestBodyReader, _ContentLength)) : ((Stream)new ChunkedReadStream(requestBodyReader)));
            if (await _QueryData.FillFromRequestAsync(this))
            {
                _RequestBodyStream.Close();
                _RequestBodyStream = null;
            }
            HttpSessionsManager sessionsManager = HttpServer._SessionsManager;
            if (sessionsManager != null)
            {
                string text = QueryData["sessionId"];
                if (text == null)
                {
                    text = Cookies["SESSION_ID"];
                }
                if (text != null && text != "")
                {
                    _Session = sessionsManager.FetchById(text);
                    if (_Session != null)
                    {
                        _Session.UpdateLastUsed(_RemoteEndPoint.Address);
                        _Session.SetLogInformation(Logs);
                    }
                }
            }
        }

        public void ReinitSession(HttpSession session)
        {
            _Session = session;
            if (session != null)
            {
                session.UpdateLastUsed(_RemoteEndPoint.Address);
                session.SetLogInformation(Logs);
            }
        }

        public bool Parse(string lineToParse)
        {
            _RequestLength += lineToParse.Length;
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
                if (lineToParse[0] != '\t' && lineToParse[0] != ' ')
                {
                    _ParseHeader();
                }
                _HeaderLine.Append(lineToParse.Trim());
            }
            else
            {
                string[] array = lineToParse.Split(' ');
                if (array.Length <= 1)
                {
                    return false;
                }
                _Method = array[0].ToUpper();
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
                            if (array[1].StartsWith("http://", StringComparison.InvariantCulture) || array[1].StartsWith("https://", StringComparison.InvariantCulture))
                            {
                                _URI = new Uri(array[1]);
                            }
                            else
                            {
                                _UriLine = array[1];
                            }
                            _ = array.Length;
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
            string[] array = _HeaderLine.ToString().Split(_HeaderSeparator, 2);
            _HeaderLine = new StringBuilder();
            string text = array[0].Trim().ToLower();
            string text2 = "";
            if (array.Length > 1)
            {
                text2 = array[1].Trim();
            }
            switch (text)
            {
                case "accept":
                    _Accept = text2;
                    break;
                case "host":
                    {
                        if (_UriLine == null)
                        {
                            break;
                        }
                        StringBuilder stringBuilder = new StringBuilder();
                        if (IsSSL)
                        {
                            stringBuilder.Append("https://");
                        }
                        else
                        {
                            stringBuilder.Append("http://");
                        }
                        stringBuilder.Append(text2.Trim().ToLower());
                        stringBuilder.Append(_UriLine);
                        _URI = new Uri(stringBuilder.ToString());
                        break;
                    }
                case "connection":
                    if (text2.ToLower() == "keep-alive")
                    {
                        _KeepAlive = true;
                    }
                    else
                    {
                        _KeepAlive = false;
                    }
                    break;
                case "origin":
                    _Origin = text2;
                    break;
                case "user-agent":
                    _UserAgent = text2;
                    break;
                case "content-type":
                    _ContentType = text2.Trim().ToLower();
                    break;
                case "content-length":
                    _ContentLength = Convert.ToInt64(text2);
                    break;
                case "if-modified-since":
                    _IfModifiedSince = DateTime.ParseExact(text2, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    break;
                case "if-none-match":
                    _IfNoneMatch = text2.Trim();
                    break;
                case "cookie":
                    {
                        string text5 = text2;
                        string[] array3 = text5.Split(';');
                        for (int j = 0; j < array3.Length; j++)
                        {
                            text5 = array3[j].Trim();
                            if (text5 != "")
                            {
                                _Cookies.GetFromCookieString(text5);
                            }
                        }
                        break;
                    }
                case "accept-encoding":
                    {
                        string text4 = text2;
                        string[] array2 = text4.Split(',');
                        for (int i = 0; i < array2.Length; i++)
                        {
                            text4 = array2[i].Trim();
                            switch (text4)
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
                    _RangeRequest = text2.Trim();
                    break;
                case "transfer-encoding":
                    if (text2.Trim().ToLower() == "chunked")
                    {
                        _Chunked = true;
                    }
                    break;
                case "authorization":
                    _AuthorizationString = text2.Trim();
                    break;
            }
            Headers.Add(text, text2);
        }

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
            if (_RequestId == null && _URI != null)
            {
                string text = _URI.ToString();
                if (text.Length > 1000)
                {
                    text = text.Substring(0, 1000) + "…";
                }
                string text2 = "o";
                double num = _RequestLength;
                if (num > 1000.0)
                {
                    num /= 1000.0;
                    text2 = "ko";
                }
                if (num > 1000.0)
                {
                    num /= 1000.0;
                    text2 = "mo";
                }
                if (text2 == "o")
                {
                    _RequestId = $"{_Method} {text} ({(int)num}{text2}.)";
                }
                else
                {
                    _RequestId = $"{_Method} {text} ({num:F2}{text2}.)";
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
