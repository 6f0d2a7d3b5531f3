/*
 * Fills the payroll sheet for one company and month in a Jet database. BuildPayroll first creates
 * skeleton payroll_record rows when none exist for that year and month. It then applies the
 * payroll_specification formulas to each employee's row as SQL updates. The salary value
 * substituted into formulas comes from Salary, the previous year's average column00, falling back
 * to the current year when that average is zero. EndDate supplies the month-end cutoff, and the
 * connection is closed in finally.
 */
using System;
using System.Data;
using System.Globalization;

namespace eMis
{
	/// <summary>
	/// Payroll 的摘要说明。
	/// </summary>
	public class Payroll
	{
		private cDB oDB=new cDB();
			
		public Payroll()
		{
		}
			
		public void BuildPayroll(string strDB,string strC,string strE,string strYY,string strMM)
		{
			if (strC!=null) strC=strC.Replace("'","''");
			if (strMM!=null) strMM=strMM.Replace("'","''");
			
			string strValue="Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+strDB+";User ID=Admin;Password=;";
			oDB.ConnectDatabase(strValue);
			try
			{
				// strYY must be a whole number or int.Parse throws, and the finally block still
				// closes the connection.
				int i=int.Parse(strYY);
				int j=i-1;
				string strYY0=j.ToString();
			
				// Step 1 建 payroll_record 骨架
				string strSQL;
				string strID;
				strSQL="select id from payroll_record where c='"+strC+"' and yy='"+strYY+"' and mm='"+strMM+"'";
				// Any single existing record for this company, year and month suppresses the whole
				// skeleton insert.
				strID=oDB.ExecuteScalar(strSQL);
				if (strID=="")
				{
					// One row per employee, with column01 seeded to the highest approved ssalary
					// dated before the month's end.
					strSQL="insert into payroll_record(s,c,e,yy,mm,column01) select 'approved',c,e,'"+strYY+"','"+strMM+"',max(ssalary) from payroll_salary where s='approved' and c='"+strC+"' and ddate<"+EndDate(strYY,strMM)+" group by c,e";
					oDB.ExecuteNonQuery(strSQL);
				}
			
				// Step 2 算每个雇员的 payroll_record
				// 2.1 先取雇员清单
				strSQL="select e from payroll_record where s='approved' and c='"+strC+"' and yy='"+strYY+"' and mm='"+strMM+"'";
				DataTable objDT1=oDB.DataTable(strSQL);
				foreach(DataRow objDR1 in objDT1.Rows)
				{
					string strE0=objDR1[0].ToString().Replace("'","''");
				
					// 2.2 找前一年、当年薪金
					string strS0=Salary(strYY0,strC,strE0);		// 若前一年平均薪金为 0，则取当年的
					// Example: no approved records last year make Salary return "0", so this
					// year's average is used instead.
					if (strS0=="0") strS0=Salary(strYY,strC,strE0);
					
					// 2.3 按 payroll_specification 项目公式算各栏目
					strSQL="select tablecolumn,formula from payroll_specification where s='approved' and c='"+strC+"' order by sequence";
					DataTable objDT2=oDB.DataTable(strSQL);
					foreach(DataRow objDR2 in objDT2.Rows)
					{
						string strColumn=objDR2[0].ToString();
						string strFormula=objDR2[1].ToString();
						// Columns with an empty formula are left untouched.
						if (strFormula=="") continue;
					
						// Plain text substitution: every 'c' becomes 'column', then every 's'
						// becomes the salary; e.g. "c03-s*0.08" with salary 5000 becomes
						// "column03-5000*0.08". The order is safe because "column" contains no
						// 's'.
						strFormula=strFormula.Replace("c","column");
						strFormula=strFormula.Replace("s",strS0);
						strSQL="update payroll_record set "+strColumn+"=round("+strFormula+",2) where s='approved' and c='"+strC+"' and e='"+strE0+"' and yy='"+strYY+"' and mm='"+strMM+"'";
						oDB.ExecuteNonQuery(strSQL);
					}
				}
			}
			finally
			{
				oDB.CloseDatabase();
			}
		}
		
		private string Salary(string strYY,string strC0,string strE0)
		{
			string strSQL,strS0;
			strSQL="select avg(column00) from payroll_record where s='approved' and c='"+strC0+"' and e='"+strE0+"' and yy='"+strYY+"'";
			strS0=oDB.ExecuteScalar(strSQL);
			if (strS0=="") strS0="0";
			// Re-formatting with the invariant culture keeps '.' as the decimal separator when the
			// value is spliced into SQL.
			strS0=double.Parse(strS0).ToString(CultureInfo.InvariantCulture);
			return strS0;
		}
		
		private string EndDate(string strYY,string strMM)
		{
			int i=int.Parse(strYY);
			int j=int.Parse(strMM);
			// DaysInMonth throws if the month is outside 1 to 12.
			int k=DateTime.DaysInMonth(i,j);
			
			// Example: 2024 and 2 give cdate('2024-2-29 23:59').
			string strR="cdate('"+strYY+"-"+strMM+"-"+k.ToString()+" 23:59')";	// 备忘：保证为单元格日期格式
			return strR;
		}

	}
}
