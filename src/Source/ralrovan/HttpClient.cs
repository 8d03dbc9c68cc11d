/*
 * Sends GET and POST requests that all share one cookie container, so a session cookie set by a
 * login response goes out with every later request from the same instance. Each call reads the
 * whole body as text and keeps the response in myResponse until Clean closes it and sets it to
 * null.
 */
using System.IO;
using System.Net;
using System.Text;

namespace ralrovan
{
    public class HttpClient
    {
        public CookieContainer cookies = new CookieContainer();
        public HttpWebResponse myResponse;

        //-- GETResponse(url)
        public string GETResponse(string url)
        {
            return Response(Request(url, "GET"));
        }

        //-- POSTResponse(url, data)
        public string POSTResponse(string url, string data)
        {
            HttpWebRequest request = Request(url, "POST");
            request.ContentType = "application/x-www-form-urlencoded";
            // The data is sent as given, so the caller must already have URL-encoded the form
            // fields and joined them with '&'.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return Response(request);
        }

        //-- Clean()
        public void Clean()
        {
            if (myResponse != null)
            {
                myResponse.Close();
                myResponse = null;
            }
        }

        private HttpWebRequest Request(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = cookies;
            return request;
        }

        private string Response(HttpWebRequest request)
        {
            // GetResponse throws a WebException for error statuses such as 403, so such failures
            // reach the caller instead of returning text.
            myResponse = (HttpWebResponse)request.GetResponse();
            using (StreamReader reader = new StreamReader(myResponse.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
