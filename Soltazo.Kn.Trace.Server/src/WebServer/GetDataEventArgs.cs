/*
 * Carries one GET request's file name and directory to the handler, which answers by setting Data,
 * Mime and Code.
 */
using System;

namespace Soltazo.Kn.Trace.Server.WebServer
{
    public class GetDataEventArgs : EventArgs
    {
        private string file;
        private string dir;

        /// <summary>
        /// These defaults give an empty 200 text/plain reply when a handler sets nothing.
        /// </summary>
        private string data = "";

        private string mime = "text/plain";
        private int code = 200;

        public GetDataEventArgs(string file, string dir)
        {
            this.file = file;
            this.dir = dir;
        }

        public string File { get { return this.file; } }
        public string Dir { get { return this.dir; } }

        public string Data { get { return this.data; } set { this.data = value; } }
        public string Mime { get { return this.mime; } set { this.mime = value; } }
        public int Code { get { return this.code; } set { this.code = value; } }
    }
}
