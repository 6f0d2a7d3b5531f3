/*
 * Exercises the running site end to end through Browser: registration and login, identity from
 * signed cookies, request checking, the role menu, browsing, paging, filters, summaries, the chart
 * image and translated captions. All tests share one Site and its eb111 database, so tests that
 * write add rows under their own company code or work on a copied database, and check results both
 * in the returned HTML and with site.Sql. A failed request surfaces as an Exception whose Message
 * holds the page text, which the rejection tests inspect.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class SiteTests
{
    private readonly Site site;
    /// <summary>
    /// xUnit passes in the shared Site of the "site" collection.
    /// </summary>
    public SiteTests(Site site) { this.site = site; }

    [Fact]
    public void RegisterMakesTheFirstPersonTheCompanyAdministrator()
    {
        Browser b = new Browser(site);
        b.Get("fLogin.aspx");
        b.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "", "cmdRegister", "register");
        // An empty password creates no account.
        Assert.Equal("", site.Sql("select id from user_pwd where c='NEWCO'"));
        b.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "secret", "cmdRegister", "register");
        // The first person registered for a new company is approved into the administrators group,
        // stored with a pbkdf2-prefixed hash, marks the database initialised and is logged in
        // through the c, e and db cookies.
        Assert.Equal("administrators", site.Sql("select d from user_group where s='approved' and c='NEWCO' and e='ann'"));
        Assert.StartsWith("pbkdf2:", site.Sql("select pwd from user_pwd where s='approved' and c='NEWCO' and e='ann'"));
        Assert.Equal("y", site.Sql("select vvalue from zz_option where parameter='initialised'"));
        Assert.Equal("NEWCO", b.Cookie("c"));
        Assert.Equal("ann", b.Cookie("e"));
        Assert.Equal("eb111", b.Cookie("db"));
        Browser ben = new Browser(site);
        ben.Get("fLogin.aspx");
        ben.Post("txtC", "NEWCO", "txtE", "ben", "txtPWD", "pw2", "cmdRegister", "register");
        // A later registrant for the same company stays pending, is told to ask the administrator
        // by name, and gets no login cookie.
        Assert.Equal("pending", site.Sql("select s from user_pwd where c='NEWCO' and e='ben'"));
        Assert.Contains("please contact company administrator for approval,ann", ben.Html);
        Assert.Null(ben.Cookie("c"));
        ben.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "x", "cmdRegister", "register");
        // Registering an existing company and user again is refused.
        Assert.Contains("sorry.user has existed.", ben.Html);
        ben.Login("NEWCO", "ann", "secret");
        Assert.Equal("ann", ben.Cookie("e"));
        new Browser(site).Login("QUOTECO", "o'neil", "pw", "register");
        Browser amy = new Browser(site);
        amy.Login("QUOTECO", "amy", "pw", "register");
        Assert.Contains("window.alert('register successfully.please contact company administrator for approval,o\\u0027neil')", amy.Html);
    }

    [Fact]
    public void LoginChecksThePasswordAndRedirects()
    {
        Browser b = new Browser(site);
        b.Get("fLogin.aspx");
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "wrong", "cmdLogin", "login");
        // A wrong password sets no cookie.
        Assert.Null(b.Cookie("c"));
        // A table and filter given to the login page carry through: after login the browser lands
        // on fTable showing only the b2 row.
        b.Get("fLogin.aspx?table=store_stock&filter=code = b2");
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        Assert.Equal("bob", b.Cookie("e"));
        Assert.Contains("fTable.aspx", b.Location);
        Assert.Contains("pear", b.Html);
        Assert.DoesNotContain("apple", b.Html);
    }

    [Fact]
    public void IdentityIsOnlyWhatTheLoginSigned()
    {
        Browser forged = new Browser(site);
        // Cookies set by hand, without a login, do not grant that identity: the page shows the
        // other greeting and none of the company's rows.
        foreach (string[] c in new[] { new[] { "db", "eb111" }, new[] { "c", "ACME" }, new[] { "e", "bob" } })
            forged.Cookies.Add(new Uri(site.Url), new System.Net.Cookie(c[0], c[1]));
        forged.Get("fTable.aspx?table=store_stock");
        Assert.Contains("Welcome1", forged.Html);
        Assert.DoesNotContain(">apple<", forged.Html);
        Browser master = new Browser(site);
        // The placeholder master user name does not log in.
        master.Login("ACME", "YOUR_MASTER_USER", "anything");
        Assert.Null(master.Cookie("c"));
        Browser named = new Browser(site);
        // Users registered into other companies, including one named root, see none of the seeded
        // company's rows.
        named.Login("MAGICCO", "zxcvbnm", "pw", "register");
        named.Get("fTable.aspx?table=store_stock");
        Assert.DoesNotContain(">apple<", named.Html);
        named.Login("ROOTCO", "root", "pw", "register");
        named.Get("fTable.aspx?table=store_stock&filter=code in a1,z9");
        Assert.DoesNotContain(">apple<", named.Html);
        Browser root = new Browser(site);
        // Only the configured superuser pair MAKER;root reads rows across companies.
        root.Login("MAKER", "root", "pw");
        root.Get("fTable.aspx?table=store_stock&filter=code in a1,z9");
        Assert.Contains(">apple<", root.Html);
        Assert.Contains(">plum<", root.Html);
    }

    [Fact]
    public void RequestsGiveNamesAndValuesNotSqlOrPaths()
    {
        Browser b = new Browser(site);
        b.Login("ACME", "bob", "pw");
        // Table names, database names, sort clauses and filters are checked before use; a rejected
        // one answers with an HTTP error whose text Browser puts in the Exception.
        Assert.Contains("invalid name", Assert.Throws<Exception>(() => b.Get("fTable.aspx?table=store_stock where 1=1 or id")).Message);
        Assert.Contains("invalid name", Assert.Throws<Exception>(() => b.Get("fTable.aspx?db=../database/eb111&table=store_stock")).Message);
        Assert.Contains("invalid sort", Assert.Throws<Exception>(() => b.Get("fTable.aspx?table=store_stock&Sort=order by (select 1)")).Message);
        Assert.Contains("invalid filter", Assert.Throws<Exception>(() => b.Get("fTable.aspx?table=store_stock&filter=quantity = 1 or 1=1")).Message);
        // Quotes in a filter value stay inside the value, so the added condition matches nothing.
        b.Get("fTable.aspx?table=store_stock&filter=code = b2' or 'a'='a");
        Assert.DoesNotContain(">apple<", b.Html);
        // A plain column sort with desc is accepted: 11 comes before 5.
        b.Get("fTable.aspx?table=store_stock&Sort= order by quantity desc, id");
        Assert.True(b.Html.IndexOf(">11<") < b.Html.IndexOf(">5<"));
    }

    // Chooses a column (its auto-postback), then adds the filter and queries, as a person does.
    public static void Filter(Browser b, string column, string formula, string value)
    {
        // Each post reads the form returned by the one before, so the formula and value are posted
        // to the page returned after the column's auto-postback.
        b.Post("ddlFColumn", column, "__EVENTTARGET", "ddlFColumn");
        b.Post("ddlFormula", formula, "txtFValue", value, "cmdAddFilter", "add filter");
        b.Post("cmdQuery", "query");
    }

    private static void InOrder(string html, params string[] texts)
    {
        // Compares where each ">text<" first appears, so each text must fill a whole cell.
        for (int i = 1; i < texts.Length; i++)
            Assert.True(html.IndexOf(">" + texts[i - 1] + "<") < html.IndexOf(">" + texts[i] + "<"), texts[i - 1] + " before " + texts[i]);
    }

    [Fact]
    public void RoleListsTheTablesTheUserMayRead()
    {
        Browser b = new Browser(site);
        b.Login("ACME", "bob", "pw");
        b.Get("fRole.aspx");
        // Each readable table is a link into fTable aimed at the center frame and titled with its
        // description.
        Assert.Contains("<a href='fTable.aspx?db=eb111&table=store_stock' target='center' title='store stock'>store_stock</a>", b.Html);
        // An apostrophe in a description must reach the title attribute encoded as &#39;.
        site.Sql("update zz_table set description='bob''s stores' where tablename='store_in'");
        b.Get("fRole.aspx");
        Assert.Contains("title='bob&#39;s stores'>store_in</a>", b.Html);
        Browser visitor = new Browser(site);
        // Without a login only tables open to visitors are listed: product_trade is, store_stock
        // is not.
        visitor.Get("fRole.aspx");
        Assert.Contains("table=product_trade'", visitor.Html);
        Assert.DoesNotContain("table=store_stock'", visitor.Html);
    }

    [Fact]
    public void BrowseShowsTheCompanysRowsNewestFirstAndSorts()
    {
        Browser b = new Browser(site);
        b.Login("ACME", "bob", "pw");
        b.Get("fTable.aspx?table=store_stock");
        // The heading joins database, table and description with hyphens.
        Assert.Contains("<h3>eb111-store_stock-store stock</h3>", b.Html);
        Assert.Contains("Welcome2ACME bob", b.Html);
        // plum belongs to another company and must not appear.
        Assert.DoesNotContain("plum", b.Html);
        // Rows come newest date first by default.
        InOrder(b.Html, "03/15/2024 00:00:00", "02/10/2024 00:00:00", "01/05/2024 00:00:00");
        // Clicking a column header sorts ascending, and clicking it again reverses the order.
        b.Post("__EVENTTARGET", b.Target("quantity"));
        InOrder(b.Html, "5", "7", "11");
        b.Post("__EVENTTARGET", b.Target("quantity"));
        InOrder(b.Html, "11", "7", "5");
        // Finds the check box whose value is price; posting it as null unticks it, and the query
        // drops that column.
        string box = Regex.Match(b.Html, @"name=""(clstVColumn\$\d+)""[^>]*value=""price""").Groups[1].Value;
        b.Post(box, null, "cmdQuery", "query");
        Assert.DoesNotContain(">price</a>", b.Html);
        Assert.Contains(">quantity</a>", b.Html);
        Browser visitor = new Browser(site);
        visitor.Get("fTable.aspx?table=product_trade");
        // A visitor sees the rows marked shown but not those marked hidden, plus a login link.
        Assert.Contains(">shown<", visitor.Html);
        Assert.DoesNotContain(">hidden<", visitor.Html);
        Assert.Contains(">login</a>", visitor.Html);
    }

    [Fact]
    public void PagesAndMaximumRecordsLimitTheGrid()
    {
        // Twelve rows under a new company and a user with a plain stored password, so other tests'
        // rows cannot change the counts here.
        for (int i = 1; i <= 12; i++) site.Sql("insert into store_stock(s,c,store,quantity) values('approved','PAGECO','p" + i + "'," + i + ")");
        site.Sql("insert into user_pwd(s,c,e,pwd) values('approved','PAGECO','pat','pw')");
        site.Sql("insert into user_group(s,c,e,d) values('approved','PAGECO','pat','administrators')");
        Browser b = new Browser(site);
        b.Login("PAGECO", "pat", "pw");
        b.Get("fTable.aspx?table=store_stock");
        // Only the first page appears: the newest row, p12, is there and p2 only after the
        // next-page link.
        Assert.Contains(">p12<", b.Html);
        Assert.DoesNotContain(">p2<", b.Html);
        b.Post("__EVENTTARGET", b.Target("&gt;"));
        Assert.Contains(">p2<", b.Html);
        Assert.DoesNotContain(">p12<", b.Html);
        // Raising the page size takes an auto-postback and then a query before all twelve rows
        // show.
        b.Post("ddlPageSize", "20", "__EVENTTARGET", "ddlPageSize");
        b.Post("cmdQuery", "query");
        Assert.Contains(">p12<", b.Html);
        Assert.Contains(">p1<", b.Html);
    }

    [Fact]
    public void FiltersSelectTheMatchingRows()
    {
        Browser b = new Browser(site);
        b.Login("ACME", "bob", "pw");
        b.Get("fTable.aspx?table=store_stock");
        Filter(b, "product", "like", "ppl");
        Assert.Contains(">apple<", b.Html);
        Assert.DoesNotContain(">pear<", b.Html);
        // Deleting the filter from the list and querying again brings back the other rows.
        b.Post("lstFilter", "product like ppl", "cmdDeleteFilter", "delete filter");
        b.Post("cmdQuery", "query");
        Assert.Contains(">pear<", b.Html);
        string[][] cases = {
            new[] { "product", "prefix-like", "pe", "pear" }, new[] { "code", "=", "b2", "pear" }, new[] { "code", "in", "b2,zz", "pear" },
            new[] { "code", "<>", "a1", "pear" }, new[] { "quantity", ">", "6", "pear,11" }, new[] { "quantity", ">=", "7", "pear,11" },
            new[] { "quantity", "<", "7", "apple" }, new[] { "quantity", "<=", "5", "apple" },
            new[] { "ddate", "=", "2024-02-10", "pear" }, new[] { "ddate", ">", "2024-02-10", "11" }, new[] { "ddate", "<=", "2024-02-10", "apple,pear" },
            new[] { "ddate", "<>", "2024-02-10", "apple,11" }, new[] { "ddate", "in", "2024-01-05,2024-03-15", "apple,11" } };
        // Each case loads a fresh page, labels apple rows by quantity ("apple" for 5, otherwise
        // the number) and pear rows as "pear", sorts both lists and prefixes the case, so a
        // failure names the case.
        foreach (string[] c in cases)
        {
            b.Get("fTable.aspx?table=store_stock");
            Filter(b, c[0], c[1], c[2]);
            string rows = string.Join(",", Regex.Matches(b.Html, @"<td>(apple|pear)</td><td>(\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value == "pear" ? "pear" : m.Groups[2].Value == "5" ? "apple" : m.Groups[2].Value).OrderBy(x => x));
            Assert.Equal(c[0] + " " + c[1] + " " + c[2] + ": " + string.Join(",", c[3].Split(',').OrderBy(x => x)), c[0] + " " + c[1] + " " + c[2] + ": " + rows);
        }
        // Values listed for a column in zz_table_value become the filter's drop-down options.
        site.Sql("insert into zz_table_value(tablename,columnname,values) values('store_stock','store','north,south,east')");
        b.Get("fTable.aspx?table=store_stock");
        b.Post("ddlFColumn", "store", "__EVENTTARGET", "ddlFColumn");
        Assert.Contains("<option value=\"east\">east</option>", b.Html);
        b.Post("ddlFColumn", "code", "__EVENTTARGET", "ddlFColumn");
        // Select mode lists the codes in the company's own rows, not another company's z9.
        b.Post("ddlFMode", "select", "__EVENTTARGET", "ddlFMode");
        Assert.Contains("<option value=\"b2\">b2</option>", b.Html);
        Assert.DoesNotContain("<option value=\"z9\">", b.Html);
    }

    [Fact]
    public void SummaryGroupsAndSums()
    {
        Browser b = new Browser(site);
        b.Login("ACME", "bob", "pw");
        b.Get("fTable.aspx?table=store_stock");
        // Summary groups by the text columns and sums quantity, one row for each store and code
        // pair.
        b.Post("cmdSummary", "summary");
        Assert.Contains("fTableSum.aspx", b.Location);
        Assert.Contains("<h3>summary-store_stock-store stock</h3>", b.Html);
        Assert.Matches("<td>north</td><td>a1</td><td>5</td>", b.Html);
        Assert.Matches("<td>south</td><td>a1</td><td>11</td>", b.Html);
        Assert.DoesNotContain("west", b.Html);
        string box = Regex.Match(b.Html, @"name=""(clstVColumn\$\d+)""[^>]*value=""code""").Groups[1].Value;
        // Unticking code regroups by store alone, so north's quantities add up to 12.
        b.Post(box, null, "cmdQuery", "query");
        Assert.Contains("<td>north</td><td>12</td>", b.Html);
        b.Post("ddlFColumn", "code", "__EVENTTARGET", "ddlFColumn");
        b.Post("ddlFormula", "=", "txtFValue", "a1", "cmdAddFilter", "add filter");
        b.Post("cmdQuery", "query");
        Assert.Contains("<td>north</td><td>5</td>", b.Html);
        // The summary also takes a filter in its URL and rejects one naming an unknown column.
        b.Get("fTableSum.aspx?table=store_stock&filter=ddate = 2024-03-15");
        Assert.Contains("<td>south</td><td>a1</td><td>11</td>", b.Html);
        Assert.DoesNotContain("<td>north</td>", b.Html);
        Exception ex = Assert.Throws<Exception>(() => b.Get("fTableSum.aspx?table=store_stock&filter=nosuch = 1"));
        Assert.Contains("invalid filter", ex.Message);
    }

    [Fact]
    public void ChartDrawsAGifOfTheBars()
    {
        Browser b = new Browser(site);
        b.Get("fImage.aspx?caption=a,b,c&value=1,2,1");
        // The chart answers with GIF data when captions and values have equal counts, and with no
        // GIF when they differ.
        Assert.StartsWith("GIF8", b.Html);
        b.Get("fImage.aspx?caption=a,b&value=1,2,1");
        Assert.DoesNotContain("GIF8", b.Html);
    }

    [Fact]
    public void LanguageShowsAliasesAndFiltersThroughThem()
    {
        // Works on a copy, so the changed language option stays out of the database other tests
        // use.
        string db = site.Db.Replace("eb111.mdb", "lang.mdb");
        System.IO.File.Copy(site.Db, db);
        cDB oDB = TestDb.Open(db);
        oDB.ExecuteNonQuery("alter table zz_language add Deutsch text");
        // Adds a translation column and makes it the site language.
        oDB.ExecuteNonQuery("insert into zz_language(name,Deutsch) values('query','Suchen'),('product','Produkt'),('apple','Apfel'),('like','wie'),('code','Code Nr')");
        oDB.ExecuteNonQuery("update zz_option set vvalue='Deutsch' where parameter='language'");
        oDB.CloseDatabase();
        Browser b = new Browser(site);
        // db=lang on the login page makes the session use the copied database.
        b.Get("fLogin.aspx?db=lang");
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        b.Get("fTable.aspx?db=lang&table=store_stock");
        // The query button, a column header and a cell value all show their aliases.
        Assert.Contains("value=\"Suchen\"", b.Html);
        Assert.Contains(">Produkt</a>", b.Html);
        Assert.Contains(">Apfel<", b.Html);
        // The filter is given in aliases and must still match the untranslated rows.
        Filter(b, "Produkt", "wie", "Apfel");
        Assert.Contains(">Apfel<", b.Html);
        Assert.DoesNotContain(">pear<", b.Html);
        // A URL filter may name a column by an alias containing a space.
        b.Get("fTableSum.aspx?db=lang&table=store_stock&filter=Code Nr prefix like a");
        Assert.Contains("<td>a1</td>", b.Html);
        Assert.DoesNotContain("<td>b2</td>", b.Html);
    }
}
