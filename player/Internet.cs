using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Player
{
    // The machine's way out, as the player lets the code see it: HttpClient's default proxy is a listener
    // on 127.0.0.1 that answers each request itself and forwards nothing: 200, or 502 (the proxy reaches no
    // server) when the player runs --offline. So a check such as TTNetwork.HasInternetAccess asks nothing
    // outside this machine.
    public static class Internet
    {
        public static void Start(bool theOffline)
        {
            TcpListener aListener = new TcpListener(IPAddress.Loopback, 0);
            aListener.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)aListener.LocalEndpoint).Port);
            string anAnswer = theOffline ? "502 Bad Gateway" : "200 OK";
            byte[] aResponse = Encoding.ASCII.GetBytes("HTTP/1.1 " + anAnswer + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            new Thread(() => Serve(aListener, aResponse)) { IsBackground = true, Name = "player internet" }.Start();
        }

        static void Serve(TcpListener theListener, byte[] theResponse)
        {
            while (true)
            {
                using (TcpClient aClient = theListener.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream aStream = aClient.GetStream();
                        // the request's head, up to the empty line (a GET has no body)
                        string aRequest = "";
                        byte[] aBuffer = new byte[1024];
                        int aRead;
                        while (!aRequest.Contains("\r\n\r\n") && (aRead = aStream.Read(aBuffer, 0, aBuffer.Length)) > 0)
                        {
                            aRequest += Encoding.ASCII.GetString(aBuffer, 0, aRead);
                        }
                        aStream.Write(theResponse, 0, theResponse.Length);
                    }
                    catch (Exception)
                    {
                        // the asker went away
                    }
                }
            }
        }
    }
}
