/*
 * Drives the administration pages and the database web service of the running site as a browser
 * and a service client would, then checks both the returned HTML and the rows left in the
 * databases. Browser keeps cookies and posts form fields by name, so a control's autopostback is
 * imitated by posting __EVENTTARGET with that control's name. Send and Soap reach wsdb.asmx
 * directly, by form post or by SOAP envelope, with or without a logged-in Browser's cookies.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The administration pages and the database web service, through the started site.
[Collection("site")]
public class AdminTests
{
    private readonly Site site;
    public AdminTests(Site site) { this.site = site; }

    /// <summary>
    /// Reads the values of the ticked boxes of a CheckBoxList from the last page, in page order,
    /// joined by commas, and gives "" when none is ticked. The pattern expects the attributes in
    /// the order name, checked, value, as in name="clstTable$3" checked="checked"
    /// value="store_stock".
    /// </summary>
    private static string Ticked(Browser b, string list)
    {
        return string.Join(",", Regex.Matches(b.Html, "name=\"" + Regex.Escape(list) + @"\$\d+"" checked=""checked"" value=""([^""]*)""").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void AccessRightsAreReplacedForAScopeAndPermission()
    {
        Browser b = new Browser(site);
        b.Get("zzaccess.aspx");
        Assert.Contains("<option value=\"sd\">sd</option>", b.Html);
        Assert.Contains("<option value=\"read;insert;update;delete\">read;insert;update;delete</option>", b.Html);
        Assert.Contains("value=\"store_stock\"", b.Html);
        // Posting __EVENTTARGET with the dropdown's name imitates its autopostback. For scope
        // public, exactly one box comes back ticked: product_trade.
        b.Post("ddlScope", "public", "__EVENTTARGET", "ddlScope");
        Assert.Equal("product_trade", Ticked(b, "clstTable"));
        b.Post("ddlScope", "c", "__EVENTTARGET", "ddlScope");
        b.Post("ddlPermission", "read;insert;update;delete", "__EVENTTARGET", "ddlPermission");
        Assert.Contains("store_stock", Ticked(b, "clstTable"));
        Assert.DoesNotContain("application", Ticked(b, "clstTable"));
        b.Post("cmdUnselectAll", "unselect all");
        Assert.Equal("", Ticked(b, "clstTable"));
        b.Post("cmdSelectAll", "select all");
        Assert.Contains("application", Ticked(b, "clstTable"));
        // The box's name carries its index in the list. The name has to be taken before everything
        // is unticked, so that this box can then be posted ticked on its own.
        string box = Regex.Match(b.Html, @"name=""(clstTable\$\d+)"" checked=""checked"" value=""store_stock""").Groups[1].Value;
        b.Post("cmdUnselectAll", "unselect all");
        // Applying with only that box ticked leaves scope c (stored as '%c%') with a single row
        // for this permission. The row is in the torlezo database, whose path is the test
        // database's path with eb111 swapped for torlezo.
        b.Post(box, "store_stock", "cmdApply", "apply");
        cDB oDB = TestDb.Open(site.Db.Replace("eb111", "torlezo"));
        Assert.Equal("1", oDB.ExecuteScalar("select count(*) from access where c='%c%' and cd='administrators' and permission='read;insert;update;delete'"));
        Assert.Equal("store_stock", oDB.ExecuteScalar("select tablename from access where c='%c%' and cd='administrators'"));
        oDB.CloseDatabase();
        // A fresh login of bob of ACME then gets edit links on store_stock, while store_in offers
        // the query button but no edit link.
        Browser bob = new Browser(site);
        bob.Get("fLogin.aspx?db=torlezo");
        bob.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        bob.Get("fTable.aspx?db=torlezo&table=store_stock");
        Assert.Contains(">apple<", bob.Html);
        Assert.Contains(">edit</a>", bob.Html);
        bob.Get("fTable.aspx?db=torlezo&table=store_in");
        Assert.DoesNotContain(">edit</a>", bob.Html);
        Assert.Contains("name=\"cmdQuery\"", bob.Html);
    }

    [Fact]
    public void FileManagerListsUploadsAndDeletes()
    {
        Directory.CreateDirectory(Path.Combine(site.Root, "file", "zz"));
        File.WriteAllText(Path.Combine(site.Root, "file", "zz", "b.txt"), "b");
        File.WriteAllText(Path.Combine(site.Root, "file", "zz", "a.txt"), "a");
        Browser b = new Browser(site);
        b.Get("zzfile.aspx");
        // The folder's option value is its full path. It is posted back to select the folder and
        // used to read the upload on disk. At first the root is selected, shown with one trailing
        // slash.
        string folder = Regex.Match(b.Html, "<option value=\"([^\"]*file/zz)\">").Groups[1].Value;
        Assert.Contains("<option selected=\"selected\" value=\"" + site.Root.TrimEnd('/') + "/\">", b.Html);
        Assert.Contains("images\">", b.Html);
        b.Post("ddlDir", folder, "__EVENTTARGET", "ddlDir");
        Assert.True(b.Html.IndexOf("value=\"a.txt\"") < b.Html.IndexOf("value=\"b.txt\""));
        b.Post("iFile", "c.txt", Encoding.UTF8.GetBytes("c"), "cmdUpload", "upload");
        Assert.Equal("c", File.ReadAllText(Path.Combine(folder, "c.txt")));
        Assert.Contains("value=\"c.txt\"", b.Html);
        // The listing is a, b, c, so boxes 0 and 2 hold a.txt and c.txt, and only b.txt must
        // remain.
        b.Post("clstFile$0", "a.txt", "clstFile$2", "c.txt", "cmdDelete", "delete");
        Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).ToArray());
        // The name carries a folder and a server type. cCheck.FileName keeps page.aspx and refuses
        // it, the Browser raises the page's error, and the folder stays unchanged.
        Assert.Contains("invalid file type", Assert.Throws<Exception>(() => b.Post("iFile", "x/page.aspx", Encoding.UTF8.GetBytes("<%= 1 %>"), "cmdUpload", "upload")).Message);
        Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).ToArray());
    }

    // Sends as the browser that logged in (its cookies), or as nobody.
    private static string Send(string url, string body, string contentType, string soapAction = null, Browser login = null)
    {
        using (WebClient client = new WebClient())
        {
            // The login Browser's cookies for this URL become the Cookie header, so the service
            // sees that session. Without a login the request carries no cookies.
            if (login != null) client.Headers[HttpRequestHeader.Cookie] = login.Cookies.GetCookieHeader(new Uri(url));
            client.Headers[HttpRequestHeader.ContentType] = contentType;
            if (soapAction != null) client.Headers["SOAPAction"] = soapAction;
            // An error status such as 500 makes UploadString throw. The error response's body, for
            // example a SOAP fault, is returned instead so that the test can read its text.
            try { return client.UploadString(url, body); }
            catch (WebException ex) { return new StreamReader(ex.Response.GetResponseStream()).ReadToEnd(); }
        }
    }

    /// <summary>
    /// Builds a SOAP 1.1 envelope that calls method in the service's namespace with one strSQL
    /// parameter. SecurityElement.Escape turns &lt;, &gt;, &amp; and quotes into entities, so SQL
    /// such as quantity&gt;1 stays valid XML.
    /// </summary>
    private static string Soap(string method, string sql)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method +
            " xmlns=\"http://www.torlezo.com/\"><strSQL>" + System.Security.SecurityElement.Escape(sql) + "</strSQL></" + method + "></soap:Body></soap:Envelope>";
    }

    [Fact]
    public void DatabaseServiceAnswersSoapAndHttpPost()
    {
        string url = site.Url + "wsdb.asmx";
        string form = "application/x-www-form-urlencoded";
        Browser root = new Browser(site), bob = new Browser(site);
        root.Get("fLogin.aspx?db=torlezo");
        root.Post("txtC", "MAKER", "txtE", "root", "txtPWD", "pw", "cmdLogin", "login");
        bob.Get("fLogin.aspx?db=torlezo");
        bob.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        // Neither an anonymous caller nor bob may run SQL through the service. The calls below,
        // made as root of MAKER, succeed.
        foreach (Browser other in new[] { null, bob })
            Assert.Contains("superuser only", Send(url + "/ExecuteScalar", "strSQL=" + Uri.EscapeDataString("select pwd from user_pwd"), form, null, other));
        // A form post to /Method binds the strSQL field to the parameter of that name.
        Send(url + "/ExecuteNonQuery", "strSQL=" + Uri.EscapeDataString("insert into store_stock(s,c,store,code,quantity) values('approved','WS','ws','w1',3)"), form, null, root);
        Assert.Contains(">1</string>", Send(url + "/ExecuteScalar", "strSQL=" + Uri.EscapeDataString("select count(*) from store_stock where c='WS'"), form, null, root));
        // An empty result comes back as an empty string element. Folding "></string>" into " />"
        // accepts both ways of writing it.
        Assert.Contains("<string xmlns=\"http://www.torlezo.com/\" />", Send(url + "/ExecuteScalar", "strSQL=" + Uri.EscapeDataString("select code from store_stock where c='none'"), form, null, root).Replace("></string>", " />"));
        Assert.Contains("<code>w1</code>", Send(url + "/Dataset", "strSQL=" + Uri.EscapeDataString("select code,quantity from store_stock where c='WS'"), form, null, root));
        // SOAP calls post to the service URL itself and choose the method through the quoted
        // SOAPAction header.
        Send(url, Soap("ExecuteNonQuery", "update store_stock set quantity=4 where c='WS'"), "text/xml; charset=utf-8", "\"http://www.torlezo.com/ExecuteNonQuery\"", root);
        Assert.Contains("<ExecuteScalarResult>4</ExecuteScalarResult>", Send(url, Soap("ExecuteScalar", "select quantity from store_stock where c='WS'"), "text/xml; charset=utf-8", "\"http://www.torlezo.com/ExecuteScalar\"", root));
        Assert.Contains("<quantity>4</quantity>", Send(url, Soap("Dataset", "select quantity from store_stock where c='WS'"), "text/xml; charset=utf-8", "\"http://www.torlezo.com/Dataset\"", root));
        // A failing statement comes back as a SOAP fault whose text carries "SQL Error: " followed
        // by the statement.
        string fault = Send(url, Soap("ExecuteScalar", "select nothing from nowhere"), "text/xml; charset=utf-8", "\"http://www.torlezo.com/ExecuteScalar\"", root);
        Assert.Contains("soap:Fault", fault);
        Assert.Contains("SQL Error: select nothing from nowhere", fault);
    }
}
