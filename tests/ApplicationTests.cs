/*
 * Runs each application as a person would. Rows go straight into the database through site.Sql,
 * then a Browser opens fTableExecution.aspx for that application and posts its fields with the
 * application's button. site.Rows then reads back what the run wrote, rows joined by ";" and
 * columns by "|". Each test uses its own company code (DEP, FOR, PAY and so on), and its queries
 * filter on that code.
 */
using System;
using System.Linq;
using Xunit;

// Each application run from fTableExecution.aspx on the started site, as a person runs it.
[Collection("site")]
public class ApplicationTests
{
    private readonly Site site;
    public ApplicationTests(Site site) { this.site = site; }

    // Runs an application as the company's boss, registered (or logged in) first; a visitor's link that names the company runs as public.
    private void Run(string c, string application, params string[] fields)
    {
        Run(true, c, application, fields);
    }

    private void Run(bool login, string c, string application, params string[] fields)
    {
        string id = site.Sql("select id from application where application='" + application + "'");
        Browser b = new Browser(site);
        if (login) b.Login(c, "boss", "pw", "register");
        // When registering leaves no c cookie, as for a company that is already registered, a
        // plain login follows, so the boss has a session either way.
        if (login && b.Cookie("c") == null) b.Login(c, "boss", "pw");
        b.Get("fTableExecution.aspx?c=" + c + "&e=boss&db=eb111&table=application&id=" + id);
        Assert.Contains("value=\"" + application + "\"", b.Html);
        // Fields come as name, value pairs, for example txt0, 2024, txt1, 2. Adding bn with the
        // application's name presses its button.
        b.Post(fields.Concat(new[] { "bn", application }).ToArray());
    }

    [Fact]
    public void DepreciationWritesMonthlyRowsAndApproves()
    {
        site.Sql("insert into fn_asset(s,c,e,ass,type,bfund,efund,byy,bmm,months,years,volume) values('pending','DEP','boss','m1','month line',1200,0,2024,1,12,0,100)");
        site.Sql("insert into fn_asset(s,c,e,ass,type,bfund,efund,byy,bmm,months,years,volume) values('pending','DEP','boss','y3','year total',600,0,2024,7,0,3,1)");
        site.Sql("insert into fn_asset_consumption(s,c,ass,yy,mm,consumption) values('pending','DEP','m1',2024,5,10)");
        string id = site.Sql("select id from fn_asset where c='DEP' and ass='m1'");
        Run("DEP", "depreciation");
        // m1 spreads 1200 over 12 months from 2024-01, so 12 rows of 100 run from January to
        // December.
        Assert.Equal("12|100|2024|1|2024|12", site.Rows("select count(*),min(fund),min(yy),min(mm),max(yy),max(mm) from fn_asset_depreciation where ir='fn_asset;" + id + "' and fund=100"));
        // The May consumption of 10 out of a volume of 100 gives a row of 120, which is 1200 × 10
        // / 100.
        Assert.Equal("120", site.Rows("select fund from fn_asset_depreciation where c='DEP' and yy=2024 and mm=5 and fund>100"));
        // y3 spreads 600 over three years from July, giving 36 monthly rows that sum to 600, the
        // largest of them 25. Rounding to 6 places absorbs floating-point error in the sum.
        Assert.Equal("36|600|25", site.Rows("select count(*),round(sum(fund),6),round(max(fund),6) from fn_asset_depreciation where c='DEP' and ass='y3'"));
        Assert.Equal("approved;approved", site.Rows("select s from fn_asset where c='DEP'"));
        Assert.Equal("approved", site.Rows("select s from fn_asset_consumption where c='DEP'"));
    }

    [Fact]
    public void ForecastFillsTheNextPeriods()
    {
        for (int m = 1; m <= 12; m++)
            site.Sql("insert into pl_product_demand(s,c,type,yy,mm,dd,p,oquantity) values('approved','FOR','mm',2023," + m + ",0,'kiwi'," + (8 + 2 * m) + ")");
        site.Sql("insert into pl_product_demand(s,c,type,yy,mm,dd,p,oquantity) values('approved','FOR','mm',2024,2,0,'kiwi',0)");
        Run("FOR", "forecast", "ddl0", "mm");
        // 2023 holds 8 + 2m for months 1 to 12, that is 10 to 32, so the trend goes on with 34 for
        // 2024-01 up to 44 for 2024-06.
        Assert.Equal("2024|1|34;2024|2|36;2024|3|38;2024|4|40;2024|5|42;2024|6|44", site.Rows("select yy,mm,round(fquantity) from pl_product_demand where c='FOR' and fquantity is not null order by yy,mm"));
        // The 2024-02 row that already existed is filled in, not duplicated.
        Assert.Equal("1", site.Sql("select count(*) from pl_product_demand where c='FOR' and yy=2024 and mm=2"));
    }

    [Fact]
    public void PayrollBuildsRecordsAndFormulas()
    {
        site.Sql("insert into payroll_salary(s,c,e,ddate,ssalary) values('approved','PAY','bob','2024-01-01 00:00:00',3000),('approved','PAY','bob','2024-03-01 00:00:00',3500),('approved','PAY','amy','2023-12-01 00:00:00',2000)");
        site.Sql("insert into payroll_specification(s,c,sequence,tablecolumn,formula) values('approved','PAY',2,'column02','c01*0.1+1'),('approved','PAY',1,'column00','c01')");
        // Without a login the link runs as public, and no payroll record is written for PAY.
        Run(false, "PAY", "payroll", "txt0", "2024", "txt1", "2");
        Assert.Equal("0", site.Sql("select count(*) from payroll_record where c='PAY'"));
        Run("PAY", "payroll", "txt0", "2024", "txt1", "2");
        // In 2024-02, bob's salary is still 3000 (3500 starts in March) and amy's is 2000.
        // column00 copies c01, and column02 is c01*0.1+1, so 3000 gives 301 and 2000 gives 201.
        Assert.Equal("amy|2000|2000|201;bob|3000|3000|301", site.Rows("select e,column00,column01,column02 from payroll_record where c='PAY' and yy='2024' and mm='2' order by e"));
    }

    [Fact]
    public void SaleTotalsThePeriodsTrade()
    {
        site.Sql("insert into product_trade(s,c,ddate,p,quantity) values('approved','SAL','2024-02-03 10:00:00','apple',4),('approved','SAL','2024-02-20 00:00:00','apple',6),('approved','SAL','2024-05-01 00:00:00','apple',100),('approved','SAL','2024-02-03 00:00:00','pear',1)");
        site.Sql("insert into pl_product_demand(s,c,type,yy,mm,dd,p,oquantity) values('approved','SAL','mm',2024,2,0,'pear',9)");
        Run("SAL", "sale", "ddl0", "mm", "txt1", "2024", "txt2", "2", "txt3", "0");
        Run("SAL", "sale", "ddl0", "qq", "txt1", "2024", "txt2", "2", "txt3", "0");
        // Monthly, February totals apple 4 + 6 = 10, with the 10:00 sale included, and pear 1,
        // which leaves no row of the earlier 9. Quarterly, period 2 is April to June and holds
        // only May's 100.
        Assert.Equal("mm|2|apple|10;mm|2|pear|1;qq|2|apple|100", site.Rows("select type,mm,p,oquantity from pl_product_demand where c='SAL' order by type,p"));
    }

    [Fact]
    public void ProductTreeAndGroupsFollowTheAssemblies()
    {
        site.Sql("insert into pl_product(s,c,p) values('approved','GRP','A'),('approved','GRP','B'),('approved','GRP','C'),('approved','GRP','D'),('approved','GRP','E')");
        site.Sql("insert into pl_product_assembly(s,c,p,sp,ratio) values('approved','GRP','A','B',2),('approved','GRP','A','C',1),('approved','GRP','B','C',3)");
        site.Sql("insert into pl_machine(s,c,ass) values('approved','GRP','M1'),('approved','GRP','M2')");
        site.Sql("insert into pl_machine_capacity(s,c,p,ass,capacity) values('approved','GRP','B','M1',10),('approved','GRP','D','M1',5),('approved','GRP','E','M2',4)");
        site.Sql("insert into pl_product_assembly_tree(s,c,pasid,p) values('approved','GRP','9','old')");
        Run("GRP", "product tree");
        // A is the only root: B under it is 0-0 with C at 0-0-0, and A's own C is 0-1. The old row
        // 9 is gone.
        Assert.Equal("0|A;0-0|B;0-0-0|C;0-1|C", site.Rows("select pasid,p from pl_product_assembly_tree where c='GRP' order by pasid"));
        Run("GRP", "product groups");
        // A, B and C are joined by assemblies, and B shares M1 with D, so all of them take group
        // 1. E and M2 form group 2.
        Assert.Equal("A|1;B|1;C|1;D|1;E|2;M1|1;M2|2", site.Rows("select p,pgroup from pl_product where c='GRP' union all select ass,pgroup from pl_machine where c='GRP' order by 1"));
    }

    [Fact]
    public void PlanningInitialisesAndBuildsThePlan()
    {
        // The quote in O'P1 is doubled here, which checks that such a name passes through the SQL
        // the applications build.
        site.Sql("insert into pl_product(s,c,p,pgroup,opriority,dpriority,yield) values('approved','PLN','O''P1','1',1,2,1)");
        site.Sql("insert into pl_machine(s,c,ass,pgroup,mpriority) values('approved','PLN','M1','1',1)");
        site.Sql("insert into pl_machine_capacity(s,c,p,ass,capacity) values('approved','PLN','O''P1','M1',2)");
        site.Sql("insert into pl_machine_workday(s,c,workday,hours) values('approved','PLN',1,8),('approved','PLN',2,8),('approved','PLN',3,8),('approved','PLN',4,8),('approved','PLN',5,8)");
        site.Sql("insert into pl_machine_inventory(s,c,ass,ddate,quantity) values('approved','PLN','M1','2023-12-01 00:00:00',1)");
        site.Sql("insert into pl_machine_worktime(s,c,type,ass,bdate,edate) values('approved','PLN','overtime','M1','2024-02-03 08:00:00','2024-02-03 12:30:00')");
        site.Sql("insert into pl_product_demand(s,c,type,yy,mm,dd,p,oquantity,fquantity) values('approved','PLN','mm',2024,1,0,'O''P1',10,10),('approved','PLN','mm',2024,2,0,'O''P1',0,20)");
        string[] period = { "ddl0", "mm", "txt1", "2024", "txt2", "1", "txt3", "0", "txt4", "2024", "txt5", "2", "txt6", "0" };
        Run("PLN", "initialise plan", period);
        Assert.Equal("1|10|10;2|0|20", site.Rows("select mm,oquantity,dquantity from pl_product_output where c='PLN' order by mm"));
        Assert.Equal("1|M1;2|M1", site.Rows("select mm,ass from pl_product_production where c='PLN' order by mm"));
        // At 8 hours for workdays 1 to 5, January 2024's 23 weekdays give 184 hours. February's 21
        // weekdays give 168, plus the Saturday overtime from 08:00 to 12:30, 4.5 hours, for 172.5.
        Assert.Equal("1|184;2|172.5", site.Rows("select mm,uhour from pl_machine_output where c='PLN' order by mm"));
        Run("PLN", "build plan", period.Concat(new[] { "txt7", "1", "ddl8", "product" }).ToArray());
        // At a capacity of 2 per hour, 10 and 20 pieces take 5 and 10 hours, leaving 184 − 5 = 179
        // and 172.5 − 10 = 162.5 hours.
        Assert.Equal("1|10|5;2|20|10", site.Rows("select mm,pquantity,whour from pl_product_production where c='PLN' order by mm"));
        Assert.Equal("1|10|0;2|20|0", site.Rows("select mm,pquantity,delta from pl_product_output where c='PLN' order by mm"));
        Assert.Equal("1|5|179;2|10|162.5", site.Rows("select mm,whour,delta from pl_machine_output where c='PLN' order by mm"));
        // a downtime that ends exactly where January ends takes January's 744 hours
        site.Sql("insert into pl_machine_worktime(s,c,type,ass,bdate,edate) values('approved','PLN','downtime','M1','2023-12-31 00:00:00','2024-02-01 00:00:00')");
        Run("PLN", "initialise plan", period);
        // January becomes 184 − 744 = −560, and February keeps 172.5.
        Assert.Equal("1|-560;2|172.5", site.Rows("select mm,uhour from pl_machine_output where c='PLN' order by mm"));
    }

    [Fact]
    public void ExecutionRefusesBadRequests()
    {
        Browser b = new Browser(site);
        string id = site.Sql("select id from application where application='payroll'");
        // A link without an id is refused with the list of what the page needs. A table name with
        // a space, or an id with SQL appended, is refused as well.
        Assert.Contains("no c,e,db,table,id", Assert.Throws<Exception>(() => b.Get("fTableExecution.aspx?c=X&e=y&db=eb111&table=application")).Message);
        Assert.Contains("invalid table,id", Assert.Throws<Exception>(() => b.Get("fTableExecution.aspx?c=X&e=y&db=eb111&table=application%20a&id=" + id)).Message);
        Assert.Contains("invalid table,id", Assert.Throws<Exception>(() => b.Get("fTableExecution.aspx?c=X&e=y&db=eb111&table=application&id=1%20or%201=1")).Message);
        // outside.mdb really exists at the site root, so the refusal shows that the ../ path
        // itself is refused, not a missing file.
        System.IO.File.Copy(site.Db, System.IO.Path.Combine(site.Root, "outside.mdb"));
        Assert.Contains("invalid db", Assert.Throws<Exception>(() => b.Get("fTableExecution.aspx?c=X&e=y&db=../outside&table=application&id=" + id)).Message);
    }
}
