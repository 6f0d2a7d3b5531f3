using System;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class SiteTests
{
    private readonly Site site;
    public SiteTests(Site site) { this.site = site; }

    [Fact]
    public void RegisterMakesTheFirstPersonTheCompanyAdministrator()
    {
        Browser b = new Browser(site);
        b.Get("fLogin.aspx");
        b.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "", "cmdRegister", "register");
        Assert.Equal("", site.Sql("select id from user_pwd where c='NEWCO'"));
        b.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "secret", "cmdRegister", "register");
        Assert.Equal("administrators", site.Sql("select d from user_group where s='approved' and c='NEWCO' and e='ann'"));
        Assert.Equal("approved", site.Sql("select s from user_pwd where c='NEWCO' and e='ann' and pwd='secret'"));
        Assert.Equal("y", site.Sql("select vvalue from zz_option where parameter='initialised'"));
        Assert.Equal("NEWCO", b.Cookie("c"));
        Assert.Equal("ann", b.Cookie("e"));
        Assert.Equal("eb111", b.Cookie("db"));
        Browser ben = new Browser(site);
        ben.Get("fLogin.aspx");
        ben.Post("txtC", "NEWCO", "txtE", "ben", "txtPWD", "pw2", "cmdRegister", "register");
        Assert.Equal("pending", site.Sql("select s from user_pwd where c='NEWCO' and e='ben'"));
        Assert.Contains("please contact company administrator for approval,ann", ben.Html);
        Assert.Null(ben.Cookie("c"));
        ben.Post("txtC", "NEWCO", "txtE", "ann", "txtPWD", "x", "cmdRegister", "register");
        Assert.Contains("sorry.user has existed.", ben.Html);
    }

    [Fact]
    public void LoginChecksThePasswordAndRedirects()
    {
        Browser b = new Browser(site);
        b.Get("fLogin.aspx");
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "wrong", "cmdLogin", "login");
        Assert.Null(b.Cookie("c"));
        b.Get("fLogin.aspx?table=store_stock&filter=code = b2");
        b.Post("txtC", "ACME", "txtE", "bob", "txtPWD", "pw", "cmdLogin", "login");
        Assert.Equal("bob", b.Cookie("e"));
        Assert.Contains("fTable.aspx", b.Location);
        Assert.Contains("pear", b.Html);
        Assert.DoesNotContain("apple", b.Html);
    }
}
