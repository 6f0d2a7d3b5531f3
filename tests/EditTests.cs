/*
 * Drives fTable.aspx as the EDCO administrator "ed", through the shared site fixture and a Browser
 * that posts form fields by name. Each test seeds its rows with site.Sql, opens a table page
 * (often with a filter), posts buttons or `__EVENTTARGET` links found by Browser.Target, and then
 * checks both the stored rows and the returned HTML. The tests cover inserting and editing rows,
 * bulk updates limited by zz_table_update, copy, delete, paging, file upload, applying rows to
 * another table through zz_table_apply, class and contact links, login and exit, and the store,
 * leave and room-booking triggers. All tests share one site and its database, so each test gives
 * its seeded rows distinct values (store, title, description) and filters on them.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// fTable.aspx's editing jobs, as a company's administrator, through the started site.
[Collection("site")]
public class EditTests
{
    private readonly Site site;
    public EditTests(Site site) { this.site = site; }

    private Browser Open(string table, string filter = null)
    {
        Browser b = new Browser(site);
        b.Login("EDCO", "ed", "pw");
        // The filter travels in the query string as a plain "column = value" text.
        b.Get("fTable.aspx?table=" + table + (filter == null ? "" : "&filter=" + filter));
        return b;
    }

    // The names of the edit row's fields (id first, then the columns), or of the rows' check boxes.
    private static string[] Names(Browser b, string pattern)
    {
        // The grid's control names look like dgData$ctlNN$name. The pattern picks either the
        // edit-row fields (ctl followed by digits) or row controls such as cbSelect, kept in page
        // order.
        return Regex.Matches(b.Html, @"name=""(dgData\$ctl\d+\$" + pattern + @")""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void InsertOpensTheNewRowForEditingAndUpdateStoresIt()
    {
        // Registering "annual,sick" for the leave column makes the edit row show that column as a
        // drop-down list (ddl3) with those options.
        site.Sql("insert into zz_table_value(tablename,columnname,values) values('leave_record','leave','annual,sick')");
        Browser b = Open("leave_record");
        // The "0" prefix turns an empty max(id) into "0", so on an empty table next is 1.
        string next = (int.Parse("0" + site.Sql("select max(id) from leave_record")) + 1).ToString();
        b.Post("cmdInsert", "insert");
        // Insert fills c and e from the logged-in company and user, and leaves the new row open
        // for editing with a textarea.
        Assert.Equal("EDCO|ed", site.Sql("select c||'|'||e from leave_record where id=" + next));
        Assert.Contains("<option value=\"sick\">sick</option>", b.Html);
        Assert.Contains("<textarea", b.Html);
        string[] f = Names(b, @"ctl\d+");
        // s, c, e, (leave: a list), bdate, edate, hours, description
        b.Post(f[0], "pending", f[3], "2025-1-2", f[4], "1/3/2025", f[5], "8", Names(b, "ddl3")[0], "sick", f[6], "first\r\nsecond", "__EVENTTARGET", b.Target("update"));
        string row = "select s||'|'||leave||'|'||bdate||'|'||edate||'|'||hours||'|'||description from leave_record where id=" + next;
        string stored = "pending|sick|2025-01-02 00:00:00|2025-01-03 00:00:00|8.0|first<br>second";
        Assert.Equal(stored, site.Sql(row));
        Assert.DoesNotContain("<textarea", b.Html);
        b.Post("__EVENTTARGET", b.Target("edit"));
        // A value that carries extra SQL after the number is refused with "invalid value", and the
        // next line checks that the row did not change.
        Assert.Contains("invalid value", Assert.Throws<Exception>(() => b.Post(Names(b, @"ctl\d+")[5], "9, description='x'", "__EVENTTARGET", b.Target("update"))).Message);
        Assert.Equal(stored, site.Sql(row));
        // Filtering on the new id and then updating without changes has to store the same values
        // again. Dates are shown as MM/dd/yyyy HH:mm:ss both in the edit box and in the grid.
        b.Get("fTable.aspx?table=leave_record&filter=id = " + next);
        b.Post("__EVENTTARGET", b.Target("edit"));
        Assert.Contains("value=\"01/02/2025 00:00:00\"", b.Html);
        b.Post("__EVENTTARGET", b.Target("update"));
        Assert.Equal(stored, site.Sql(row));
        Assert.Contains(">01/03/2025 00:00:00<", b.Html);
        b.Post("cmdInsert", "insert");
        // Cancel closes the edit row that insert opened, so no textarea is left on the page.
        b.Post("__EVENTTARGET", b.Target("cancel"));
        Assert.DoesNotContain("<textarea", b.Html);
        b = Open("leave_specification");
        next = (int.Parse("0" + site.Sql("select max(id) from leave_specification")) + 1).ToString();
        b.Post("cmdInsert", "insert");
        Assert.Equal("EDCO|ed", site.Sql("select c||'|'||e from leave_specification where id=" + next));
        Assert.Contains(">update</a>", b.Html);
    }

    [Fact]
    public void EditAndUpdateManyKeepToTheUpdateFilter()
    {
        // The zz_table_update entry for user_address names column e, and only the two pending rows
        // get edit and delete links.
        site.Sql("insert into zz_table_update(tablename,filter) values('user_address','e')");
        site.Sql("insert into user_address(s,c,e,address) values('approved','EDCO','upd','locked'),('pending','EDCO','upd','open'),('pending','EDCO','upd','open2')");
        Browser b = Open("user_address", "e = upd");
        Assert.Equal(2, Regex.Matches(b.Html, ">edit</a>").Count);
        Assert.Equal(2, Regex.Matches(b.Html, ">delete</a>").Count);
        b.Post("__EVENTTARGET", b.Target("edit"));
        // The first edit row is open2, so index 4 of its fields sets open2's phone to 99.
        b.Post(Names(b, @"ctl\d+")[4], "99", "__EVENTTARGET", b.Target("update"));
        Assert.Equal("99", site.Sql("select phone from user_address where address='open2'"));
        string[] boxes = Names(b, "cbSelect");
        b.Post("ddlUColumn", "phone", "__EVENTTARGET", "ddlUColumn");
        // All three rows are ticked, yet only the two pending rows get 555, which leaves the
        // approved row's phone empty (the trailing ";").
        b.Post(boxes[0], "on", boxes[1], "on", boxes[2], "on", "txtUValue", "555", "cmdUpdate", "update");
        Assert.Equal("555;555;", Column("select phone from user_address where address='?'", "open2", "open", "locked"));
        b.Post("ddlUColumn", "s", "__EVENTTARGET", "ddlUColumn");
        b.Post(boxes[0], "on", "txtUValue", "approved", "cmdUpdate", "update");
        // boxes[0] is open2's row, and a bulk update of column s leaves it pending.
        Assert.Equal("pending", site.Sql("select s from user_address where address='open2'"));
    }

    [Fact]
    public void DeleteCopyAndSelectAll()
    {
        // With eleven matching rows and ten rows to a page, the first page has ten rows and the
        // second page has one.
        for (int i = 1; i <= 11; i++) site.Sql("insert into store_stock(s,c,store,code,quantity) values('approved','EDCO','del','d" + i + "'," + i + ")");
        Browser b = Open("store_stock", "store = del");
        b.Post("cmdSelectAll", "select all");
        // "select all" ticks only the ten rows on the page.
        Assert.Equal(10, Regex.Matches(b.Html, "type=\"checkbox\" name=\"dgData[^\"]*\" checked").Count);
        b.Post("cmdUnselectAll", "unselect all");
        Assert.Equal(0, Regex.Matches(b.Html, "type=\"checkbox\" name=\"dgData[^\"]*\" checked").Count);
        string[] boxes = Names(b, "cbSelect");
        b.Post(boxes[0], "on", boxes[1], "on", "cmdCopy", "copy");
        // The two ticked rows include d11, so the copy makes a second d11 and 13 rows in total.
        Assert.Equal("2", site.Sql("select count(*) from store_stock where store='del' and code='d11'"));
        Assert.Equal("13", site.Sql("select count(*) from store_stock where store='del'"));
        // The second page holds the remaining 3 of 13 rows, and deleting them leaves 10, which fit
        // on one page.
        b.Post("__EVENTTARGET", b.Target("&gt;"));
        boxes = Names(b, "cbSelect");
        Assert.Equal(3, boxes.Length);
        b.Post(boxes[0], "on", boxes[1], "on", boxes[2], "on", "cmdDelete", "delete");
        Assert.Equal("10", site.Sql("select count(*) from store_stock where store='del'"));
        Assert.Equal(10, Names(b, "cbSelect").Length);
        // The row's own delete link removes one row more, which leaves 9.
        b.Post("__EVENTTARGET", b.Target("delete"));
        Assert.Equal("9", site.Sql("select count(*) from store_stock where store='del'"));
    }

    [Fact]
    public void FilesUploadListOpenAndDelete()
    {
        site.Sql("insert into document(s,c,e,title) values('approved','EDCO','ed','contract')");
        Browser b = Open("document", "title = contract");
        string box = Names(b, "cbSelect")[0];
        byte[] data = Encoding.UTF8.GetBytes("hello file");
        b.Post("iFile", "note.txt", data, box, "on", "cmdUpload", "upload");
        // Uploading the same file name twice leaves the file column as a single "note.txt" and not
        // a list with it twice.
        b.Post("iFile", "note.txt", data, box, "on", "cmdUpload", "upload");
        Assert.Equal("note.txt", site.Sql("select file from document where title='contract'"));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(site.Root, "file", "document", "note.txt")));
        Assert.Contains("<option value=\"note.txt\">note.txt</option>", b.Html);
        b.Post("__EVENTTARGET", b.Target("open file"));
        // "open file" answers with the stored bytes themselves as the response body.
        Assert.Equal("hello file", b.Html);
        b = Open("document", "title = contract");
        b.Post("__EVENTTARGET", b.Target("delete file"));
        Assert.Equal("", site.Sql("select file from document where title='contract'"));
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(site.Root, "file", "document", "note.txt")));
        // An .aspx upload is refused with "invalid file type", and no file is written to the
        // table's folder.
        Assert.Contains("invalid file type", Assert.Throws<Exception>(() => b.Post("iFile", "page.aspx", data, Names(b, "cbSelect")[0], "on", "cmdUpload", "upload")).Message);
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(site.Root, "file", "document", "page.aspx")));
    }
    [Fact]
    public void ApplyCopiesTickedRowsWithBackReferences()
    {
        // The rule copies s, c, e, ass and fund, with %c% and %e% taken from the logged-in user,
        // and only for rows whose type is 'month line'. That is why lathe ('year line') is not
        // copied.
        site.Sql("insert into zz_table_apply(tablename,rtablename,columnlist,valuelist,filter) values('fn_asset','fn_asset_depreciation','s,c,e,ass,fund','''pending'',''%c%'',''%e%'',ass,bfund','type=''month line''')");
        site.Sql("insert into zz_table_name(tablename,columnkey,columnvalue,rtablename,rcolumnkey,rcolumnvalue) values('fn_asset_depreciation','ass','d','fn_asset','ass','d')");
        site.Sql("update fn_asset_depreciation set d='' where d is null"); // UpdateName fills one key a call: none of other tests'
        // press has bfund 50, which lands in fund as 50.0, and d 'ops' comes back through the
        // zz_table_name mapping on ass.
        site.Sql("insert into fn_asset(s,c,e,d,ass,type,bfund) values('pending','EDCO','ed','ops','press','month line',50),('pending','EDCO','ed','ops','lathe','year line',70)");
        Browser b = Open("fn_asset", "d = ops");
        string[] boxes = Names(b, "cbSelect");
        b.Post(boxes[0], "on", boxes[1], "on", "ddlRTable", "fn_asset_depreciation", "cmdApply", "apply");
        string id = site.Sql("select id from fn_asset where ass='press'");
        // Each copied row records its source in ir as "table;id", and the result page links back
        // to that source through a "refer" link.
        Assert.Equal("pending|EDCO|ed|50.0|ops", site.Sql("select s||'|'||c||'|'||e||'|'||fund||'|'||d from fn_asset_depreciation where ir='fn_asset;" + id + "'"));
        Assert.Equal("", site.Sql("select id from fn_asset_depreciation where ass='lathe'"));
        Assert.Contains("table=fn_asset_depreciation", b.Location);
        Assert.Contains(">press<", b.Html);
        Assert.Contains("fTable.aspx?db=eb111&amp;table=fn_asset&amp;filter=id = " + id + "\">refer</a>", b.Html);
        b.Get("fTable.aspx?table=fn_asset&filter=d = ops");
        // The source table page links to the rows that point at it, filtered on ir.
        Assert.Contains("&table=fn_asset_depreciation&filter=ir = fn_asset;" + id + "'>fn_asset_depreciation</a>", b.Html);
    }

    [Fact]
    public void ClassFunctionAndContactLinks()
    {
        site.Sql("insert into zz_table_class(tablename,columnname) values('leave_specification','leave')");
        site.Sql("insert into user_address(s,c,e,address) values('approved','EDCO','ed','1 Main Street')");
        site.Sql("insert into document(s,c,e,title,class) values('approved','EDCO','ed','memo','notes')");
        site.Sql("insert into leave_specification(s,c,leave) values('approved','EDCO','sabbatical')");
        Browser b = Open("leave_specification");
        // Registering leave in zz_table_class turns each leave value into a link that filters the
        // same table on that value, with MaxRecords and PageSize added.
        Assert.Contains("<a href='fTable.aspx?db=eb111&table=leave_specification&filter=leave = sabbatical&MaxRecords=100&PageSize=10' target='center'>sabbatical</a>", b.Html);
        site.Sql("insert into store_stock(s,c,e,store) values('approved','EDCO','ed','contact')");
        b = Open("store_stock");
        // store_stock has no function button, while document has one that leads to
        // fTableFile.aspx.
        Assert.DoesNotContain("name=\"cmdFunction\"", b.Html);
        // The contact link goes to user_address for the row's user, where that user's address is
        // listed.
        string contact = Regex.Match(b.Html, "href=\"(fTable.aspx\\?db=eb111&amp;table=user_address[^\"]*)\">contact").Groups[1].Value;
        b.Get(System.Web.HttpUtility.HtmlDecode(contact));
        Assert.Contains("1 Main Street", b.Html);
        b = Open("document");
        Assert.Contains("name=\"cmdFunction\" value=\"document\"", b.Html);
        b.Post("cmdFunction", "document");
        Assert.Contains("fTableFile.aspx?db=eb111&table=document", Uri.UnescapeDataString(b.Location));
    }

    [Fact]
    public void LoginAndExit()
    {
        Browser b = new Browser(site);
        // A visitor who is not logged in sees Welcome1, and the login link carries the table and
        // filter on to fLogin.aspx.
        b.Get("fTable.aspx?table=product_trade&filter=p = shown");
        Assert.Contains("Welcome1", b.Html);
        b.Post("__EVENTTARGET", "lbLogin");
        Assert.Contains("fLogin.aspx?db=eb111&table=product_trade&filter=p = shown", Uri.UnescapeDataString(b.Location));
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        // After login, Welcome2 is followed by the company and user, and exit removes the "c"
        // cookie.
        Assert.Contains("Welcome2ACME bob", b.Html);
        b.Post("__EVENTTARGET", "lbExit");
        Assert.Contains("Welcome1", b.Html);
        Assert.Null(b.Cookie("c"));
    }

    // Sets the column of every row that the filter shows, with the Update button, which runs the table's trigger.
    private void UpdateAll(string table, string filter, string column, string value)
    {
        Browser b = Open(table, filter);
        b.Post("ddlUColumn", column, "__EVENTTARGET", "ddlUColumn");
        // The checkbox names are paired with "on" and then joined to the value and button, so
        // every row on the page is ticked in a single post.
        b.Post(Names(b, "cbSelect").SelectMany(n => new[] { n, "on" }).Concat(new[] { "txtUValue", value, "cmdUpdate", "update" }).ToArray());
    }

    private string Column(string sql, params string[] keys)
    {
        // Each key takes the place of "?" and the results are joined with ";". A key with no value
        // leaves an empty part, as in "555;555;".
        return string.Join(";", keys.Select(k => site.Sql(sql.Replace("?", k))));
    }

    [Fact]
    public void StoreTriggersMoveStock()
    {
        site.Sql("insert into store_stock(s,c,store,code,product,quantity,price) values('approved','EDCO','trig','t1','tea',10,2)");
        site.Sql("insert into store_in(s,c,e,store,code,product,quantity,price,ddate,instore) values('pending','EDCO','ed','trig','t1','tea',30,4,'2024-06-01 00:00:00','n'),('pending','EDCO','ed','trig','t2','jam',5,3,'2024-06-02 00:00:00','n')");
        UpdateAll("store_in", "store = trig", "s", "approved");
        // Stock t1 had 10 at price 2, and 30 come in at 4: (10*2+30*4)/40 = 3.5 over 40 units. t2
        // has no stock row, so one is created with the incoming quantity, price and date.
        Assert.Equal("40.0|3.5;5.0|3.0|2024-06-02 00:00:00", site.Sql("select quantity||'|'||price from store_stock where store='trig' and code='t1'") + ";" + site.Sql("select quantity||'|'||price||'|'||ddate from store_stock where store='trig' and code='t2'"));
        Assert.Equal("y;y", Column("select instore from store_in where code='?'", "t1", "t2"));
        site.Sql("insert into store_out(s,c,e,store,code,quantity,cost) values('pending','EDCO','ed','trig','t1',15,0),('pending','EDCO','ed','trig','t2',6,0),('pending','EDCO','ed','trig','t9',1,0)");
        UpdateAll("store_out", "store = trig", "s", "approved");
        // 15 of t1's 40 go out, which leaves 25, and the issue's cost becomes the stock price 3.5.
        // t2 asks for 6 of 5 and t9 has no stock, so both become unapproved with cost 0.
        Assert.Equal("25", site.Sql("select quantity from store_stock where store='trig' and code='t1'"));
        Assert.Equal("approved|3.5;unapproved|0.0;unapproved|0.0", Column("select s||'|'||cost from store_out where store='trig' and code='?'", "t1", "t2", "t9"));
    }

    [Fact]
    public void LeaveTriggerRefusesOverflowAndRepeats()
    {
        site.Sql("insert into leave_specification(s,c,leave,hours,annual,either) values('approved','EDCO','holiday','80+%years%*8','n',''),('approved','EDCO','wedding','24','y',''),('approved','EDCO','funeral','16','n','wedding')");
        site.Sql("insert into leave_adjustment(s,c,e,leave,ddate,hours) values('approved','EDCO','ed','holiday','2030-01-01 00:00:00',8)");
        // 80 hours + 8 adjusted - 72 taken leave 16 hours: two days fit, three do not
        site.Sql("insert into leave_record(s,c,e,leave,bdate,edate,hours,description) values('approved','EDCO','ed','holiday','2030-02-01 00:00:00','2030-02-09 00:00:00',8,'taken')");
        site.Sql("insert into leave_record(s,c,e,leave,bdate,edate,hours,description) values('approved','EDCO','ed','holiday','2030-03-01 00:00:00','2030-03-02 00:00:00',8,'a'),('approved','EDCO','ed','holiday','2030-04-01 00:00:00','2030-04-03 00:00:00',8,'b')");
        site.Sql("insert into leave_record(s,c,e,leave,bdate,edate,hours,description) values('approved','EDCO','ed','wedding','2030-05-01 00:00:00','2030-05-01 00:00:00',8,'c'),('approved','EDCO','ed','wedding','2030-06-01 00:00:00','2030-06-01 00:00:00',8,'d'),('approved','EDCO','ed','funeral','2030-07-01 00:00:00','2030-07-01 00:00:00',8,'e')");
        UpdateAll("leave_record", "description in a,b,c,d,e", "s", "pending");
        // The keys are the months of bdate: a and d stay pending, b needs three days against two
        // that fit, and c and e are refused as overflow.
        Assert.Equal("pending|a;unapproved|overflow;unapproved|overflow;pending|d;unapproved|overflow",
            Column("select s||'|'||description from leave_record where bdate='2030-0?-01 00:00:00'", "3", "4", "5", "6", "7"));
    }

    [Fact]
    public void BookingTriggerMarksConflicts()
    {
        site.Sql("insert into room_booking(s,c,room,bdate,edate,description) values('approved','EDCO','blue','2030-01-01 09:00:00','2030-01-01 11:00:00','first'),('pending','EDCO','blue','2030-01-01 10:00:00','2030-01-01 12:00:00','overlap'),('pending','EDCO','red','2030-01-01 10:00:00','2030-01-01 12:00:00','other room')");
        site.Sql("insert into room_booking(s,c,room,bdate,edate,description) values('approved','EDCO','blue','2030-01-01 14:00:00','2030-01-01 15:00:00','second'),('pending','EDCO','blue','2030-01-01 14:00:00','2030-01-01 14:30:00','start'),('pending','EDCO','blue','2030-01-01 14:30:00','2030-01-01 15:00:00','end'),('pending','EDCO','blue','2030-01-01 15:00:00','2030-01-01 16:00:00','touch')");
        UpdateAll("room_booking", "description in overlap,other room,start,end,touch", "s", "approved");
        // "overlap" (10 to 12) crosses the approved 9 to 11 booking in blue and is marked as a
        // conflict, while the same hours in red are approved.
        Assert.Equal("unapproved|conflict;approved|other room", Column("select s||'|'||description from room_booking where room='?' and bdate='2030-01-01 10:00:00'", "blue", "red"));
        // Sorted by start and then end, the rows are start, second, end and touch. start and end
        // fall inside second's 14 to 15 slot, while touch begins just as second ends and is
        // approved.
        Assert.Equal("unapproved|conflict;approved|second;unapproved|conflict;approved|touch", site.Rows("select s,description from room_booking where room='blue' and bdate>='2030-01-01 14:00:00' order by bdate,edate"));
    }
}
