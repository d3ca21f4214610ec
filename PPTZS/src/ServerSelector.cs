namespace PPTZS
{
    /// <summary>
    /// The addresses of the asset server, built from AppConfig.DefaultServer.
    /// </summary>
    public sealed class ServerSelector
    {
        private string _server;

        public static ServerSelector Instance
        {
            get { return Nested.instance; }
        }

        private ServerSelector()
        {
            reconnectServer();
        }

        /// <summary>Selects the server again from the settings, so a changed setting takes effect.</summary>
        public void reconnectServer()
        {
            _server = "http://" + AppConfig.Instance.DefaultServer;
        }

        public string uploadURL
        {
            get { return _server + "/upload"; }
        }

        public string UpdateURL
        {
            get { return _server + "/update.xml"; }
        }

        public string mainUrl
        {
            get { return _server + "/assets"; }
        }

        public string AdUrl
        {
            get { return _server + "/ad"; }
        }

        class Nested
        {
            internal static readonly ServerSelector instance = new ServerSelector();
        }
    }
}
