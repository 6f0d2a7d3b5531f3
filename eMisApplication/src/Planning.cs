/*
 * Builds a production plan for one company code and date range, stored in an Access database
 * reached through a Jet OLE DB connection. InitPlan clears the approved planning rows in the
 * range. It then steps through the periods of the chosen type and writes three kinds of rows:
 * product demand, product-per-asset production and asset available hours. BuildPlan reads those
 * rows back and numbers them as columns of a linear model. It builds the constraint matrix,
 * right-hand side and cost vector, solves them through cLP, and writes quantities, deltas and
 * worked hours back to the same tables. Both entry points set the shared fields and open the
 * shared connection, and BuildPlan relies on rows InitPlan wrote, so InitPlan runs first for a
 * range.
 */
using System;
using System.Data;
using System.Collections;
using System.Globalization;

namespace eMis
{
	public class Planning
	{
		/// <summary>
		/// Path of the Access file; used only to form the connection string.
		/// </summary>
		private string strDB;
		/// <summary>
		/// Company code with single quotes doubled; every query filters on it, and each insert
		/// writes it into column c.
		/// </summary>
		private string strC;
		/// <summary>
		/// Value written into column e of each inserted row, with quotes doubled.
		/// </summary>
		private string strE;
		/// <summary>
		/// One connection shared by every private step; a public entry opens it and closes it in
		/// its finally block.
		/// </summary>
		private cDB objDB = new cDB();

		#region Public Method
		public Planning()
		{
		}

		/// <summary>
		/// Dates arrive as separate year, month and day strings; nothing happens when the end is
		/// before the start.
		/// </summary>
		public void InitPlan(string strDB0, string strC0, string strE0,
							 string strType,
							 string strBYY, string strBMM, string strBDD,
							 string strEYY, string strEMM, string strEDD)
		{
			strDB = strDB0;
			// Doubling quotes here lets the value be pasted inside '...' literals in the SQL
			// strings below.
			strC = SqlText(strC0);
			strE = SqlText(strE0);
			strType = SqlText(strType);

			// Jet provider with the Admin user and an empty password; the file path is
			// concatenated as given.
			string szConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDB + ";User ID=Admin;Password=;";
			objDB.ConnectDatabase(szConn);
			// The finally block closes the connection even if int.Parse throws on a non-numeric
			// part or a query fails.
			try
			{
				// Packs the date into one yyyymmdd integer, so month 5, day 7 contributes 507 and
				// integer order matches date order; the SQL filters compare yy*10000+mm*100+dd
				// against the same form.
				int iB = int.Parse(strBYY)*10000 + int.Parse(strBMM)*100 + int.Parse(strBDD);
				int iE = int.Parse(strEYY)*10000 + int.Parse(strEMM)*100 + int.Parse(strEDD);
				// An inverted range is skipped silently, with no exception and no rows touched.
				if (iE>=iB)
				{
					string strBYYMMDD = iB.ToString();
					string strEYYMMDD = iE.ToString();
					InitializePlan(strType, strBYYMMDD, strEYYMMDD);
				}
			}
			finally
			{
				objDB.CloseDatabase();
			}
		}

		/// <summary>
		/// Same validation and connection handling as InitPlan, but it plans only the one product
		/// group passed in.
		/// </summary>
		public void BuildPlan(string strDB0, string strC0, string strE0,
							  string strType,
							  string strBYY, string strBMM, string strBDD,
							  string strEYY, string strEMM, string strEDD,
							  string strPGroup, string strOObject)
		{
			strDB = strDB0;
			strC = SqlText(strC0);
			strE = SqlText(strE0);
			strType = SqlText(strType);
			// The group is quoted here, and the private BuildPlan overload with five arguments
			// receives it as is.
			strPGroup = SqlText(strPGroup);

			string szConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDB + ";User ID=Admin;Password=;";
			objDB.ConnectDatabase(szConn);
			try
			{
				int iB = int.Parse(strBYY)*10000 + int.Parse(strBMM)*100 + int.Parse(strBDD);
				int iE = int.Parse(strEYY)*10000 + int.Parse(strEMM)*100 + int.Parse(strEDD);
				if (iE>=iB)
				{
					string strBYYMMDD = iB.ToString();
					string strEYYMMDD = iE.ToString();
					// Resolves to the private overload taking a product group, so only that group
					// is solved.
					BuildPlan(strType, strBYYMMDD, strEYYMMDD, strPGroup, strOObject);
				}
			}
			finally
			{
				objDB.CloseDatabase();
			}
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Deletes all three output tables in the range before regenerating them, so running it
		/// twice does not duplicate rows for the same period.
		/// </summary>
		private void InitializePlan(string strType, string strBYYMMDD, string strEYYMMDD)
		{
			string strSQL;

			//Clear the output
			strSQL =  "delete from pl_machine_output     where s='approved' and c='" + strC +
				"' and type='" + strType +
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD;
			objDB.ExecuteNonQuery(strSQL);
			strSQL =  "delete from pl_product_output     where s='approved' and c='" + strC +
				"' and type='" + strType +
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD;
			objDB.ExecuteNonQuery(strSQL);
			strSQL =  "delete from pl_product_production where s='approved' and c='" + strC +
				"' and type='" + strType +
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD;
			objDB.ExecuteNonQuery(strSQL);

			//Initialize the production
			int iYY=int.Parse(strBYYMMDD.Substring(0,4));
			// Substring positions assume the yyyymmdd string has exactly eight digits, that is, a
			// four-digit year.
			int iMM=int.Parse(strBYYMMDD.Substring(4,2));
			int iDD=int.Parse(strBYYMMDD.Substring(6,2));
			int iYYMM=int.Parse(strBYYMMDD);
			int iYYMM_E=int.Parse(strEYYMMDD);
			// Each pass writes one period's rows and then advances by the period type; the loop
			// ends once the packed date passes the end.
			while (iYYMM<=iYYMM_E)
			{
				BuildProduct   (strType, iYY, iMM, iDD);
				BuildProduction(strType, iYY, iMM, iDD);
				BuildMachine   (strType, iYY, iMM, iDD);
				// cCalendar.NextTime moves the date parts forward by one step of strType; iYYMM is
				// recomputed from them for the loop test.
				cCalendar.NextTime(ref iYY, ref iMM, ref iDD, strType);
				iYYMM=iYY*10000 + iMM*100 + iDD;
			}
		}

		/// <summary>
		/// Writes one pl_product_output row per approved product for the given period, carrying
		/// demand quantities and the product's priorities.
		/// </summary>
		private void BuildProduct(string strType, int iYY, int iMM, int iDD)
		{
			string strSQL = "select p,pgroup,opriority,dpriority from pl_product where s='approved' and c='" + strC + "'";
			DataTable dtP = objDB.DataTable(strSQL);
			foreach(DataRow drP in dtP.Rows)
			{
				string strP = SqlText(drP[0].ToString());
				string strPGroup = SqlText(drP[1].ToString());
				string strOPriority = drP[2].ToString();
				string strDPriority = drP[3].ToString();

				string strFQuantity = "0";
				string strDQuantity = "0";
				// For non-daily periods the demand row of the same type and month is used
				// directly.
				if (strType!="dd")
				{
					strSQL = "select fquantity,dquantity from pl_product_demand where s='approved' and c='" + strC + 
						   "' and type='" + strType +
						   "' and p='" + strP +
						   "' and yy=" + iYY +
						   " and mm=" + iMM;
				}
				else
				{
					// Daily plans have no daily demand rows, so the monthly row is divided by the
					// month's day count: 300 over a 30-day month gives 10 per day.
					strSQL = "select fquantity/" + System.DateTime.DaysInMonth(iYY, iMM) + ",dquantity/" + System.DateTime.DaysInMonth(iYY, iMM) + " from pl_product_demand where s='approved' and c='" + strC + 
						   "' and type='mm" +
						   "' and p='" + strP +
						   "' and yy=" + iYY +
						   " and mm=" + iMM;
				}
				DataTable dtPD = objDB.DataTable(strSQL);
				if (dtPD.Rows.Count>0)
				{
					strFQuantity = dtPD.Rows[0][0].ToString();
					strDQuantity = dtPD.Rows[0][1].ToString();
					// A zero dquantity falls back to fquantity; the check is textual, so only a
					// value that prints as "0" triggers it.
					if (strDQuantity=="0") strDQuantity = strFQuantity;
				}

				// oquantity is looked up on the exact day as well as month, with the period's own
				// type, unlike the quantities above.
				strSQL = "select oquantity from pl_product_demand where s='approved' and c='" + strC + 
					   "' and type='" + strType + 
					   "' and p='" + strP +
					   "' and yy=" + iYY +
					   " and mm=" + iMM +
					   " and dd=" + iDD;
				string strOQuantity = objDB.ExecuteScalar(strSQL);
				// An empty scalar result (no row) becomes 0 so the insert still gets a numeric
				// literal.
				if (strOQuantity=="") strOQuantity="0";

				// Quantities and priorities are inserted unquoted, as they came from the database.
				strSQL =  "insert into pl_product_output(s,c,e,type,yy,mm,dd,p,pgroup,oquantity,dquantity,opriority,dpriority) values('approved','" + strC + "','" + strE + "','" + strType + 
						  "'," + iYY + "," + iMM + "," + iDD + 
						  ",'" + strP + "','" + strPGroup + "'" +
						  "," + strOQuantity + 
						  "," + strDQuantity +
						  "," + strOPriority +
						  "," + strDPriority + ")";
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Creates one production row per product and asset that has a capacity entry and also
		/// appears in pl_machine; these rows become the production columns of the model.
		/// </summary>
		private void BuildProduction(string strType, int iYY, int iMM, int iDD)
		{
			string strSQL = "select p,pgroup from pl_product where s='approved' and c='" + strC + "'";
			DataTable dtP = objDB.DataTable(strSQL);
			foreach(DataRow drP in dtP.Rows)
			{
				string strP = SqlText(drP[0].ToString());
				string strPGroup = SqlText(drP[1].ToString());

				strSQL = "select ass from pl_machine_capacity where s='approved' and c='" + strC + 
					"' and p='" + strP +
					"' and ass in (select ass from pl_machine where s='approved' and c='" + strC + "')";
				DataTable dtASS = objDB.DataTable(strSQL);
				foreach(DataRow drASS in dtASS.Rows)
				{
					string strASS = SqlText(drASS[0].ToString());
					
					strSQL =  "insert into pl_product_production(s,c,e,type,yy,mm,dd,p,pgroup,ass) values('approved','" + strC + "','" + strE + "','" + strType + 
						"'," + iYY + "," + iMM + "," + iDD + 
						",'" + strP + "','" + strPGroup + 
						"','" + strASS + "')";
					objDB.ExecuteNonQuery(strSQL);
				}

				// A product with no capable asset still gets a single row with ass left out, so it
				// still receives a production column.
				if(dtASS.Rows.Count==0)
				{
					strSQL =  "insert into pl_product_production(s,c,e,type,yy,mm,dd,p,pgroup) values('approved','" + strC + "','" + strE + "','" + strType + 
						"'," + iYY + "," + iMM + "," + iDD + 
						",'" + strP + "','" + strPGroup + 
						"')";
					objDB.ExecuteNonQuery(strSQL);
				}
			}
		}

		/// <summary>
		/// Writes one pl_machine_output row per distinct asset, group and priority combination,
		/// with the hours available in the period as uhour.
		/// </summary>
		private void BuildMachine(string strType, int iYY, int iMM, int iDD)
		{
			string strSQL;

			strSQL = "select distinct ass,pgroup,mpriority from pl_machine where s='approved' and c='" + strC + "'";
			DataTable dtASS = objDB.DataTable(strSQL);
			foreach(DataRow drASS in dtASS.Rows)
			{
				string strASS = SqlText(drASS[0].ToString());
				string strPGroup = SqlText(drASS[1].ToString());
				string strMPriority = drASS[2].ToString();

				// Available hours for this asset over the whole period of this type; see WorkTime.
				double dWT = WorkTime(strASS, strType, iYY, iMM, iDD);

				strSQL =  "insert into pl_machine_output(s,c,e,type,yy,mm,dd,ass,uhour,mpriority,pgroup) values('approved','" + strC + "','" + strE + "','" + strType + 
						  "'," + iYY + "," + iMM + "," + iDD + 
						  ",'" + strASS + "'," + dWT.ToString(CultureInfo.InvariantCulture) + "," + strMPriority + ",'" + strPGroup + "')";
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Returns available hours for an asset over one period. The period is split at each
		/// inventory change date, and each piece's hours are multiplied by the quantity in force
		/// during it. Overtime minus downtime of sub-assets is added once for the whole period.
		/// </summary>
		private double WorkTime(string strASS, string strType, int iYY, int iMM, int iDD)
		{
			//Date
			DateTime dtB=DateTime.Now;
			DateTime dtE=DateTime.Now;
			// Unknown types return 0 hours; the Now defaults are replaced in every other branch.
			if (strType=="yy")
			{
				dtB = new DateTime(iYY, 1, 1);
				dtE = dtB.AddYears(1);
			}
			else if (strType=="qq")
			{
				// iMM is treated as a quarter number: quarter 3 gives month (3-1)*3+1 = 7, and the
				// window spans three months.
				dtB = new DateTime(iYY, (iMM-1)*3+1, 1);
				dtE = dtB.AddMonths(3);
			}
			else if (strType=="mm")
			{
				dtB = new DateTime(iYY, iMM, 1);
				dtE = dtB.AddMonths(1);
			}
			else if (strType=="dd")
			{
				dtB = new DateTime(iYY, iMM, iDD);
				dtE = dtB.AddDays(1);
			}
			else return 0;
			// Bounds become Jet cdate('y-m-d') literals; the end is exclusive, the first day after
			// the period.
			string strDateB = "cdate('" + dtB.Year.ToString() + "-" + dtB.Month.ToString() + 
							"-" + dtB.Day.ToString() + "')";
			string strDateE = "cdate('" + dtE.Year.ToString() + "-" + dtE.Month.ToString() + 
							"-" + dtE.Day.ToString() + "')";

			//Normal hour + Overtime
			double dHour0 = WorkHourODMN(strASS, strDateB, strDateE);

			//Downtime
			string strSQL = "select quantity from pl_machine_inventory where s='approved' and c='" + strC + 
							"' and ass='" + strASS + "' and ddate<" + strDateB + " order by ddate desc";
			// Quantity in force at the start is the latest inventory row dated before the period.
			double dQ0 = objDB.ExecuteScalarD(strSQL);
			// Inventory changes inside the period, in date order, split it into segments.
			strSQL = "select quantity,year(ddate),month(ddate),day(ddate) from pl_machine_inventory where s='approved' and c='" + strC + 
					 "' and ass='" + strASS + "' and ddate>=" + strDateB + " and ddate<" + strDateE + " order by ddate";
			DataTable dtM = objDB.DataTable(strSQL);
			foreach(DataRow drM in dtM.Rows)
			{
				string strQ1 = drM[0].ToString();
				string strYY = drM[1].ToString();
				string strMM = drM[2].ToString();
				string strDD = drM[3].ToString();
				DateTime dtM1 = new DateTime(int.Parse(strYY), int.Parse(strMM), int.Parse(strDD));
				string strDate1 = "cdate('" + strYY + "-" + strMM + "-" + strDD + "')";
				// Hours from the current segment start up to this change, including the asset's
				// own overtime minus downtime, weighted by the quantity before the change. For
				// example, quantity 2 then 3 from mid-month gives 2 times the first half's hours
				// plus 3 times the rest.
				double dHour01 = WorkHour(dtB, dtM1) + WorkHourOD(strASS, strDateB, strDate1);
				dHour0 = dHour0 + dQ0*dHour01;
				// The new quantity and the change date become the start of the next segment.
				dQ0 = double.Parse(strQ1);
				dtB = dtM1;
				strDateB = strDate1;
			}
			// Last segment runs from the final change, or from the period start if there was none,
			// to the exclusive end.
			double dHour11 = WorkHour(dtB, dtE) + WorkHourOD(strASS, strDateB, strDateE);
			dHour0 = dHour0 + dQ0*dHour11;

			return dHour0;
		}

		/// <summary>
		/// Working hours between two dates from the weekly workday table: full weeks use the weekly
		/// total, and leftover days are added one by one. For 10 days, iW=1 gives one weekly total
		/// plus DayHour for days 8, 9 and 10.
		/// </summary>
		private double WorkHour(DateTime dtB, DateTime dtE)
		{
			string strSQL = "select sum(hours) from pl_machine_workday where s='approved' and c='" + strC + "'";
			double dHour = objDB.ExecuteScalarD(strSQL);

			// Only whole days count; a time-of-day part in the span is dropped by ts.Days.
			TimeSpan ts = dtE - dtB;
			int iDays = ts.Days;
			int iW = iDays/7;
			double dHour1 = dHour*iW;
			// Leftover days start after the full weeks, at dtB plus 7 times iW days.
			for (int i=0; i<(iDays-iW*7); i++)
			{
				DateTime dt = dtB.AddDays(iW*7+i);
				dHour1 = dHour1 + DayHour(dt);
			}

			return dHour1;
		}

		/// <summary>
		/// Hours configured for the weekday of one date; cCalendar.DayOfWeek supplies the workday
		/// number used in the table.
		/// </summary>
		private double DayHour(DateTime dtDate)
		{
			int iWD = cCalendar.DayOfWeek(dtDate);
			string strSQL = "select sum(hours) from pl_machine_workday where s='approved' and c='" + strC + "' and workday=" + iWD;
			double dHour = objDB.ExecuteScalarD(strSQL);

			return dHour;
		}

		/// <summary>
		/// Net extra hours for exactly this asset: overtime minus downtime, each clipped to the
		/// window.
		/// </summary>
		private double WorkHourOD(string strASS, string strBDate, string strEDate)
		{
			string strSQL;

			//Overtime
			strSQL = "select sum(datediff('n',iif(bdate>" + strBDate + ",bdate," + strBDate + "),iif(edate<" + strEDate + ",edate," + strEDate + 
					 "))/60) from pl_machine_worktime where s='approved' and c='" + strC + "' and type='overtime'" +
					 " and ((bdate>" + strBDate + " and bdate<" + strEDate + ") or (edate>" + strBDate + " and edate<" + strEDate + ") or (bdate<=" + strBDate + " and edate>=" + strEDate + "))" +
					 " and ass='" + strASS + "'";
			double dH1 = objDB.ExecuteScalarD(strSQL);

			//Downtime
			strSQL = "select sum(datediff('n',iif(bdate>" + strBDate + ",bdate," + strBDate + "),iif(edate<" + strEDate + ",edate," + strEDate +
					 "))/60) from pl_machine_worktime where s='approved' and c='" + strC + "' and type='downtime'" +
					 " and ((bdate>" + strBDate + " and bdate<" + strEDate + ") or (edate>" + strBDate + " and edate<" + strEDate + ") or (bdate<=" + strBDate + " and edate>=" + strEDate + "))" +
					 " and ass='" + strASS + "'";
			double dH2 = objDB.ExecuteScalarD(strSQL);

			// A negative result means downtime exceeded overtime, and the caller subtracts it from
			// base hours.
			double dH = dH1-dH2;

			return dH;
		}

		/// <summary>
		/// Same clipped overtime-minus-downtime sum, but over sub-assets whose code is this asset's
		/// code followed by '-' and more text; the asset itself is excluded.
		/// </summary>
		private double WorkHourODMN(string strASS, string strBDate, string strEDate)
		{
			string strSQL;

			//Overtime
			strSQL = "select sum(datediff('n',iif(bdate>" + strBDate + ",bdate," + strBDate + "),iif(edate<" + strEDate + ",edate," + strEDate + 
					 "))/60) from pl_machine_worktime where s='approved' and c='" + strC + "' and type='overtime'" +
					 " and ((bdate>" + strBDate + " and bdate<" + strEDate + ") or (edate>" + strBDate + " and edate<" + strEDate + ") or (bdate<=" + strBDate + " and edate>=" + strEDate + "))" +
					 " and ass<>'" + strASS + "' and ass like '" + strASS + "-%'";
			double dH1 = objDB.ExecuteScalarD(strSQL);

			//Downtime
			strSQL = "select sum(datediff('n',iif(bdate>" + strBDate + ",bdate," + strBDate + "),iif(edate<" + strEDate + ",edate," + strEDate +
					 "))/60) from pl_machine_worktime where s='approved' and c='" + strC + "' and type='downtime'" +
					 " and ((bdate>" + strBDate + " and bdate<" + strEDate + ") or (edate>" + strBDate + " and edate<" + strEDate + ") or (bdate<=" + strBDate + " and edate>=" + strEDate + "))" +
					 " and ass<>'" + strASS + "' and ass like '" + strASS + "-%'";
			double dH2 = objDB.ExecuteScalarD(strSQL);

			double dH = dH1-dH2;

			return dH;
		}

		/// <summary>
		/// Plans each non-null product group in turn, using the group overload below for each one.
		/// </summary>
		private void BuildPlan(string strType, string strBYYMMDD, string strEYYMMDD, string strOObject)
		{
			string strSQL;

			//Build product group list
			strSQL = "select distinct pgroup from pl_product where s='approved' and c='" + strC + "' and pgroup is not null";
			DataTable dtPG = objDB.DataTable(strSQL);
			foreach(DataRow drPG in dtPG.Rows)
			{
				string strPGroup = SqlText(drPG[0].ToString());
				BuildPlan(strType, strBYYMMDD, strEYYMMDD, strPGroup, strOObject);
			}
		}

		/// <summary>
		/// Per group: build the model, solve it, then push the solution into the tables. The output
		/// steps read the pquantity values BuildX writes, so the order matters.
		/// </summary>
		private void BuildPlan(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup, string strOObject)
		{
			double[,] aA;
			double[] aB;
			double[] aC;
			BuildLPModel(strType, strBYYMMDD, strEYYMMDD, strPGroup, strOObject,
						 out aA, out aB, out aC);

			double[] aX;
			cLP oLP = new cLP();
			// aX comes back indexed by the same column numbers assigned while building the model.
			oLP.BuildLP(ref aA, ref aB, ref aC, out aX);

			BuildX(strType, strBYYMMDD, strEYYMMDD, strPGroup, ref aX);

			BuildProductOutput(strType, strBYYMMDD, strEYYMMDD, strPGroup);
			BuildMachineOutput(strType, strBYYMMDD, strEYYMMDD, strPGroup);
		}

		/// <summary>
		/// Columns are numbered production rows first, then a pair per product row, then a pair per
		/// asset row; rows are product rows then asset rows. All constraint rows are counted as
		/// &lt;= rows.
		/// </summary>
		private void BuildLPModel(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup, string strOObject,
								  out double[,] aA, out double[] aB, out double[] aC)
		{
			//Find the number of columns in equality group
			int iXS=0;
			// Assigns production columns 0..n-1 and leaves iXS at n, where the product pairs
			// start.
			BuildProductMachineXS(strType, strBYYMMDD, strEYYMMDD, strPGroup,
								  ref iXS);

			//Form the tech. constraints
			cA oAA=new cA();
			cA0 oAB=new cA0();
			cA0 oAC=new cA0();
			int iRow=0;
			BuildProductXS(strType, strBYYMMDD, strEYYMMDD, strPGroup, strOObject,
						   oAA, oAB, oAC,
						   ref iRow, ref iXS);
			BuildMachineXS(strType, strBYYMMDD, strEYYMMDD, strPGroup, strOObject,
						   oAA, oAB, oAC,
						   ref iRow, ref iXS);
			// iRow counts every row added by the two builders, so the matrix height is exact.
			int iXR=iRow;						//number of rows in <= constraints
			
			//Build constraint matrix
			aA=new double[iXR, iXS];
			aB=new double[iXR];
			aC=new double[iXS];
			IDictionaryEnumerator oIDE;
			// Keys enumerated from oAA.List are "row,column" text split at the comma; cells
			// without an entry stay 0.
			oIDE=oAA.List.GetEnumerator();
			while (oIDE.MoveNext())
			{
				string strK=oIDE.Key.ToString();
				string[] aK=strK.Split(new char[]{','});
				int i=int.Parse(aK[0]);
				int j=int.Parse(aK[1]);
				aA[i, j]=double.Parse(oIDE.Value.ToString());
			}
			// Keys of the right-hand side and cost lists are single column or row indexes.
			oIDE=oAB.List.GetEnumerator();
			while (oIDE.MoveNext())
			{
				int j=int.Parse(oIDE.Key.ToString());
				aB[j]=double.Parse(oIDE.Value.ToString());
			}
			oIDE=oAC.List.GetEnumerator();
			while (oIDE.MoveNext())
			{
				int j=int.Parse(oIDE.Key.ToString());
				aC[j]=double.Parse(oIDE.Value.ToString());
			}
		}

		/// <summary>
		/// Numbers the group's production rows consecutively, ordered by product and then date.
		/// Each product's columns therefore form one contiguous, date-ordered block, which
		/// BuildProductAI0 relies on when it spans min(xs) to max(xs).
		/// </summary>
		private void BuildProductMachineXS(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup,
										   ref int iXS)
		{
			//Find the number of columns in equality group
			string strSQL = "select id from pl_product_production";
			strSQL = strSQL + " where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'";
			strSQL = strSQL + " order by p,yy,mm,dd";
			DataTable dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strI=dr[0].ToString();
				strSQL = "update pl_product_production set xs=" + iXS + " where id=" + strI;
				objDB.ExecuteNonQuery(strSQL);
				iXS=iXS+1;
			}
		}

		/// <summary>
		/// Adds up to two rows per product output row: one for cumulative order quantity (only once
		/// orders are positive) and one for cumulative demand. Each row gets its own +1/-1 column
		/// pair, and its column number is stored in xs1 or xs2.
		/// </summary>
		private void BuildProductXS(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup, string strOObject,
									cA oA,
									cA0 oB,
									cA0 oC,
									ref int iRow, ref int iXS)
		{
			// Multiplier applied to product priorities unless the objective is "facility"; the
			// machine builder applies it the other way round.
			double oM=1000000;

			double oDQ=1;
			double lOQ=0;
			double lDQ=0;
			double lIQ=0;

			string strSQL = "select id,yy,mm,dd,p,oquantity,dquantity,iquantity,opriority,dpriority from pl_product_output";
			strSQL = strSQL + " where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'";
			strSQL = strSQL + " order by p,yy,mm,dd";
			DataTable dt = objDB.DataTable(strSQL);
			for (int i=0; i<dt.Rows.Count; i++)
			{
				string strI=dt.Rows[i][0].ToString();
				string strYY=dt.Rows[i][1].ToString();
				string strMM=dt.Rows[i][2].ToString();
				string strDD=dt.Rows[i][3].ToString();
				string strP=SqlText(dt.Rows[i][4].ToString());
				string strOQ=dt.Rows[i][5].ToString();
				string strDQ=dt.Rows[i][6].ToString();
				string strIQ=dt.Rows[i][7].ToString();
				string strOP=dt.Rows[i][8].ToString();
				string strDP=dt.Rows[i][9].ToString();

				int iYY=int.Parse(strYY);
				int iMM=int.Parse(strMM);
				int iDD=int.Parse(strDD);
				int iYYMM=iYY*10000+iMM*100+iDD;
				string strYYMM=iYYMM.ToString();
				double dOQ=double.Parse(strOQ);
				double dDQ=double.Parse(strDQ);
				double dIQ=double.Parse(strIQ);
				double dOP=double.Parse(strOP);
				double dDP=double.Parse(strDP);
				// A row on the start date resets the running totals and reloads the product's
				// yield; rows are ordered by product, so this marks a new product.
				if (strYYMM==strBYYMMDD)
				{
					strSQL = "select yield from pl_product where s='approved' and c='" + strC + 
						"' and p='" + strP + "'";
					oDQ=objDB.ExecuteScalarD(strSQL);
					// Zero or missing yield is treated as 1 to avoid dividing by zero.
					if (oDQ==0) oDQ=1;
					lOQ=0; lDQ=0; lIQ=0;
				}
				lOQ=lOQ+dOQ; lDQ=lDQ+dDQ; lIQ=lIQ+dIQ;
				
				// Cumulative order row: production up to this date, net of component use, plus x
				// minus x+1, against (orders plus iquantity) over yield. Orders 100, iquantity 20
				// and yield 0.8 give 150.
				if (lOQ>0) //calculate from first day
				{
					BuildProductAI(strType, strBYYMMDD, strYYMM, strP,
								   oA, iRow);
					oA.Add(iRow, iXS, 1); oA.Add(iRow, iXS+1, -1);
					oB.Add(iRow, (lOQ+lIQ)/oDQ);
					// Only the first column of the pair gets a cost on order rows.
					if (strOObject=="facility") oC.Add(iXS, dOP);
					             else oC.Add(iXS, oM*dOP);
					strSQL = "update pl_product_output set xs1=" + iXS + " where id=" + strI;
					objDB.ExecuteNonQuery(strSQL);
					
					iRow=iRow+1; iXS=iXS+2;
				}
				
				BuildProductAI(strType, strBYYMMDD, strYYMM, strP,
							   oA, iRow);
				oA.Add(iRow, iXS, 1); oA.Add(iRow, iXS+1, -1);
				oB.Add(iRow, (lDQ+lIQ)/oDQ);
				// On the end date both columns of the demand pair carry the demand priority; on
				// earlier dates only the first column carries the order priority.
				if (strOObject=="facility") if (strYYMM==strEYYMMDD) {oC.Add(iXS, dDP); oC.Add(iXS+1, dDP);} else oC.Add(iXS, dOP);
				             else if (strYYMM==strEYYMMDD) {oC.Add(iXS, oM*dDP); oC.Add(iXS+1, oM*dDP);}							
				                                   else oC.Add(iXS, oM*dOP);
				strSQL = "update pl_product_output set xs2=" + iXS + " where id=" + strI;
				objDB.ExecuteNonQuery(strSQL);
				
				iRow=iRow+1; iXS=iXS+2;
			}
		}
			
		/// <summary>
		/// Fills one row's coefficients: +1 on this product's production columns from the start
		/// through the date, and negative usage terms for related products.
		/// </summary>
		private void BuildProductAI(string strType, string strBYYMMDD, string strYYMMDD, string strP,
									cA oA, int iRow)
		{
			//Production
			BuildProductAI0(strType, strBYYMMDD, strYYMMDD, strP,
							oA, iRow, 1);

			//BB
			string strSQL = "select yield from pl_product where s='approved' and c='" + strC + 
							"' and p='" + strP + "'";
			double dYield = objDB.ExecuteScalarD(strSQL);
			if (dYield==0) dYield=1;
			// Each assembly row whose sp is this product puts -ratio/yield on the production
			// columns of that row's p. Ratio 2 with yield 0.5 gives -4.
			strSQL = "select p,ratio from pl_product_assembly where s='approved' and c='" + strC + 
					 "' and sp='" + strP + "'";
			DataTable dt = objDB.DataTable(strSQL);
			foreach (DataRow dr in dt.Rows)
			{
				string strCP = dr[0].ToString();
				string strRatio = dr[1].ToString();
				double dK = double.Parse(strRatio);
				BuildProductAI0(strType, strBYYMMDD, strYYMMDD, strCP,
								oA, iRow, -1*dK/dYield);
			}
		}

		/// <summary>
		/// Adds dValue to every column from min(xs) to max(xs) of the product's production rows up
		/// to the date. This is correct only because those columns are contiguous in date order.
		/// </summary>
		private void BuildProductAI0(string strType, string strBYYMMDD, string strYYMMDD, string strP,
									 cA oA, int iRow, double dValue)
		{
			string strSQL = "select min(xs),max(xs) from pl_product_production where s='approved' and c='" + strC + 
							"' and type='" + strType + 
							"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
							" and yy*10000+mm*100+dd<=" + strYYMMDD +
							" and p='" + strP + "'";
			DataTable dt = objDB.DataTable(strSQL);
			if (dt.Rows.Count>0)
			{
				string strBXS = dt.Rows[0][0].ToString();
				string strEXS = dt.Rows[0][1].ToString();
				// With no matching rows, min and max come back empty and nothing is added.
				if (strBXS!="" && strEXS!="")
				{
					int iBXS = int.Parse(strBXS);
					int iEXS = int.Parse(strEXS);
					for (int i=iBXS; i<=iEXS; i++) oA.Add(iRow, i, dValue);
				}
			}
		}

		/// <summary>
		/// Adds one capacity row per asset period that has hours and planned production: sum of
		/// production over capacity, plus x minus x+1, against available hours. Both columns of the
		/// pair get a cost.
		/// </summary>
		private void BuildMachineXS(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup, string strOObject,
									cA oA,
									cA0 oB,
									cA0 oC,
									ref int iRow, ref int iXS)
		{
			double oM=1000000;

			string strSQL = "select id,yy,mm,dd,ass,uhour,mpriority from pl_machine_output";
			strSQL = strSQL + " where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'";
			strSQL = strSQL + " order by ass,yy,mm,dd";
			DataTable dtM = objDB.DataTable(strSQL);
			foreach(DataRow drM in dtM.Rows)
			{
				string strI=drM[0].ToString();
				string strYY=drM[1].ToString();
				string strMM=drM[2].ToString();
				string strDD=drM[3].ToString();
				string strASS=SqlText(drM[4].ToString());
				string strUH=drM[5].ToString();
				string strMP=drM[6].ToString();

				double dMP=double.Parse(strMP);
				double dUH=double.Parse(strUH);
				// Periods with no available hours get no row and no columns, and their xs is left
				// unset.
				if (dUH<=0) continue;

				strSQL = "select p, xs from pl_product_production where s='approved' and c='" + strC +
					"' and type='" + strType +
					"' and yy=" + strYY + " and mm=" + strMM + " and dd=" + strDD +
					" and ass='" + strASS + "'";
				DataTable dtP = objDB.DataTable(strSQL);
				foreach(DataRow drP in dtP.Rows)
				{
					string strP=SqlText(drP[0].ToString());
					string strXS=drP[1].ToString();
					int iPXS=int.Parse(strXS);

					strSQL = "select capacity from pl_machine_capacity where s='approved' and c='" + strC +
						"' and p='" + strP + "' and ass='" + strASS + "'";
					double dCPT=objDB.ExecuteScalarD(strSQL);
					// Production is converted to hours: capacity 50 per hour gives coefficient
					// 0.02. A zero or missing capacity contributes nothing.
					if (dCPT>0) oA.Add(iRow, iPXS, 1.0/dCPT);
				}
				
				// Without production on this asset that day the row would be empty, so it is not
				// added and iRow and iXS stay as they are.
				if (dtP.Rows.Count>0)
				{
					oA.Add(iRow, iXS, 1); oA.Add(iRow, iXS+1, -1);
					oB.Add(iRow, dUH);
					if (strOObject=="facility") {oC.Add(iXS, oM*dMP); oC.Add(iXS+1, oM*dMP);}
						        else {oC.Add(iXS, dMP); oC.Add(iXS+1, dMP);}
					strSQL = "update pl_machine_output set xs=" + iXS + " where id=" + strI;
					objDB.ExecuteNonQuery(strSQL);
					
					iRow=iRow+1; iXS=iXS+2;
				}
			}
		}

		/// <summary>
		/// Writes each matrix row as comma-joined values with its right-hand side into zzlp_ax,
		/// after deleting the company's earlier rows for this lp.
		/// </summary>
		private void BuildAXC(string strPGroup,
							  ref double[,] aA,
							  ref double[] aB,
							  ref double[] aC)
		{
			string strSQL = "delete from zzlp_ax where c='" + strC + "' and lp='" + strPGroup + "'"; 
			objDB.ExecuteNonQuery(strSQL);
			int iLA=aB.GetLength(0);
			int iLC=aC.GetLength(0);
			for (int i=0; i<iLA; i++)
			{
				string strTemp="";
				for (int j=0; j<iLC; j++)
				{
					double dV=aA[i,j];
					// The first value uses ToString() and later ones use implicit concatenation;
					// both follow the current culture's number format.
					if (strTemp=="") strTemp=dV.ToString(); else strTemp=strTemp + "," + dV;
				}
				strSQL = "insert into zzlp_ax(lp,ax,b) values('" + strPGroup + "','" + strTemp + "','" + aB[i] + "')";
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Rounds the solution to two decimals, then stores production quantities and the
		/// paired-column differences back by the column numbers saved earlier.
		/// </summary>
		private void BuildX(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup,
							ref double[] aX)
		{
			for (int i=0; i<aX.GetLength(0); i++) aX[i]=Math.Round(aX[i], 2);

			string strSQL = "select id, xs from pl_product_production where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'";
			DataTable dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strI=dr[0].ToString();
				string strXS=dr[1].ToString();
				int iXS=int.Parse(strXS);
				// Each production row's own column holds its planned quantity.
				strSQL = "update pl_product_production set pquantity=" + aX[iXS].ToString(CultureInfo.InvariantCulture) + " where id=" + strI;
				objDB.ExecuteNonQuery(strSQL);
			}

			strSQL = "select id, xs2 from pl_product_output where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'" +
				" and xs2>0";
			dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strI=dr[0].ToString();
				string strXS=dr[1].ToString();
				int iXS=int.Parse(strXS);
				int iXS1=iXS+1;
				// Product delta is the second column minus the first of the demand pair.
				double dIQ=aX[iXS1]-aX[iXS];
				strSQL = "update pl_product_output set delta=" + dIQ.ToString(CultureInfo.InvariantCulture) + " where id=" + strI;
				objDB.ExecuteNonQuery(strSQL);
			}
		
			strSQL = "select id, xs from pl_machine_output where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'" +
				" and xs>0";
			dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strI=dr[0].ToString();
				string strXS=dr[1].ToString();
				int iXS=int.Parse(strXS);
				int iXS1=iXS+1;
				// Machine delta has the opposite sign: first column minus second.
				double dU=aX[iXS]-aX[iXS1];
				strSQL = "update pl_machine_output set delta=" + dU.ToString(CultureInfo.InvariantCulture) + " where id=" + strI;
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Sums planned quantity over assets for each product and date, and writes the total onto
		/// the matching product output row.
		/// </summary>
		private void BuildProductOutput(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup)
		{
			string strSQL = "select p,yy,mm,dd,sum(pquantity) from pl_product_production" +
				" where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + 
				"' group by p,yy,mm,dd";
			DataTable dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strP=SqlText(dr[0].ToString());
				string strYY=dr[1].ToString();
				string strMM=dr[2].ToString();
				string strDD=dr[3].ToString();
				string strPQ=dr[4].ToString();

				strSQL =  "update pl_product_output set pquantity=" + strPQ + " where s='approved' and c='" + strC + 
						  "' and type='" + strType +
						  "' and p='" + strP + "'" +
						  " and yy=" + strYY +
						  " and mm=" + strMM +
						  " and dd=" + strDD;
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Derives worked hours from planned quantity and capacity for each product and asset, then
		/// totals them per asset and date onto pl_machine_output.
		/// </summary>
		private void BuildMachineOutput(string strType, string strBYYMMDD, string strEYYMMDD, string strPGroup)
		{
			string strSQL = "select distinct p,ass from pl_product_production" +
				" where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + "'";
			DataTable dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strP=SqlText(dr[0].ToString());
				string strASS=SqlText(dr[1].ToString());

				strSQL= "select capacity from pl_machine_capacity where s='approved' and c='" + strC + 
					"' and p='" + strP + "' and ass='" + strASS + "'";
				string strCPT=objDB.ExecuteScalar(strSQL);
				// An empty or "0" capacity leaves whour unset for that pair, so it does not add to
				// the totals below.
				if (strCPT!="" && strCPT!="0")
				{
					// This update is not limited to the group; it matches every row of that
					// product and asset in the range.
					strSQL =  "update pl_product_production set whour=pquantity/" + strCPT + " where s='approved' and c='" + strC + 
						"' and type='" + strType +
						"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
						" and yy*10000+mm*100+dd<=" + strEYYMMDD +
						" and p='" + strP + "'" +
						" and ass='" + strASS + "'";
					objDB.ExecuteNonQuery(strSQL);
				}
			}

			strSQL = "select ass,yy,mm,dd,sum(whour) from pl_product_production" +
				" where s='approved' and c='" + strC + 
				"' and type='" + strType + 
				"' and yy*10000+mm*100+dd>=" + strBYYMMDD +
				" and yy*10000+mm*100+dd<=" + strEYYMMDD +
				" and pgroup='" + strPGroup + 
				"' group by ass,yy,mm,dd";
			dt = objDB.DataTable(strSQL);
			foreach(DataRow dr in dt.Rows)
			{
				string strASS=SqlText(dr[0].ToString());
				string strYY=dr[1].ToString();
				string strMM=dr[2].ToString();
				string strDD=dr[3].ToString();
				// Invariant formatting keeps '.' as the decimal separator in the SQL literal.
				string strWH=Convert.ToString(dr[4], CultureInfo.InvariantCulture);

				strSQL =  "update pl_machine_output set whour=" + strWH + " where s='approved' and c='" + strC + 
						  "' and type='" + strType +
						  "' and ass='" + strASS + "'" +
						  " and yy=" + strYY +
						  " and mm=" + strMM +
						  " and dd=" + strDD;
				objDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; null is returned
		/// as null.
		/// </summary>
		private static string SqlText(string strValue)
		{
			if (strValue == null) return null;
			return strValue.Replace("'", "''");
		}
		#endregion

	}
}
