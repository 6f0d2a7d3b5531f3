/*
 * Tests the pages for tables registered in zz_table_book, _file, _link, _tree and _survey, logged
 * in as an ACME user (bob unless stated), through the shared site. The tests seed rows with
 * site.Sql, open fTableBook, fTableFile, fTableLink, fTableTree and the survey pages, post
 * drop-downs and buttons, and check the rendered HTML, the redirect Location and the stored rows.
 * Settings a test changes on the shared database are put back at its end, so later tests see the
 * rows as they were.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

// The pages of tables registered in zz_table_book, _file, _link, _tree and _survey, through the started site.
[Collection("site")]
public class RegisteredPageTests
{
    private readonly Site site;
    public RegisteredPageTests(Site site) { this.site = site; }

    private Browser Login(string e = "bob")
    {
        Browser b = new Browser(site);
        b.Login("ACME", e, "pw");
        return b;
    }

    [Fact]
    public void BookingBooksAFreeSlot()
    {
        // The second room's name holds a quote, to check that its booking page still lists every
        // slot.
        site.Sql("insert into room(s,c,e,room) values('approved','ACME','bob','green'),('approved','ACME','bob','o''hara')");
        site.Sql("insert into user_pwd(s,c,e,pwd) values('approved','ACME','carl','pw')");
        site.Sql("insert into user_group(s,c,e,d) values('approved','ACME','carl','administrators')");
        string id = site.Sql("select id from room where room='green'");
        // Next year is used, so every slot on the chosen day lies in the future.
        string year = (DateTime.Now.Year + 1).ToString();
        Browser b = Login();
        b.Get("fTableBook.aspx?table=room&filter=room = green");
        // The day runs from 8:00 to 18:00 in one-hour slots, which gives ten bookable images on a
        // free day.
        Assert.Contains("<td>8:00</td><td>9:00</td>", b.Html);
        Assert.Contains("<td>17:00</td>", b.Html);
        Assert.DoesNotContain("<td>18:00</td>", b.Html);
        b.Post("ddlYY", year, "ddlMM", "2", "__EVENTTARGET", "ddlMM");
        // The day list is rebuilt for the chosen month, so February has 28 or 29 options as
        // DaysInMonth gives.
        Assert.Equal(DateTime.DaysInMonth(int.Parse(year), 2), Regex.Matches(Regex.Match(b.Html, "<select name=\"ddlDD\".*?</select>", RegexOptions.Singleline).Value, "<option").Count);
        b.Post("ddlDD", "3", "cmdQuery", "query");
        Assert.Equal(10, Regex.Matches(b.Html, "bookable.gif").Count);
        string link = HttpUtility.HtmlDecode(Regex.Match(b.Html, "<a href=\"([^\"]*)\"><img src=images/bookable.gif").Groups[1].Value);
        // A link whose insertsql has been replaced adds no row. Only the link as the page issued
        // it makes a booking.
        b.Get(Regex.Replace(link, "insertsql=[^&]*", "insertsql=" + Uri.EscapeDataString("insert into room_booking(room) values('forged')")));
        Assert.Equal("0", site.Sql("select count(*) from room_booking where room='forged'"));
        b.Get(link);
        // The booking is approved, the booking user's company and user fill both c/e and cc/ce,
        // and ir points back to the room.
        Assert.Equal("approved|ACME|bob|ACME|bob|green|" + year + "-02-03 08:00:00|" + year + "-02-03 09:00:00|room;" + id,
            site.Sql("select s||'|'||c||'|'||e||'|'||cc||'|'||ce||'|'||room||'|'||bdate||'|'||edate||'|'||ir from room_booking where room='green'"));
        string booking = site.Sql("select id from room_booking where room='green'");
        b.Post("ddlYY", year, "ddlMM", "2", "__EVENTTARGET", "ddlMM");
        b.Post("ddlDD", "3", "cmdQuery", "query");
        Assert.Contains("<a href=\"fTable.aspx?db=eb111&table=room_booking&filter=id = " + booking + "\"><img src=images/booking.gif", b.Html);
        // The owner now sees the booked slot as a booking.gif link to the row, which leaves nine
        // bookable slots.
        Assert.Equal(9, Regex.Matches(b.Html, "bookable.gif").Count);
        Browser carl = Login("carl");
        carl.Get("fTableBook.aspx?table=room&filter=room = green");
        carl.Post("ddlYY", year, "ddlMM", "2", "__EVENTTARGET", "ddlMM");
        carl.Post("ddlDD", "3", "cmdQuery", "query");
        // carl is in the administrators group and sees bob's slot as booked.gif.
        Assert.Contains("images/booked.gif", carl.Html);
        site.Sql("insert into room_booking(s,c,e,cc,ce,room,bdate,edate) values('approved','ACME','carl','ACME','carl','green','" + year + "-02-04 08:00:00','" + year + "-02-04 18:00:00')");
        carl.Post("ddlDD", "4", "cmdQuery", "query");
        // carl's own 8:00 to 18:00 booking covers all ten slots, so every slot shows booking.gif.
        Assert.Equal(10, Regex.Matches(carl.Html, "booking.gif").Count);
        Assert.DoesNotContain("bookable.gif", carl.Html);
        carl.Post("cmdAddUpdate", "add/update");
        Assert.Contains("fTable.aspx?db=eb111&table=room", Uri.UnescapeDataString(carl.Location));
        carl.Get("fTableBook.aspx?table=room&filter=room = o'hara");
        Assert.Equal(10, Regex.Matches(carl.Html, "bookable.gif").Count);
    }

    [Fact]
    public void FileGalleryShowsTheFilesByClass()
    {
        // Extensions differ in case (b.GIF, scan.TIF), and one title holds HTML, which has to come
        // out encoded in the link text.
        site.Sql("insert into document(s,c,e,title,class,file) values('approved','ACME','bob','photos','pictures','a.jpg,b.GIF'),('approved','ACME','bob','report','papers','scan.TIF,r.pdf'),('approved','ACME','bob','<i>memo</i>','papers','m.pdf')");
        site.Sql("insert into user_group(s,c,e,d) values('approved','ACME','bob','sales')");
        Browser b = Login();
        b.Get("fTableFile.aspx?table=document");
        // Images are shown as 90 by 90 thumbnails that link to the file under file/document/.
        Assert.Contains("<a href=\"file/document/a.jpg\"><img src=\"file/document/a.jpg\" height=90 width=90></img></a>", b.Html);
        Assert.Contains("<a href=\"file/document/b.GIF\"><img src=\"file/document/b.GIF\" height=90 width=90></img></a>", b.Html);
        Assert.Contains("<a href=\"file/document/r.pdf\">report</a>", b.Html);
        Assert.Contains("<a href=\"file/document/m.pdf\">&lt;i&gt;memo&lt;/i&gt;</a>", b.Html);
        string papers = b.Target("papers");
        // The class link shows only that class's files, so papers shows r.pdf and not a.jpg.
        b.Post("__EVENTTARGET", papers);
        Assert.Contains("r.pdf", b.Html);
        Assert.DoesNotContain("a.jpg", b.Html);
        b.Get("fTableFile.aspx?table=document");
        b.Post("ddlFColumn", "title", "__EVENTTARGET", "ddlFColumn");
        b.Post("ddlFormula", "=", "txtFValue", "photos", "cmdAddFilter", "add filter");
        b.Post("cmdQuery", "query");
        Assert.Contains("a.jpg", b.Html);
        Assert.DoesNotContain("r.pdf", b.Html);
        // Pointing zz_table_class at title groups the files by title, and the last two statements
        // restore the class setting and remove bob's sales group for the later tests.
        site.Sql("update zz_table_class set columnname='title' where tablename='document'");
        b.Get("fTableFile.aspx?table=document");
        b.Post("__EVENTTARGET", b.Target("report"));
        Assert.Contains("r.pdf", b.Html);
        Assert.DoesNotContain("m.pdf", b.Html);
        site.Sql("update zz_table_class set columnname='class' where tablename='document'");
        site.Sql("delete from user_group where e='bob' and d='sales'");
    }

    [Fact]
    public void LinkListShowsUrlsAndTheDescription()
    {
        site.Sql("insert into weblink(s,c,e,title,url,description) values('approved','ACME','bob','news','<a href=http://news.test>news</a>',null),('approved','ACME','bob','shop','<a href=http://shop.test>shop</a>',null),('approved','ACME','bob','intro',null,'Our links')");
        Browser b = Login();
        b.Get("fTableLink.aspx?table=weblink");
        // The url column is written into the cell as HTML as it is stored.
        Assert.Contains("<td><a href=http://news.test>news</a></td>", b.Html);
        b.Post("cmdQuery", "query");
        // After a query, shop.test comes before news.test in the page.
        Assert.True(b.Html.IndexOf("shop.test") < b.Html.IndexOf("news.test"));
        // Rows with a description and no url provide the text shown in the textarea.
        Assert.Contains("Our links</textarea>", b.Html);
        b.Post("ddlFColumn", "title", "__EVENTTARGET", "ddlFColumn");
        b.Post("ddlFormula", "=", "txtFValue", "shop", "cmdAddFilter", "add filter");
        b.Post("cmdQuery", "query");
        Assert.Contains("shop.test", b.Html);
        Assert.DoesNotContain("news.test", b.Html);
    }

    [Fact]
    public void TreeDrawsTheAssemblyPaths()
    {
        site.Sql("insert into pl_product_assembly_tree(s,c,pasid,p) values('approved','ACME','0','A'),('approved','ACME','0-0','B'),('approved','ACME','0-1','C'),('approved','ACME','0-1-0','D'),('approved','OTHER','7','Z')");
        Browser b = Login();
        b.Get("fTableTree.aspx?table=pl_product_assembly_tree");
        // Each node is named by the last part of its dash-separated path under a root node. The
        // OTHER company's row is absent, because root holds only node 0.
        Assert.Contains("<ul><li>root<ul><li>0<ul><li>0</li><li>1<ul><li>0</li></ul></li></ul></li></ul></li></ul>", b.Html);
    }

    [Fact]
    public void SurveyCollectsAnswersAndCountsThem()
    {
        site.Sql("insert into survey_question(s,c,e,survey,question,answer,mode,classifiable,description) values('approved','ACME','bob','staff','q1 team','red,blue','radio','y','Pick one'),('approved','ACME','bob','staff','q2 food','tea,jam,nut','check','y',null),('approved','ACME','bob','staff','q3 note',null,'edit',null,null)");
        Browser b = Login();
        b.Get("fTableSurveyQuestion.aspx?table=survey_question&survey=staff");
        Assert.Contains("Pick one", b.Html);
        string[] ids = new[] { "q1 team", "q2 food", "q3 note" }.Select(q => site.Sql("select id from survey_question where question='" + q + "'")).ToArray();
        // Only q2 is answered, so the page warns about q1 and stores no result rows.
        b.Post(ids[1] + "$0", "tea", "bn", "apply");
        Assert.Contains("window.alert('please finish q1 team')", b.Html);
        Assert.Equal("0", site.Sql("select count(*) from survey_result where survey='staff'"));
        // Checkbox answers are posted as id$index, one name per ticked choice.
        b.Post(ids[0], "blue", ids[1] + "$0", "tea", ids[1] + "$2", "nut", ids[2], "fine&b", "bn", "apply");
        // One row is stored per answer, so q2 gives two. class0 carries the q1 answer "blue" on
        // every row, and the rows are read one at a time with limit 1 offset i.
        Assert.Equal("q1 team|blue|blue;q2 food|nut|blue;q2 food|tea|blue;q3 note|fine&b|blue", string.Join(";", Enumerable.Range(0, 4).Select(i =>
            site.Sql("select question||'|'||answer||'|'||class0 from survey_result where survey='staff' and cc='ACME' and ce='bob' order by question,answer limit 1 offset " + i))));
        Assert.Contains("fTableSurveyResult.aspx", b.Location);
        Assert.Contains("q1 team (attendee:1)", b.Html);
        Assert.Contains("<img src=fImage.aspx?caption=blue&value=1>", b.Html);
        // Chart captions are URL-encoded, so "fine&b" appears as fine%26b.
        Assert.Contains("<img src=fImage.aspx?caption=fine%26b&value=1>", b.Html);
        b.Post("clstClass$0", "q1 team", "cmdQuery", "query");
        // Grouping by q1 turns each q2 caption into "answer; class", with the pairs separated by
        // commas.
        Assert.Contains("<img src=fImage.aspx?caption=nut%3b%20blue%2ctea%3b%20blue&value=1,1>", b.Html);
        b.Post("clstClass$0", null, "clstClass$1", "q2 food", "cmdQuery", "query");
        // Sending null clears the first class box. Grouping by q2 alone gives captions such as
        // "nut; tea;nut" built from each respondent's q2 answers.
        Assert.Contains("<img src=fImage.aspx?caption=nut%3b%20tea%3bnut%2ctea%3b%20tea%3bnut&value=1,1>", b.Html);
        b.Post("cmdQueryQuestion", "query question");
        Assert.Contains("fTableSurveyQuestion.aspx", b.Location);
        b.Post("cmdAddUpdate", "add/update");
        Assert.Contains("fTable.aspx?db=eb111&table=survey_question&filter=survey = staff", HttpUtility.UrlDecode(b.Location));
        site.Sql("insert into survey_question(s,c,e,survey,question,answer,mode,classifiable) values('approved','ACME','bob','party','q9 music','jazz','radio','y')");
        b.Get("fTableSurveyResult.aspx?table=survey_question");
        // Picking a survey limits the question list to that survey, so q9 music from "party" is
        // not listed.
        b.Post("ddlSurvey", "staff", "__EVENTTARGET", "ddlSurvey");
        Assert.Contains("value=\"q1 team\"", b.Html);
        Assert.DoesNotContain("value=\"q9 music\"", b.Html);
    }
}
