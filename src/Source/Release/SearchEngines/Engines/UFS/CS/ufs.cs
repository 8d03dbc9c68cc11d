using System;
using System.Net;
using System.Text.RegularExpressions;
using ralrovan;

namespace Sites.Search
{
    public class UfsSearchEngine : SearchEngine
    {
        #region [Event] SearchProgressEvent
        public event SearchProgressHandler SearchProgressEvent;
        /// <summary>
        /// Raises SearchProgressEvent with this engine as sender, and does nothing when no handler
        /// is attached.
        /// </summary>
        public void OnSearchProgress(SearchProgressEventArgs e)
        {
            if(SearchProgressEvent != null)
            {
                SearchProgressEvent(this, e);
            }
        }
        #endregion

        #region [Event] SearchFoundEvent
        public event SearchFoundHandler SearchFoundEvent;
        /// <summary>
        /// Raises SearchFoundEvent once per extracted link, and does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnSearchFound(SearchFoundEventArgs e)
        {
            if (SearchFoundEvent != null)
            {
                SearchFoundEvent(this, e);
            }
        }
        #endregion

        //-- Name
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        #region Members
        private string m_name;
        #endregion

        //-- Constructor(s)
        #region Consturtor(s)
        public UfsSearchEngine()
            : base()
        {
            // This is the fixed display name returned by Name.
            m_name = "ufs.pl";
        }
        #endregion

        //-- Search(query)
        public void Search(string query, string login, string pass)
        {
            HttpClient Client = new HttpClient();

            // The plain password field is sent empty. Only the MD5 of the raw password and the MD5
            // of its Tools.StrToEnt form are posted.
            string sResponse = Client.POSTResponse("http://ufs.pl/forum/login.php?do=login", "vb_login_username=" + login + "&cookieuser=0&vb_login_password=&s=&do=login&vb_login_md5password=" + Tools.MD5(pass) + "&vb_login_md5password_utf=" + Tools.MD5(Tools.StrToEnt(pass)));
            this.OnSearchProgress(new SearchProgressEventArgs(10));
            if (sResponse.Contains("invalid username"))
            {
                throw new Exception(Lang.GetValue("Search", "BadUsernameOrPassword"));
            }
            // A lockout or failure page is detected by a loose regex or by either of two literal
            // fragments. Any of them aborts with the localized too-many-tries message.
            if (Regex.IsMatch(sResponse, "Z.a nazwa u.ytkownika lub has.o. Przekroczy.e. dopuszczaln. ilo.. z.ych logowa.! Prosimy odczeka. 15 min przed nast.pn. pr.b. Nie zapominaj o tym .e pole has.a rozpoznaje wielko.. liter") || sResponse.Contains("taj moje logowanie") || sResponse.Contains("taj Logowanie"))
            {
                throw new Exception(Lang.GetValue("Search", "MaxLoginTriesExceed"));
            }

            // Copies each login response cookie, by name and value only, into the client's cookie
            // collection under the forum root URI.
            for (int i = 0; i < Client.myResponse.Cookies.Count; i++)
            {
                Client.cookies.Add(new System.Uri(@"http://ufs.pl/"), new System.Net.Cookie(Client.myResponse.Cookies[i].Name, Client.myResponse.Cookies[i].Value));
            }
            // Follows the first index.php?s= link in the login page. That page is the source of
            // SECURITYTOKEN, which the search post below requires.
            sResponse = Client.GETResponse(Regex.Match(sResponse, "href=\"(http://ufs\\.pl/forum/index\\.php\\?s=.*?)\"").Groups[1].Value);
            //-- Search
            string securitytoken = Regex.Match(sResponse, "SECURITYTOKEN = \"(.*?)\"").Groups[1].Value;

            sResponse = Client.POSTResponse(@"http://ufs.pl/forum/search.php?do=process", @"do=process&quicksearch=1&childforums=1&exactname=1&s=&securitytoken=" + securitytoken + "&query=" + Tools.UrlEncode(query) + "&showposts=0");
            this.OnSearchProgress(new SearchProgressEventArgs(20));
            if (sResponse.Contains("nie znaleziono"))
            {
                throw new Exception(Lang.GetValue("Search", "NothingFound"));
            }

            // Keeps "0" if the lookup yields nothing usable. The id is needed to request result
            // pages after the first.
            string sid = "0";
            try
            {
                sid = Regex.Match(sResponse, "searchid=(\\d+)&").Groups[1].Value;
            }
            catch { }
            this.OnSearchProgress(new SearchProgressEventArgs(30));
            MatchCollection collection = Regex.Matches(sResponse, "showthread\\.php\\?t=(\\d+)", RegexOptions.IgnoreCase);
            MatchCollection pagesmatch = Regex.Matches(sResponse, @"Strona (\d+) z (\d+)", RegexOptions.IgnoreCase);

            #region [Get total page count]
            int pages;
            try
            {
                // The total is the second number of the first page counter. With no counter,
                // indexing throws and a single page is assumed.
                pages = Convert.ToInt32(pagesmatch[0].Groups[2].Value);
            }
            catch
            {
                pages = 1;
            }
            #endregion
            #region [Get result count]
            pagesmatch = Regex.Matches(sResponse, "wyniki (\\d+) do (\\d+) z (\\d+)", RegexOptions.IgnoreCase);
            int resultCount = 0;
            try
            {
                // The third number is the overall hit count. Without it, the count falls back to
                // the thread links found on the first page.
                resultCount = Convert.ToInt32(pagesmatch[0].Groups[3].Value);
            }
            catch
            {
                resultCount = collection.Count;
            }
            #endregion

            int local_pos = 0;
            for (ushort u = 1; u <= pages; u++)
            {
                if (u > 1)
                {
                    // For pages 2 and up, the client is cleaned before each request. The thread
                    // links are then re-read from the new page.
                    Client.Clean();
                    sResponse = Client.POSTResponse(@"http://ufs.pl/forum/search.php?page=" + u.ToString() + "&searchid=" + sid, "pp=" + pagesmatch[0].Groups[2].Value);
                    collection = Regex.Matches(sResponse, @"showthread.php\?t=(\d+)", RegexOptions.IgnoreCase);
                }
                string id = "";
                for (ushort i = 0; i < collection.Count; i++)
                {
                    // Maps local_pos onto 30 to 100. For example, with local_pos 5 and resultCount
                    // 50: 5 × 70 / 50 + 30 = 37.
                    int progress = (int)(local_pos * 70f / resultCount + 30f);
                    this.OnSearchProgress(new SearchProgressEventArgs(progress));
                    // Only a repeat of the immediately preceding thread id is skipped. Skipped and
                    // link-free threads do not advance local_pos.
                    if (collection[i].Groups[1].Value == id) continue;
                    id = collection[i].Groups[1].Value;

                    sResponse = Client.GETResponse("http://ufs.pl/forum/showthread.php?t=" + collection[i].Groups[1].Value);
                    // The raw thread page is kept for the breadcrumb, because sResponse may be
                    // replaced by the thanks response.
                    string response1 = sResponse;

                    if (sResponse.Contains(@"You will have to click 'thank you' to see hidden content"))
                    {
                        // Extracts the thanks link and decodes &amp;. The reply to that request
                        // becomes the text that is searched for links.
                        string thnx = Regex.Match(sResponse, "href=\"(post_thanks\\.php\\?do=post_thanks_add&amp;p=\\d+)\"").Groups[1].Value.Replace("&amp;", "&");
                        sResponse = Client.GETResponse("http://ufs.pl/forum/" + thnx);
                    }
                    else
                    {
                        if (!sResponse.Contains("<<") && !sResponse.Contains(">>") && !sResponse.ToLower().Contains("ralrovan://") && !sResponse.Contains("&lt;&lt;") && !sResponse.Contains("&gt;&gt;"))
                        {
                            continue;
                        }
                    }


                    // Tags are stripped, angle entities decoded, and tabs and line breaks removed.
                    // This lets a link split over several lines match as one string.
                    sResponse = Regex.Replace(sResponse, @"<(.|\n)*?>", string.Empty);
                    sResponse = sResponse.Replace("&lt;", "<");
                    sResponse = sResponse.Replace("&gt;", ">");
                    sResponse = sResponse.Replace("\t", "");
                    sResponse = sResponse.Replace("\r", "");
                    sResponse = sResponse.Replace("\n", "");

                    MatchCollection links = Regex.Matches(sResponse, "(<<.*?>>)|(Ralrovan://\\|.*?\\|/)", RegexOptions.IgnoreCase);
                    for (ushort j = 0; j < links.Count; j++)
                    {
                        // Group 0 is the whole match, so the delimiters stay part of the reported
                        // link.
                        string link = links[j].Groups[0].Value;

                        // The path is rebuilt for each link from the original thread page. It runs
                        // from the back-link marker to the next </tr>, split on the breadcrumb
                        // separators.
                        string path = response1.Substring(response1.IndexOf(@"history.back(1); return false;"));
                        path = path.Remove(path.IndexOf("</tr>"));
                        string[] elems = path.Split(new string[] { "&gt;" }, StringSplitOptions.RemoveEmptyEntries);
                        path = "";
                        // The first two pieces are dropped. For example, pieces ["x", "y",
                        // "Filmy", "HD"] yield "Filmy > HD".
                        for (int q = 2; q < elems.Length; q++)
                        {
                            elems[q] = Regex.Replace(elems[q], @"<(.|\n)*?>", string.Empty);
                            elems[q] = elems[q].Replace("\r", "");
                            elems[q] = elems[q].Replace("\n", "");
                            elems[q] = elems[q].Replace("\t", "");
                            // Each pattern lets any character stand in for the accented letters
                            // and writes back the accented word.
                            elems[q] = Regex.Replace(elems[q], "Jako..", "Jakość");
                            elems[q] = Regex.Replace(elems[q], "Pe.ne", "Pełne");
                            elems[q] = Regex.Replace(elems[q], "Kr.tkometra.owe", "Krótkometrażowe");
                            elems[q] = Regex.Replace(elems[q], "Pe.nometra.owe", "Pełnometrażowe");
                            elems[q] = Regex.Replace(elems[q], "Pojedy.cze", "Pojedyńcze");
                            elems[q] = Regex.Replace(elems[q], "U.ytkowe", "Użytkowe");
                            elems[q] = Regex.Replace(elems[q], "Pe.ne", "Pełne");
                            elems[q] = elems[q].Replace("&amp;", "&");
                            if (elems[q].StartsWith(" "))
                            {
                                elems[q] = elems[q].Substring(1);
                            }
                            if (q > 2)
                            {
                                path += " > ";
                            }
                            path += elems[q];
                        }

                        this.OnSearchFound(new SearchFoundEventArgs(link, @"http://ufs.pl/forum/showthread.php?t=" + collection[i].Groups[1].Value, path));
                    }
                    local_pos++;
                }
            }

            // Runs once after all result pages have been processed.
            Client.Clean();
        }
    }
}
