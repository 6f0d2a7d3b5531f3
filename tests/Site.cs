/*
 * Starts the web application for the site tests and drives it as a browser does. Site's
 * constructor copies the runnable parts of the web root into a temporary folder, builds two
 * databases from one schema plus test data, picks a free loopback port, launches the start script
 * and polls a page until the server answers; Dispose runs the script again to stop it. Browser
 * keeps cookies and the last page's HTML and URL, so each Post reads its form from the previous
 * response. Sql and Rows open the eb111 file directly and close it after each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

// Test fixture: a copy of the web root (its Web.config naming a superuser) with fresh databases (the schema, then tests/data.sql), served by the
// README's start script on a free loopback port, stopped by pid at the end.
public class Site : IDisposable
{
    /// <summary>
    /// A fresh folder per Site, so each run starts from untouched files and databases.
    /// </summary>
    public readonly string Root = TestDb.TempFolder();
    public readonly string Url;

    public Site()
    {
        // Only the top-level pages, services, application file and configuration are copied; other
        // top-level files stay behind.
        string web = TestDb.WebRoot;
        foreach (string file in Directory.GetFiles(web))
            if (Regex.IsMatch(file, @"\.(aspx|asmx|asax|config)$")) File.Copy(file, Path.Combine(Root, Path.GetFileName(file)));
        // the operator's setting that names the superuser (tests/data.sql makes MAKER's root)
        File.WriteAllText(Path.Combine(Root, "Web.config"), File.ReadAllText(Path.Combine(Root, "Web.config")).Replace("<configuration>", "<configuration><appSettings><add key=\"superuser\" value=\"MAKER;root\" /></appSettings>"));
        // These folders are copied one level deep; their subfolders are not copied.
        foreach (string dir in new[] { "bin", "images", "App_Browsers" })
        {
            Directory.CreateDirectory(Path.Combine(Root, dir));
            foreach (string file in Directory.GetFiles(Path.Combine(web, dir))) File.Copy(file, Path.Combine(Root, dir, Path.GetFileName(file)));
        }
        Directory.CreateDirectory(Path.Combine(Root, "database"));
        // The schema file is copied into the site's database folder as well as used below to build
        // the databases.
        File.Copy(Path.Combine(web, "database", "eb111.sql"), Path.Combine(Root, "database", "eb111.sql"));
        // Both databases are built from the same schema and the same test data, so they start with
        // identical rows.
        foreach (string db in new[] { "eb111", "torlezo" })
            TestDb.Load(Path.Combine(Root, "database", db + ".mdb"), Path.Combine(web, "database", "eb111.sql"), Path.Combine(TestDb.Root, "tests", "data.sql"));
        // Binding to port 0 lets the operating system choose a free port; the listener is stopped
        // again so the server can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        // An empty argument starts the server; Dispose passes "stop" to end it.
        Script("", port);
        // Polls a cheap page every half second; errors are retried until 120 seconds have passed,
        // then the last one is rethrown.
        DateTime until = DateTime.Now.AddSeconds(120);
        while (true)
        {
            try { new Browser(this).Get("fImage.aspx?caption=a&value=1"); break; }
            catch (Exception) { if (DateTime.Now > until) throw; System.Threading.Thread.Sleep(500); }
        }
    }

    /// <summary>
    /// Runs start.sh under bash, handing it the port, web root and run folder through environment
    /// variables.
    /// </summary>
    private void Script(string arg, int port)
    {
        ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Path.Combine(TestDb.Root, "start.sh") + "\" " + arg);
        info.UseShellExecute = false;
        info.EnvironmentVariables["PORT"] = port.ToString();
        info.EnvironmentVariables["WEBROOT"] = Root;
        info.EnvironmentVariables["RUN"] = Path.Combine(Root, "run");
        info.RedirectStandardOutput = true;
        // Standard output is read to the end before waiting, so a full output pipe cannot stall
        // the script.
        using (Process p = Process.Start(info)) { p.StandardOutput.ReadToEnd(); p.WaitForExit(); }
    }

    public string Db { get { return Path.Combine(Root, "database", "eb111.mdb"); } }

    // Runs SQL on the site's eb111 database, for setting up data and reading results.
    public string Sql(string sql)
    {
        cDB oDB = TestDb.Open(Db);
        try
        {
            // Only text starting with lower-case "select" returns a scalar; anything else runs as
            // a statement and returns an empty string.
            if (sql.TrimStart().StartsWith("select")) return oDB.ExecuteScalar(sql);
            oDB.ExecuteNonQuery(sql);
            return "";
        }
        finally { oDB.CloseDatabase(); }
    }

    // The rows of a select on the site's eb111 database, columns joined with '|' and rows with ';'.
    public string Rows(string sql)
    {
        cDB oDB = TestDb.Open(Db);
        // Two rows with columns 1,a and 2,b come back as "1|a;2|b".
        try { return string.Join(";", oDB.DataTable(sql).Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray))); }
        finally { oDB.CloseDatabase(); }
    }

    public void Dispose()
    {
        Script("stop", 0);
    }
}

/// <summary>
/// xUnit creates one Site for every test class in the "site" collection and disposes it after the
/// last one, so those tests share one server and one set of databases and do not run in parallel
/// with each other.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

// Test helper: a browser that keeps cookies and posts a page's form back with its current values.
public class Browser
{
    private readonly Site site;
    /// <summary>
    /// Shared by every request from this browser, so the cookies a login sets reach later pages.
    /// </summary>
    public readonly CookieContainer Cookies = new CookieContainer();
    /// <summary>
    /// Html and Location hold the body and final URL of the last response; Fields, Post and Target
    /// read them.
    /// </summary>
    public string Html = "";
    public string Location = "";

    public Browser(Site site) { this.site = site; }

    public string Get(string url)
    {
        return Send((HttpWebRequest)WebRequest.Create(new Uri(new Uri(site.Url), url)), null, null);
    }

    private string Send(HttpWebRequest request, byte[] body, string contentType)
    {
        request.CookieContainer = Cookies;
        // Redirects are followed, so Location ends as the page finally shown.
        request.AllowAutoRedirect = true;
        request.Timeout = 120000;
        request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64; rv:115.0) Gecko/20100101 Firefox/115.0";
        if (body != null)
        {
            request.Method = "POST";
            request.ContentType = contentType;
            using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
        }
        try
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                return Read(response);
        }
        catch (WebException ex)
        {
            // On an HTTP error the body is still read into Html, and an Exception carries the
            // status and the page text with styles and tags removed and whitespace collapsed,
            // which tests match on. Errors with no response, such as a refused connection, are
            // rethrown unchanged, and Site's startup loop retries on those.
            if (ex.Response == null) throw;
            Read((HttpWebResponse)ex.Response);
            throw new Exception(((HttpWebResponse)ex.Response).StatusCode + ": " + Regex.Replace(Regex.Replace(Regex.Replace(Html, "<style.*?</style>", "", RegexOptions.Singleline), "<[^>]+>", " "), @"\s+", " "));
        }
    }

    private string Read(HttpWebResponse response)
    {
        // ResponseUri is the address after any redirects.
        Location = response.ResponseUri.ToString();
        using (StreamReader reader = new StreamReader(response.GetResponseStream())) Html = reader.ReadToEnd();
        return Html;
    }

    // The form's fields as a browser would send them: text and hidden inputs, checked boxes, selected options.
    public List<KeyValuePair<string, string>> Fields()
    {
        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        // An input is found only with a space after the tag name and double-quoted attributes; one
        // with no type counts as text.
        foreach (Match m in Regex.Matches(Html, @"<input ([^>]*)>"))
        {
            string a = m.Groups[1].Value, name = Attr(a, "name"), type = Attr(a, "type") ?? "text";
            if (name == null || type == "submit" || type == "file" || type == "image") continue;
            // Unchecked boxes and radios send nothing; a checked box without a value sends "on".
            if ((type == "checkbox" || type == "radio") && !a.Contains("checked=")) continue;
            fields.Add(new KeyValuePair<string, string>(name, Attr(a, "value") ?? (type == "checkbox" ? "on" : "")));
        }
        foreach (Match m in Regex.Matches(Html, @"<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            MatchCollection options = Regex.Matches(m.Groups[2].Value, @"<option ([^>]*)>");
            string value = null;
            // The last option marked selected wins; if none is, a drop-down without a size sends
            // its first option and a list box with a size sends nothing.
            foreach (Match o in options)
                if (o.Groups[1].Value.Contains("selected=") || (value == null && Attr(m.Groups[1].Value, "size") == null)) value = Attr(o.Groups[1].Value, "value");
            if (value != null) fields.Add(new KeyValuePair<string, string>(Attr(m.Groups[1].Value, "name"), value));
        }
        foreach (Match m in Regex.Matches(Html, @"<textarea ([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
            fields.Add(new KeyValuePair<string, string>(Attr(m.Groups[1].Value, "name"), HttpUtility.HtmlDecode(m.Groups[2].Value).TrimStart('\r', '\n')));
        return fields;
    }

    private static string Attr(string attrs, string name)
    {
        // The attribute must follow the start or whitespace, so asking for "name" does not match a
        // longer attribute ending in it; a missing attribute gives null.
        Match m = Regex.Match(attrs, @"(?:^|\s)" + name + "=\"([^\"]*)\"");
        return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    // Posts the form back with the given fields changed; a null value removes a field (an unticked box).
    // "__EVENTTARGET" names a link or auto-postback control; a submit button is given as its name and value.
    public string Post(params string[] changes)
    {
        return Post(null, null, null, changes);
    }

    public string Post(string fileField, string fileName, byte[] fileData, params string[] changes)
    {
        // changes holds name and value pairs; every field with that name is removed first, so a
        // changed list box or check box sends only the new value.
        List<KeyValuePair<string, string>> fields = Fields();
        for (int i = 0; i < changes.Length; i += 2)
        {
            fields.RemoveAll(f => f.Key == changes[i]);
            if (changes[i + 1] != null) fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
        }
        // The form's action is resolved against the last page's URL.
        string action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Location), action));
        // A new random boundary for each post, so it does not occur in the field values.
        string boundary = "----emis" + Guid.NewGuid().ToString("N");
        MemoryStream body = new MemoryStream();
        foreach (KeyValuePair<string, string> f in fields)
            Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
        if (fileField != null)
        {
            // The file part is written after all the ordinary fields.
            Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(fileData, 0, fileData.Length);
            Write(body, "\r\n");
        }
        Write(body, "--" + boundary + "--\r\n");
        return Send(request, body.ToArray(), "multipart/form-data; boundary=" + boundary);
    }

    private static void Write(Stream s, string text)
    {
        byte[] b = Encoding.UTF8.GetBytes(text);
        s.Write(b, 0, b.Length);
    }

    // The __EVENTTARGET of the index-th postback link whose text is the given one (a regular expression).
    public string Target(string text, int index = 0)
    {
        // The text is a regular expression placed between the link's closing bracket and </a>, so
        // characters must be given as the page encodes them, such as "&gt;". ElementAt throws when
        // fewer than index + 1 links match.
        return Regex.Matches(Html, @"__doPostBack\(&#39;([^&]+)&#39;,&#39;&#39;\)"">" + text + "</a>").Cast<Match>().ElementAt(index).Groups[1].Value;
    }

    public void Login(string c, string e, string pwd, string button = "login")
    {
        // Loads the login page first so the post carries its form fields; the button name is built
        // from its value, "login" giving cmdLogin and "register" giving cmdRegister.
        Get("fLogin.aspx");
        Post("txtC", c, "txtE", e, "txtPWD", pwd, "cmd" + char.ToUpper(button[0]) + button.Substring(1), button);
    }

    public string Cookie(string name)
    {
        // Null when the site has not set that cookie.
        Cookie cookie = Cookies.GetCookies(new Uri(site.Url))[name];
        return cookie == null ? null : cookie.Value;
    }
}
