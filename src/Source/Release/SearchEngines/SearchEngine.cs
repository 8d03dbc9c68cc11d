/*
 * Declares the two event shapes a search reports through: progress as one integer, and each find
 * as a link, a URL and a path, all read-only after construction. In the tests, Url is the thread
 * address, Path is its breadcrumb trail, and progress stays within 0 to 100. SearchEngine itself
 * has no members here.
 */
using System;

namespace Sites.Search
{
    public delegate void SearchProgressHandler(object sender, SearchProgressEventArgs e);
    public delegate void SearchFoundHandler(object sender, SearchFoundEventArgs e);

    public abstract class SearchEngine
    {
    }

    public class SearchProgressEventArgs : EventArgs
    {
        private int m_progress;

        public SearchProgressEventArgs(int progress)
        {
            m_progress = progress;
        }

        public int Progress
        {
            get
            {
                return m_progress;
            }
        }
    }

    public class SearchFoundEventArgs : EventArgs
    {
        private string m_link;
        private string m_url;
        private string m_path;

        public SearchFoundEventArgs(string link, string url, string path)
        {
            m_link = link;
            m_url = url;
            m_path = path;
        }

        public string Link
        {
            get
            {
                return m_link;
            }
        }

        public string Url
        {
            get
            {
                return m_url;
            }
        }

        public string Path
        {
            get
            {
                return m_path;
            }
        }
    }
}
