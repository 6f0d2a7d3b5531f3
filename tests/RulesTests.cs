/*
 * Checks the depreciation schedules, calendar stepping, forecasting, the linear programme solver,
 * the zero-dropping sorted lists, string merge and split, and the language dictionary, all without
 * a site or database. Each test builds its own inputs in place and asserts only on what the calls
 * return.
 */
using System;
using System.Collections;
using System.Linq;
using eMis;
using Xunit;

public class RulesTests
{
    [Fact]
    public void DepreciationSpreadsTheWholeFundInItsOwnShape()
    {
        // Straight line over 12 months: 1200 gives 100 in every month.
        double[] month = cDepreciation.MonthLine(1200, 12);
        Assert.Equal(12, month.Length);
        Assert.All(month, d => Assert.Equal(100, d, 6));
        // The second argument counts years here, so 2 years give 24 monthly values; an equal first
        // and last month means an even spread.
        double[] line = cDepreciation.YearLine(1200, 2);
        Assert.Equal(24, line.Length);
        Assert.Equal(1200, line.Sum(), 6);
        Assert.Equal(line[0], line[23], 6);
        // Within the first year every month has the same charge (month 11 equals month 0), and the
        // second year's months are lower than the first's.
        double[] dbl = cDepreciation.YearDouble(1200, 3);
        Assert.Equal(1200, dbl.Sum(), 6);
        Assert.True(dbl[0] > dbl[12] && dbl[11] == dbl[0]);
        double[] total = cDepreciation.YearTotal(1200, 3);
        Assert.Equal(1200, total.Sum(), 6);
        // total[k*12]*12 is one year's charge; with yearly charges y1, y2 and y3 this checks that
        // y1 - y2 equals y2 - y3, so the charge falls by the same step each year.
        Assert.Equal(total[0] * 12 - total[12] * 12, total[12] * 12 - total[24] * 12, 6);
        Assert.True(total[0] > total[12]);
        // A zero period yields null instead of an array, for each of the four shapes.
        Assert.Null(cDepreciation.MonthLine(1200, 0));
        Assert.Null(cDepreciation.YearLine(1200, 0));
        Assert.Null(cDepreciation.YearDouble(1200, 0));
        Assert.Null(cDepreciation.YearTotal(1200, 0));
    }

    /// <summary>
    /// Steps one unit of the given type and formats the result as year-month-day without zero
    /// padding, so tests compare plain strings.
    /// </summary>
    private static string Step(int yy, int mw, int dd, string type, bool next)
    {
        if (next) cCalendar.NextTime(ref yy, ref mw, ref dd, type); else cCalendar.PreviousTime(ref yy, ref mw, ref dd, type);
        return yy + "-" + mw + "-" + dd;
    }

    [Fact]
    public void CalendarRollsOverYearsQuartersMonthsAndDays()
    {
        Assert.Equal("2025-1-1", Step(2024, 1, 1, "yy", true));
        // Under "qq" the middle value is a quarter number, not a month: the fourth quarter steps
        // into the first quarter of the next year.
        Assert.Equal("2025-1-1", Step(2024, 4, 1, "qq", true));
        Assert.Equal("2023-4-1", Step(2024, 1, 1, "qq", false));
        Assert.Equal("2025-1-1", Step(2024, 12, 1, "mm", true));
        Assert.Equal("2023-12-1", Step(2024, 1, 1, "mm", false));
        // Day steps know leap years: the 28th of a leap February steps to the 29th, and the 29th
        // steps to the 1st of March.
        Assert.Equal("2024-2-29", Step(2024, 2, 28, "dd", true));
        Assert.Equal("2024-3-1", Step(2024, 2, 29, "dd", true));
        Assert.Equal("2024-2-29", Step(2024, 3, 1, "dd", false));
        Assert.Equal("2025-1-1", Step(2024, 12, 31, "dd", true));
        Assert.Equal("2023-12-31", Step(2024, 1, 1, "dd", false));
        // An unknown step type throws a plain Exception in both directions.
        Assert.Throws<Exception>(() => Step(2024, 1, 1, "ww", true));
        Assert.Throws<Exception>(() => Step(2024, 1, 1, "ww", false));
        // Day numbers run from 0 on a Sunday to 6 on a Saturday.
        Assert.Equal(0, cCalendar.DayOfWeek(new DateTime(2026, 12, 13)));
        Assert.Equal(6, cCalendar.DayOfWeek(new DateTime(2026, 12, 19)));
    }

    [Fact]
    public void ForecastKeepsRisingAndCopesWithShortSeries()
    {
        double[] rising = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 };
        double[] f;
        // Asks for three values after a steadily rising series; each must exceed the last observed
        // value and keep rising.
        cForecast.BuildF(rising, 4, 3, out f);
        Assert.Equal(3, f.Length);
        Assert.True(f[0] > 30 && f[1] > f[0] && f[2] > f[1]);
        // A three-point series still yields the requested count of values.
        cForecast.BuildF(new double[] { 10, 12, 14 }, 4, 2, out f);
        Assert.Equal(2, f.Length);
        Assert.True(f[0] > 0);
        double dMSE = 0;
        // BuildFTS fills f through its ref argument and reports an error measure in dMSE.
        cForecast.BuildFTS(rising, 1, 2, ref f, ref dMSE);
        Assert.True(f[0] > 33 && f[1] > f[0]);
    }

    [Fact]
    public void LinearProgrammeFindsTheOptimumOrRefuses()
    {
        // x1 + x2 + s = 4, x1 - x2 = 0 (x1 = x2 = 2 when s = 0); minimise s - x1: optimum x1 = x2 = 2, s = 0
        double[,] a = { { 1, 1, 1 }, { 1, -1, 0 } };
        double[] b = { 4, 0 }, c = { -1, 0, 1 }, x;
        // BuildLP returns 1 when it finds an optimum and writes the variables to x.
        Assert.Equal(1, new cLP().BuildLP(ref a, ref b, ref c, out x));
        Assert.Equal(2, x[0], 6);
        Assert.Equal(2, x[1], 6);
        Assert.Equal(0, x[2], 6);
        // The second row is twice the first, so the rows are redundant but consistent; any split
        // with x0 + x1 = 2 is accepted.
        a = new double[,] { { 1, 1 }, { 2, 2 } };
        b = new double[] { 2, 4 };
        c = new double[] { 1, 1 };
        Assert.Equal(1, new cLP().BuildLP(ref a, ref b, ref c, out x));
        Assert.Equal(2, x[0] + x[1], 6);
        // The same left side cannot equal both 4 and 5, so there is no solution and BuildLP
        // returns -1.
        a = new double[,] { { 1, 1 }, { 1, 1 } };
        b = new double[] { 4, 5 };
        c = new double[] { 1, 1 };
        Assert.Equal(-1, new cLP().BuildLP(ref a, ref b, ref c, out x));
    }

    [Fact]
    public void SortListsDropZeroAndReadMissingAsZero()
    {
        cA0 a0 = new cA0();
        // Setting a value to zero removes the entry rather than storing a zero, and a key never
        // set reads as zero.
        a0.Set(1, 5);
        Assert.Equal(5, a0.Get(1));
        a0.Set(1, 0);
        Assert.Empty(a0.List);
        Assert.Equal(0, a0.Get(7));
        cA a = new cA();
        // cA keys on a pair of integers.
        a.Set(1, 2, 3);
        Assert.Equal(3, a.Get(1, 2));
        a.Set(1, 2, 0);
        Assert.Empty(a.List);
        Assert.Equal(0, a.Get(2, 1));
        cSortListD d = new cSortListD();
        d.Set("p", 4);
        Assert.Equal(4, d.Get("p"));
        d.Set("p", 0);
        Assert.Equal(0, d.Get("p"));
        Assert.Equal(0, d.Get("q"));
    }

    [Fact]
    public void StrMergesAndSplits()
    {
        // Merging with an empty side returns the other side unchanged, with no separator; the
        // default separator is a comma.
        Assert.Equal("a,b", cStr.Merge(cStr.Merge("a", ""), "b"));
        Assert.Equal("a or b", cStr.Merge("a", "b", " or "));
        Assert.Equal("b", cStr.Merge("", "b"));
        // Split trims spaces around each item, and an empty string gives an empty array.
        Assert.Equal(new[] { "a", "b" }, cStr.Split(" a , b "));
        // With a custom separator the spaces inside an item are kept.
        Assert.Equal(new[] { "a", "b c" }, cStr.Split("a<br>b c", "<br>"));
        Assert.Empty(cStr.Split(""));
    }

    [Fact]
    public void LanguageTranslatesBothWays()
    {
        cLanguage lg = new cLanguage();
        // The dictionary maps a lower-case name to its alias; Alias finds "Query" under the key
        // "query", so case is ignored on that side, and Name maps an alias back to its key. Words
        // not in the dictionary pass through unchanged either way.
        lg.Dictionary = new SortedList();
        lg.Dictionary.Add("query", "Search");
        Assert.Equal("Search", lg.Alias("Query"));
        Assert.Equal("query", lg.Name("Search"));
        Assert.Equal("other", lg.Alias("other"));
        Assert.Equal("Other", lg.Name("Other"));
    }
}
