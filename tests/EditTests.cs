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
        b.Login("ACME", "bob", "pw");
        b.Get("fTable.aspx?table=" + table + (filter == null ? "" : "&filter=" + filter));
        return b;
    }

    // The names of the edit row's fields (id first, then the columns), or of the rows' check boxes.
    private static string[] Names(Browser b, string pattern)
    {
        return Regex.Matches(b.Html, @"name=""(dgData\$ctl\d+\$" + pattern + @")""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    private static string Link(Browser b, string text, int row)
    {
        return Regex.Matches(b.Html, @"__doPostBack\(&#39;(dgData\$ctl\d+\$ctl\d+)&#39;,&#39;&#39;\)"">" + text + "</a>").Cast<Match>().Select(m => m.Groups[1].Value).ElementAt(row);
    }

    [Fact]
    public void InsertOpensTheNewRowForEditingAndUpdateStoresIt()
    {
        site.Sql("insert into zz_table_value(tablename,columnname,values) values('leave_record','leave','annual,sick')");
        Browser b = Open("leave_record");
        string next = (int.Parse("0" + site.Sql("select max(id) from leave_record")) + 1).ToString();
        b.Post("cmdInsert", "insert");
        Assert.Equal("ACME|bob", site.Sql("select c||'|'||e from leave_record where id=" + next));
        Assert.Contains("<option value=\"sick\">sick</option>", b.Html);
        Assert.Contains("<textarea", b.Html);
        string[] f = Names(b, @"ctl\d+");
        // s, c, e, (leave: a list), bdate, edate, hours, description
        b.Post(f[0], "pending", f[4], "2025-01-02 00:00:00", f[5], "8", Names(b, "ddl3")[0], "sick", f[6], "first\r\nsecond", "__EVENTTARGET", Link(b, "update", 0));
        Assert.Equal("pending|sick|8.0|first<br>second", site.Sql("select s||'|'||leave||'|'||hours||'|'||description from leave_record where id=" + next));
        Assert.DoesNotContain("<textarea", b.Html);
        b.Post("cmdInsert", "insert");
        b.Post("__EVENTTARGET", Link(b, "cancel", 0));
        Assert.DoesNotContain("<textarea", b.Html);
    }

    [Fact]
    public void EditAndUpdateManyKeepToTheUpdateFilter()
    {
        site.Sql("insert into zz_table_update(tablename,filter) values('store_out','e')");
        site.Sql("insert into store_out(s,c,e,store,code,quantity,cost) values('approved','ACME','bob','x','locked',1,1),('pending','ACME','bob','x','open',1,1),('pending','ACME','bob','x','open2',1,1)");
        Browser b = Open("store_out", "store = x");
        Assert.Equal(2, Regex.Matches(b.Html, ">edit</a>").Count);
        Assert.Equal(2, Regex.Matches(b.Html, ">delete</a>").Count);
        b.Post("__EVENTTARGET", Link(b, "edit", 0));
        string[] f = Names(b, @"ctl\d+");
        b.Post(f[6], "99", "__EVENTTARGET", Link(b, "update", 0));
        Assert.Equal("99", site.Sql("select quantity from store_out where code='open2'"));
        string[] boxes = Names(b, "cbSelect");
        b.Post("ddlUColumn", "product", "__EVENTTARGET", "ddlUColumn");
        b.Post(boxes[0], "on", boxes[1], "on", boxes[2], "on", "txtUValue", "nut", "cmdUpdate", "update");
        Assert.Equal("nut,nut,", string.Join(",", new[] { "open2", "open", "locked" }.Select(c => site.Sql("select product from store_out where code='" + c + "'"))));
        b.Post("ddlUColumn", "s", "__EVENTTARGET", "ddlUColumn");
        b.Post(boxes[0], "on", "txtUValue", "approved", "cmdUpdate", "update");
        Assert.Equal("pending", site.Sql("select s from store_out where code='open2'"));
    }

    [Fact]
    public void DeleteCopyAndSelectAll()
    {
        for (int i = 1; i <= 11; i++) site.Sql("insert into store_stock(s,c,store,code,quantity) values('approved','ACME','del','d" + i + "'," + i + ")");
        Browser b = Open("store_stock", "store = del");
        b.Post("cmdSelectAll", "select all");
        Assert.Equal(10, Regex.Matches(b.Html, "type=\"checkbox\" name=\"dgData[^\"]*\" checked").Count);
        b.Post("cmdUnselectAll", "unselect all");
        Assert.Equal(0, Regex.Matches(b.Html, "type=\"checkbox\" name=\"dgData[^\"]*\" checked").Count);
        string[] boxes = Names(b, "cbSelect");
        b.Post(boxes[0], "on", boxes[1], "on", "cmdCopy", "copy");
        Assert.Equal("2", site.Sql("select count(*) from store_stock where store='del' and code='d11'"));
        Assert.Equal("13", site.Sql("select count(*) from store_stock where store='del'"));
        b.Post("__EVENTTARGET", Regex.Match(b.Html, @"__doPostBack\(&#39;(dgData\$ctl\d+\$ctl\d+)&#39;,&#39;&#39;\)"">&gt;</a>").Groups[1].Value);
        boxes = Names(b, "cbSelect");
        Assert.Equal(3, boxes.Length);
        b.Post(boxes[0], "on", boxes[1], "on", boxes[2], "on", "cmdDelete", "delete");
        Assert.Equal("10", site.Sql("select count(*) from store_stock where store='del'"));
        Assert.Equal(10, Names(b, "cbSelect").Length);
        b.Post("__EVENTTARGET", Link(b, "delete", 0));
        Assert.Equal("9", site.Sql("select count(*) from store_stock where store='del'"));
    }

    [Fact]
    public void FilesUploadListOpenAndDelete()
    {
        site.Sql("insert into document(s,c,e,title) values('approved','ACME','bob','contract')");
        Browser b = Open("document", "title = contract");
        string box = Names(b, "cbSelect")[0];
        byte[] data = Encoding.UTF8.GetBytes("hello file");
        b.Post("iFile", "note.txt", data, box, "on", "cmdUpload", "upload");
        b.Post("iFile", "note.txt", data, box, "on", "cmdUpload", "upload");
        Assert.Equal("note.txt", site.Sql("select file from document where title='contract'"));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(site.Root, "file", "document", "note.txt")));
        Assert.Contains("<option value=\"note.txt\">note.txt</option>", b.Html);
        b.Post("__EVENTTARGET", Link(b, "open file", 0));
        Assert.Equal("hello file", b.Html);
        b = Open("document", "title = contract");
        b.Post("__EVENTTARGET", Link(b, "delete file", 0));
        Assert.Equal("", site.Sql("select file from document where title='contract'"));
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(site.Root, "file", "document", "note.txt")));
    }
}
