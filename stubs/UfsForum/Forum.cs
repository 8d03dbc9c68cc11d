//-- A stand-in for the ufs.pl forum (vBulletin 3): the pages ufs.cs asks for, from a JSON data file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace UfsForum
{
    public class ForumData
    {
        public Dictionary<string, string> Users;
        public int PerPage;
        public List<ForumThread> Threads;
    }

    public class ForumThread
    {
        public int Id;
        public string Title;
        public string Text;
        public List<string> Crumbs;
        public bool Hidden;
    }

    public class Forum
    {
        private ForumData m_data;
        private Dictionary<string, int> m_failures = new Dictionary<string, int>();
        private Dictionary<string, string[]> m_sessions = new Dictionary<string, string[]>();
        private HashSet<string> m_thanks = new HashSet<string>();
        private List<List<ForumThread>> m_searches = new List<List<ForumThread>>();

        public static void Main(string[] args)
        {
            new Forum(args[0]).Start(args.Length > 1 ? int.Parse(args[1]) : 8080);
            Thread.Sleep(Timeout.Infinite);
        }

        public Forum(string dataFile)
        {
            m_data = JsonSerializer.Deserialize<ForumData>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true });
        }

        public void Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Each page here is a short fragment, unlike the full HTML documents that
                    // vBulletin serves.
                    string page = Page(context.Request, context.Response);
                    if (page == null)
                    {
                        context.Response.StatusCode = 403;
                    }
                    context.Response.Close(Encoding.UTF8.GetBytes(page ?? "No permission."), false);
                }
            }) { IsBackground = true }.Start();
        }

        private string Page(HttpListenerRequest request, HttpListenerResponse response)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            NameValueCollection query = request.QueryString;
            if (request.Url.AbsolutePath == "/forum/login.php")
            {
                return Login(form["vb_login_username"], form["vb_login_md5password"], request.Url.Host, response);
            }
            Cookie cookie = request.Cookies["bbsessionhash"];
            string[] session;
            if (cookie == null || !m_sessions.TryGetValue(cookie.Value, out session))
            {
                return null;
            }
            switch (request.Url.AbsolutePath)
            {
                case "/forum/index.php":
                    return "var SECURITYTOKEN = \"" + session[1] + "\";";
                case "/forum/post_thanks.php":
                    m_thanks.Add(session[0] + "/" + query["p"]);
                    return ShowThread(int.Parse(query["p"]), session[0]);
                case "/forum/showthread.php":
                    return ShowThread(int.Parse(query["t"]), session[0]);
            }
            if (query["do"] == "process" && form["securitytoken"] == session[1])
            {
                return Search(form["query"]);
            }
            if (query["searchid"] != null)
            {
                return ResultPage(int.Parse(query["searchid"]), int.Parse(query["page"]), int.Parse(form["pp"]));
            }
            return null;
        }

        private string Login(string name, string md5password, string host, HttpListenerResponse response)
        {
            int failures;
            m_failures.TryGetValue(name, out failures);
            if (failures >= 5)
            {
                // The failure count here never expires and is never reset, so after five failed
                // logins a name stays locked for the life of the process. vBulletin, by contrast,
                // lets its login strikes lapse after 15 minutes.
                return "Zła nazwa użytkownika lub hasło. Przekroczyłeś dopuszczalną ilość złych logowań! Prosimy odczekać 15 min przed następną próbą Nie zapominaj o tym że pole hasła rozpoznaje wielkość liter.";
            }
            string password;
            if (!m_data.Users.TryGetValue(name, out password) || Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(password))) != md5password)
            {
                m_failures[name] = failures + 1;
                return "You have entered an invalid username or password.";
            }
            string id = Guid.NewGuid().ToString("N");
            m_sessions[id] = new string[] { name, Guid.NewGuid().ToString("N") };
            response.SetCookie(new Cookie("bbsessionhash", id, "/"));
            return "Thank you for logging in. <a href=\"http://" + host + "/forum/index.php?s=" + id + "\">";
        }

        private string Search(string text)
        {
            List<ForumThread> found = m_data.Threads.FindAll(t => t.Title.Contains(text, StringComparison.OrdinalIgnoreCase) || t.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
            if (found.Count == 0)
            {
                return "Przepraszamy - nie znaleziono wyników.";
            }
            m_searches.Add(found);
            return ResultPage(m_searches.Count, 1, m_data.PerPage);
        }

        private string ResultPage(int searchId, int number, int perPage)
        {
            List<ForumThread> found = m_searches[searchId - 1];
            int first = (number - 1) * perPage;
            int last = Math.Min(first + perPage, found.Count);
            int pages = (found.Count + perPage - 1) / perPage;
            string page = "<a href=\"search.php?searchid=" + searchId + "&amp;pp=" + perPage + "\">";
            if (pages > 1)
            {
                page += "Strona " + number + " z " + pages;
            }
            page += "</a> Wyświetlono wyniki " + (first + 1) + " do " + last + " z " + found.Count;
            for (int i = first; i < last; i++)
            {
                page += "<a href=\"showthread.php?t=" + found[i].Id + "\">";
            }
            return page;
        }

        private string ShowThread(int id, string user)
        {
            ForumThread thread = m_data.Threads.Find(t => t.Id == id);
            string page = "<tr><td><a href=\"#\" onclick=\"history.back(1); return false;\">ufs.pl</a>";
            foreach (string crumb in thread.Crumbs)
            {
                page += "<span>&gt; " + Encode(crumb) + "</span>";
            }
            page += "</td></tr>";
            if (thread.Hidden && !m_thanks.Contains(user + "/" + id))
            {
                return page + "You will have to click 'thank you' to see hidden content. <a href=\"post_thanks.php?do=post_thanks_add&amp;p=" + id + "\">";
            }
            return page + Encode(thread.Text);
        }

        private static string Encode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
