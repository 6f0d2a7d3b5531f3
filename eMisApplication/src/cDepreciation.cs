/*
 * Static schedules that split a depreciable amount into monthly charges. Each returns one value
 * per month (iMonths, or iYears*12 values) summing to dFund up to rounding, or null for a
 * non-positive count. YearDouble and YearTotal first compute yearly amounts and then spread each
 * one evenly over its 12 months.
 */
namespace eMis
{
	/// <summary>
	/// Depreciation 的摘要说明。
	/// </summary>
	public class cDepreciation
	{
		public cDepreciation()
		{
		}
		
		// 直线折旧： iMonths 个月后的残值是 0
		public static double[] MonthLine(double dFund,int iMonths)
		{
			if (iMonths<=0) return null;
			double[] dD=new double[iMonths];
			for (int m=0;m<iMonths;m++) dD[m]=dFund/iMonths;
			return dD;
		}
		
		// 直线折旧： iYears 年后的残值是 0
		public static double[] YearLine(double dFund,int iYears)
		{
			if (iYears<=0) return null;
			double[] dD=new double[iYears*12];
			for (int m=0;m<iYears*12;m++) dD[m]=dFund/iYears/12;
			return dD;
		}
		
		// 双倍余额递减法： iYears 年后的残值是 0
		public static double[] YearDouble(double dFund,int iYears)
		{
			if (iYears<=0) return null;
			double[] dD=new double[iYears*12];
			double[] dD0=new double[iYears];
			double dFund0=0;
			for (int y=0;y<iYears-1;y++)
			{
				// Example: 1000 over 3 years gives 666.67, then 333.33*2/3 = 222.22.
				dD0[y]=(dFund-dFund0)*2/iYears;
				dFund0=dFund0+dD0[y];
			}
			// The last year takes whatever remains, here 111.11, so the schedule reaches zero.
			dD0[iYears-1]=dFund-dFund0;
			for (int y=0;y<iYears;y++)
			{
				for (int m=0;m<12;m++)
					dD[y*12+m]=dD0[y]/12;
			}
			return dD;
		}
		
		// 年数总和法： iYears 年后的残值是 0
		public static double[] YearTotal(double dFund,int iYears)
		{
			if (iYears<=0) return null;
			double[] dD=new double[iYears*12];
			double[] dD0=new double[iYears];
			for (int y=0;y<iYears;y++)
				dD0[y]=dFund*(iYears-y)/(iYears*(iYears+1)/2);
			for (int y=0;y<iYears;y++)
			{
				for (int m=0;m<12;m++)
					dD[y*12+m]=dD0[y]/12;
			}
			return dD;
		}

	}
}
