namespace AldaTec.Common
{
    #region Using Directives

    using System;
    using System.Collections.Specialized;
    using System.Text;

    #endregion

    /// <summary>
    /// Class to allow convenient construction and modification of a URL.
    /// </summary>
    public sealed class UrlBuilder
    {
        #region Private Fields

        private string _scheme;

        private string _host;

        private string _path;

        private int _port;

        private NameValueCollection _query;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public UrlBuilder()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="url">Valid URL.</param>
        public UrlBuilder(string url)
        {
            // Parsing goes through Url, so the same Uri rules apply and a string the Uri
            // constructor rejects throws here.
            var parser = new Url(url);
            _scheme = parser.Scheme;
            _host = parser.Host;

            if (!parser.IsDefaultPort)
            {
                _port = parser.Port;
            }

            // The path comes from CanonicalPath, so the query is not part of it.
            _path = parser.CanonicalPath;

            var q = parser.Query;
            if (!string.IsNullOrEmpty(q))
            {
                _query = new NameValueCollection();

                // Substring(1) drops the leading '?'. Splitting on '=' with a limit of 2 keeps
                // values that contain '=' whole. Pairs without '=' or with an empty value are
                // dropped, and names are kept escaped.
                string[] nameValues = q.Substring(1).Split('&');

                foreach (var t in nameValues)
                {
                    var nameValue = t.Split(new[] { '=' }, 2);

                    if (nameValue.Length == 2)
                    {
                        var name = nameValue[0];
                        var value = nameValue[1];
                        if (!string.IsNullOrEmpty(value))
                        {
                            // A repeated name adds another value under the same key instead of
                            // replacing the first one.
                            _query.Add(name, Uri.UnescapeDataString(value));
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the URL scheme (i.e. "http" or "https").
        /// </summary>
        public string Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }

        /// <summary>
        /// Gets and sets the URL domain.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// Gets and sets the URL port. A port that is not greater than zero will not be outputted in the URL.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Gets and sets the path to the file that should be added to the domain portion of the
        /// URL.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Gets and sets any name/value pairs that follow the file name on the URL after the "?"
        /// character.
        /// </summary>
        public NameValueCollection Query
        {
            get
            {
                // Created on first access so callers can add parameters without checking for null.
                if (_query == null)
                {
                    _query = new NameValueCollection();
                }

                return _query;
            }
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Returns the full URL as a string.
        /// </summary>
        /// <returns>Full Url.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();

            if (!string.IsNullOrEmpty(_scheme))
            {
                builder.Append(_scheme);
                builder.Append("://");
            }

            if (!string.IsNullOrEmpty(_host))
            {
                builder.Append(_host);
            }

            // A port of zero or less is left out of the output.
            if (_port > 0)
            {
                builder.Append(":").Append(_port);
            }

            // The path is appended directly after the host with no separator, so it must start
            // with '/'.
            if (!string.IsNullOrEmpty(_path))
            {
                builder.Append(_path);
            }

            if (_query != null && _query.Count > 0)
            {
                var first = true;
                // Walks keys by index and then each of their values, so a repeated key is written
                // as "k=v1&k=v2". Only values are escaped; keys are written as stored.
                for (var i = 0; i < _query.Count; i++)
                {
                    foreach (var value in _query.GetValues(i))
                    {
                        if (first)
                        {
                            builder.Append('?');
                            first = false;
                        }
                        else
                        {
                            builder.Append('&');
                        }

                        builder.Append(_query.GetKey(i));
                        builder.Append('=');
                        builder.Append(Uri.EscapeDataString(value));
                    }
                }
            }

            return builder.ToString();
        }

        #endregion
    }
}
