/*
 * Holds one running download: its WebClient, which CancelDownload uses to stop it, with its file
 * name and address.
 */
using System.Net;

namespace PPTZS
{
    class dlTask
    {
        public WebClient wc { get; set; } 
        public string filename { get; set; }
        public string url { get; set; }
        public dlTask(string url,string filename, WebClient wc)
        {
            this.wc = wc;
            this.filename = filename;
            this.url = url;
        }
    }
}
