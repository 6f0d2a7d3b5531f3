/*
 * Tests the cDB database wrapper against a fresh database built by TestDb for each test. The
 * constructor creates and opens it, and Dispose closes the connection before deleting the
 * temporary folder, so no test sees another's rows. The tests cover connection failure, scalar and
 * table queries with their empty-result defaults, the error text for bad SQL, column metadata, the
 * language dictionary and parameters, and Jet-style SQL (top, #date#, iif, cstr, date functions)
 * that is passed in as written.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Xunit;

public class DatabaseTests : IDisposable
{
    private readonly string folder = TestDb.TempFolder();
    private readonly string db;
    private readonly cDB oDB;

    public DatabaseTests()
    {
        db = TestDb.Create(folder);
        oDB = TestDb.Open(db);
    }

    public void Dispose()
    {
        // The connection is closed before the folder is deleted, because the database file sits
        // inside that folder.
        oDB.CloseDatabase();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void MissingDatabaseFailsToConnectAndIsNotCreated()
    {
        // The file name is built with a backslash, and the check below uses Path.Combine to make
        // sure opening the file did not create it.
        string db = folder + "\\nothere.mdb";
        Exception ex = Assert.Throws<Exception>(() => TestDb.Open(db));
        Assert.StartsWith("Fail to connect database.", ex.Message);
        Assert.False(File.Exists(Path.Combine(folder, "nothere.mdb")));
    }

    [Fact]
    public void QueriesReturnRowsAndEmptyResults()
    {
        oDB.ExecuteNonQuery("insert into store_stock(s,c,store,code,quantity,price) values('approved','ACME','main','a1',3,2.5)");
        DataTable dt = oDB.DataTable("select store,quantity from store_stock where c='ACME'");
        Assert.Equal("main", dt.Rows[0][0]);
        Assert.Equal(3.0, dt.Rows[0][1]);
        Assert.Equal("a1", oDB.ExecuteScalar("select code from store_stock"));
        // A query that matches no row gives an empty string from ExecuteScalar, 0 from
        // ExecuteScalarI, and 0.0 from ExecuteScalarD even when sum() returns null.
        Assert.Equal("", oDB.ExecuteScalar("select code from store_stock where id=0"));
        Assert.Equal(0, oDB.ExecuteScalarI("select id from store_stock where id=0"));
        Assert.Equal(0.0, oDB.ExecuteScalarD("select sum(quantity) from store_stock where id=0"));
        // The database is fresh, so the single insert gets ID 1 and max(ID)+1 is 2.
        Assert.Equal(2, oDB.ExecuteScalarI("select max(ID)+1 from store_stock"));
        Exception ex = Assert.Throws<Exception>(() => oDB.ExecuteNonQuery("update nosuchtable set a=1"));
        Assert.Contains("SQL Error: update nosuchtable set a=1", ex.Message);
        oDB.ExecuteNonQuery("insert into store_stock(s,c) values('approved','AFTER')");
        // A second connection opened on the same file counts the 'AFTER' row, which shows the
        // insert is visible outside oDB's own connection.
        cDB other = TestDb.Open(db);
        Assert.Equal("1", other.ExecuteScalar("select count(*) from store_stock where c='AFTER'"));
        other.CloseDatabase();
        ex = Assert.Throws<Exception>(() => oDB.DataTable("select * from nosuchtable"));
        // For DataTable the message must equal "SQL Error: " followed by the statement, while
        // ExecuteNonQuery above only has to contain that text.
        Assert.Equal("SQL Error: select * from nosuchtable", ex.Message);
    }

    [Fact]
    public void ColumnsAreReadFromTheTable()
    {
        Assert.Equal("System.String", oDB.Type("store_stock", "store"));
        Assert.Equal("System.Double", oDB.Type("store_stock", "quantity"));
        Assert.Equal("System.Int32", oDB.Type("fn_asset", "byy"));
        Assert.Equal("System.DateTime", oDB.Type("store_in", "ddate"));
        Assert.True(oDB.IsExist("store_in", "instore"));
        Assert.False(oDB.IsExist("store_in", "cost"));
        // The columns come back comma-joined in the table's own order, with id first and no
        // spaces.
        Assert.Equal("id,s,c,e,ddate,store,code,product,quantity,price", oDB.ColumnList("store_stock"));
    }

    [Fact]
    public void DictionaryAndParameters()
    {
        oDB.ExecuteNonQuery("alter table zz_language add Deutsch text");
        oDB.ExecuteNonQuery("insert into zz_language(name,English,Deutsch) values('query','Query','Suchen')");
        oDB.ExecuteNonQuery("insert into zz_language(name,English) values('exit','Exit'),('Welcome1','Hello'),('EXIT','Leave')");
        // Only the row with a non-null Deutsch value is taken, so the count is 1. An empty
        // language name falls back to the English column.
        SortedList de = oDB.BuildDictionary("Deutsch");
        Assert.Equal(1, de.Count);
        Assert.Equal("Suchen", de["query"]);
        SortedList en = oDB.BuildDictionary("");
        // Lookup by "exit" gives "Exit" even though a separate "EXIT" row exists.
        Assert.Equal("Exit", en["exit"]);
        Assert.Equal("Hello", new eMis.cLanguage { Dictionary = en }.Alias("Welcome1"));
        Assert.Equal("English", oDB.Parameter("language"));
        // A missing parameter gives an empty string, and the quote in the name must not break the
        // lookup.
        Assert.Equal("", oDB.Parameter("it's missing"));
    }

    [Fact]
    public void JetSqlRunsUnchanged()
    {
        oDB.ExecuteNonQuery("insert into zz_table_value(tablename,columnname,values) values('t','col','a,b')");
        Assert.Equal("a,b", oDB.ExecuteScalar("select values from zz_table_value where (tablename is null or tablename='t') and columnname='col'"));
        oDB.ExecuteNonQuery("update zz_table_value set values='c' where id=1");
        Assert.Equal("c", oDB.DataTable("select id as ID_X,values from zz_table_value").Rows[0][1]);
        // The dates are given as month/day, so ids 1 to 3 fall on January, February and March 15.
        for (int i = 1; i <= 3; i++) oDB.ExecuteNonQuery("insert into store_in(s,store,ddate) values('approved','s" + i + "','" + i + "/15/2024')");
        Assert.Equal(2, oDB.DataTable("select top 2 * from store_in order by id desc").Rows.Count);
        Assert.Equal(1, oDB.DataTable("select distinct top 1 s from store_in").Rows.Count);
        Assert.Equal("s2", oDB.ExecuteScalar("select store from store_in where ddate=#2/15/2024#"));
        Assert.Contains("SQL Error", Assert.Throws<Exception>(() => oDB.ExecuteNonQuery("update store_in set ddate='soon' where id=2")).Message);
        Assert.Equal("2024-02-15 00:00:00", oDB.ExecuteScalar("select ''||ddate from store_in where id=2"));
        // Here + joins strings, and 'approved-x' like 'approved-%' is true, so id 3 comes back as
        // "store_in;3".
        Assert.Equal("store_in;3", oDB.ExecuteScalar("select 'store_in;'+cstr(id) from store_in where 'approved-x' like s+'-%' and id=1+2"));
        Assert.Equal("s1,approved", oDB.ExecuteScalar("select iif(store is null,'',store)+','+iif(s is null,'',s) from store_in where id=1"));
        Assert.Equal("2026-12-14 08:00:00", oDB.ExecuteScalar("select cdate('12/14/2026 08:00:00')"));
        Assert.Equal("2026-12-14 08:30:00", oDB.ExecuteScalar("select dateadd('n',30,cdate('2026-12-14 8:0'))"));
        // The difference is 90 minutes, and 90/60 gives 1.5, not an integer result.
        Assert.Equal("1.5", oDB.ExecuteScalar("select datediff('n',cdate('2026-12-14 8:00'),cdate('2026-12-14 9:30'))/60"));
        // In the leap year 2024, 'd' counts the calendar-day boundaries Feb 29 and Mar 1, which
        // gives 2 even though only 26 hours pass.
        Assert.Equal("2", oDB.ExecuteScalar("select datediff('d','2024-02-28 23:00:00','2024-03-01 01:00:00')"));
        // From Dec 2023 to Jan 2025 is 13 month boundaries, whatever the day of the month.
        Assert.Equal("13", oDB.ExecuteScalar("select datediff('m','2023-12-31','2025-01-01')"));
        Assert.Equal("4|2024|11|5|9|7", oDB.ExecuteScalar("select datepart('q','2024-11-05 09:07:00')||'|'||year('2024-11-05')||'|'||month('2024-11-05')||'|'||day('2024-11-05')||'|'||hour('2024-11-05 09:07:00')||'|'||minute('2024-11-05 09:07:00')"));
        // inStr(3,'0-2-1','-') finds the dash at position 4, so left(...,3) gives "0-2". The later
        // inStr calls give 5 for '1' and 0 when nothing is found.
        Assert.Equal("0-2|5|5|0", oDB.ExecuteScalar("select left('0-2-1',iif(inStr(1+2,'0-2-1','-')>0,inStr(1+2,'0-2-1','-')-1,len('0-2-1')))||'|'||len('0-2-1')||'|'||inStr(1,'0-2-1','1')||'|'||inStr(1,'0-2-1','x')"));
    }
}
