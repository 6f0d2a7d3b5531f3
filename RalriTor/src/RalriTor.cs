/*
 * Wraps one OleDb connection and one reusable command. The caller opens the connection with
 * ConnectDatabase before any query. Table reads fill a DataSet through an adapter, scalar reads
 * run on the shared command and come back as string, int or double, and writes run on the same
 * command inside a per-call transaction. Schema helpers read a table with "where ID=0" to get its
 * columns, and ValueList turns one row into a comma-joined SQL fragment. cStr supplies the comma
 * merging and splitting that these lists use.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Collections;


// cDB 
public class cDB
{
    /// <summary>
    /// Every method uses this one connection, and objCom is bound to it, so each scalar or write
    /// call overwrites CommandText on the same command.
    /// </summary>
    OleDbConnection objCon;
    OleDbCommand objCom;

    /// <summary>
    /// constructor() In this control, the following control will be declared. 
    /// 1. objCon , OleDbConnection
    /// 2. objCom , OleDbCommand
    /// </summary>
    public cDB()
    {
        objCon = new OleDbConnection();
        objCom = new OleDbCommand();
        // Binding once here lets ExecuteScalar and ExecuteNonQuery set only CommandText before
        // running.
        objCom.Connection = objCon;
    }

    /// <summary>
    /// ConnectDatabase('parameter') In this method, we can connect the oledb database.
    /// </summary>
    /// <param name="strSQLConnectionString"></param>
    public void ConnectDatabase(string strSQLConnectionString)
    {
        try
        {
            objCon.ConnectionString = strSQLConnectionString;
            objCon.Open();
        }
        catch 
        {
            // Any failure from setting the string or opening is replaced by a plain Exception
            // whose message holds the connection string, and the original error is not attached.
            string str = "Fail to connect database." + strSQLConnectionString;
            throw new Exception(str);
        }
    }

    /// <summary>
    /// CloseDatabase is that closses database.
    /// </summary>
    public void CloseDatabase()
    {
        objCon.Close();
    }

    /// <summary>
    ///  DataSet is that returns dataset of table.
    /// </summary>
    /// <param name="strSQL">SQL query to select table.</param>
    public DataSet DataSet(string strSQL)
    {
        try
        {
            DataSet dt = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter(strSQL, objCon);
            // The result table is named "Data", and DataTable takes Tables[0], which is this table
            // when the query yields one result set.
            da.Fill(dt, "Data");
            return dt;
        }
        catch 
        {
            // Unlike ExecuteScalar, the provider's message is dropped here and only the SQL text
            // is reported.
            string str = "SQL Error: " + strSQL;
            throw new Exception(str);
        }
    }
    /// <summary>
    ///  DataTable is that returns table data in searching.
    /// </summary>
    /// <param name="strSQL">SQL query to select table.</param>
    public DataTable DataTable(string strSQL)
    {
        DataSet dt = DataSet(strSQL);
        return dt.Tables[0];
    }

    /// <summary>
    /// ExecuteScalar is that returns one value which satisfied sql.
    /// </summary>
    /// <param name="strSQL">SQL query to select value.</param>
    public string ExecuteScalar(string strSQL)
    {
        try
        {
            objCom.CommandText = strSQL;
            object obj = objCom.ExecuteScalar();
            
            // No row gives null, and a database null gives DBNull, whose ToString is "", so both
            // reach callers as "", which ExecuteScalarI and ExecuteScalarD treat as no value.
            if (obj!=null)
                return obj.ToString();
            else
                return "";
        }
        catch(Exception e)
        {
            string str = e.Message + " SQL Error: " + strSQL;
            throw new Exception(str);
        }
    }

    /// <summary>
    /// ExecuteScalarI('parameters')
    /// </summary>
    /// <param name="strSQL"></param>
    public int ExecuteScalarI(string strSQL)
    {
        int i=0;
        string str = ExecuteScalar(strSQL);
        // An empty result maps to 0, "12" becomes 12, and text such as "3.5" makes int.Parse throw
        // outside the try of ExecuteScalar, so it is not wrapped.
        if (str!="")
            i = int.Parse(str);
        return i;
    }

    /// <summary>
    /// ExecuteScalarD('parameters')
    /// </summary>
    /// <param name="strSQL"></param>
    public double ExecuteScalarD(string strSQL)
    {
        double dbl=0.0;
        string str=ExecuteScalar(strSQL);
        // double.Parse uses the current culture, so the decimal separator it accepts depends on
        // the machine settings.
        if (str!="")
            dbl = double.Parse(str);
        return dbl;
    }


    /// <summary>
    /// ExecuteNonQuery is a set of sql codes excuted in a transation.
    /// </summary>
    /// <param name="strSQL">SQL query to execute.</param>
    public void ExecuteNonQuery(string strSQL)
    {
        OleDbTransaction objTran = null;
        try
        {
            // Commit happens only after the statement succeeds, and on any failure the begun
            // transaction is rolled back before the error is rethrown with the SQL attached.
            objTran = objCon.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            objCom.Transaction = objTran;
            objCom.CommandText = strSQL;
            objCom.ExecuteNonQuery();
            objTran.Commit();
        }
        catch(Exception e)
        {
            if (objTran != null) objTran.Rollback();
            string str = e.Message + " SQL Error: " + strSQL;
            throw new Exception(str);
        }
    }

    /// <summary>
    /// Type
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strColumn"></param>
    public string Type(string strTable, string strColumn)
    {
        // A filter on ID=0 still returns the full column schema even when no row matches, so the
        // table must have an ID column; if strColumn is not a column, dc is null and the next line
        // throws.
        string str = "select * from " + strTable + " where ID=0";
        DataTable dt = DataTable(str);
        DataColumn dc = dt.Columns[strColumn];
        string strType = dc.DataType.ToString();
        return strType;
    }

    /// <summary>
    /// IsExist
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strColumn"></param>
    public bool IsExist(string strTable, string strColumn)
    {
        bool b = false;

        string strSQL = "select * from " + strTable + " where ID=0";
        DataTable dt = DataTable(strSQL);

        foreach (DataColumn dc in dt.Columns)
        {
            // This comparison is case-sensitive, so "Name" does not match "name", unlike the
            // Columns indexer used in Type.
            if (dc.ColumnName.ToString() == strColumn)
            {
                b = true;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// ColumnList
    /// </summary>
    /// <param name="strTable"></param>
    /// <returns></returns>
    public string ColumnList(string strTable)
    {
        string str = "select * from " + strTable + " where id=0";
        DataTable dt = DataTable(str);
        string strColumn = "";
        foreach (DataColumn dc in dt.Columns)
        {
            string strField = dc.ColumnName.ToString(); 
            // Merge skips empty names, so columns id, Name and Age give "id,Name,Age".
            strColumn = cStr.Merge(strColumn, strField);
        }
        return strColumn;
    }

    /// <summary>
    /// ValueList(objTable)
    /// </summary>
    /// <param name="objTable"></param>
    /// <param name="strAction"></param>
    /// <returns></returns>
    public string ValueList(DataTable objTable, string strAction)
    {
        // Uses row 0, so the table must have at least one row or the row index throws.
        return ValueList(objTable, 0, strAction);
    }
    public string ValueList(DataTable objTable, int iRow, string strAction)
    {
        string strValue = "";
        for (int i = 0; i < objTable.Columns.Count; i++)
        {
            string strField = objTable.Columns[i].ToString();
            // Only a column named exactly lowercase "id" is skipped.
            if (strField == "id")
            {
                continue;
            }
            // For example, with Name "O'Neil", Age 30 and Note empty, Update gives
            // "Name='O''Neil',Age=30,Note=null", and any other action gives "'O''Neil',30,null";
            // database nulls and empty strings both become null.
            string strData = objTable.Rows[iRow][i].ToString();
            if (strData != "")
            {
                string strType = objTable.Columns[i].DataType.ToString();
                if (strType == "System.String" || strType == "System.DateTime")
                    strData = "'" + strData.Replace("'", "''") + "'";
            }
            else
                strData = "null";

            if (strAction == "Update")
                strData = strField + "=" + strData;
            strValue = cStr.Merge(strValue, strData);
        }
        return strValue;

    }
    /// <summary>
    /// BuildDictionary
    /// </summary>
    /// <param name="strLanguage"></param>
    public SortedList BuildDictionary(string strLanguage)
    {
        if (strLanguage == "") strLanguage = "English";

        SortedList objDic = new SortedList();

        // QuoteIdentifier asks the open connection for the provider's quote characters, so the
        // connection must already be open.
        string strColumn = new OleDbCommandBuilder().QuoteIdentifier(strLanguage, objCon);
        string strSQL = "select distinct name," + strColumn + " from zz_language where " + strColumn + " is not null";
        
        DataTable objTable = DataTable(strSQL);
        foreach (DataRow objRow in objTable.Rows)
        {
            string strKey = objRow[0].ToString();
            string strValue = objRow[1].ToString();
            // Keys are lowercased, so the first row seen for a key wins and later rows that differ
            // only by case or value are dropped; SortedList keeps the keys sorted.
            if ( objDic.IndexOfKey(strKey.ToLower()) == -1)
                objDic.Add(strKey.ToLower(), strValue);
        }
        return objDic;
    }
    public string Parameter(string strParameter)
    {
        // Single quotes are doubled, and a null parameter concatenates as empty, giving
        // parameter=''; when no row matches, the result is "".
        string strSQL = "select vvalue from zz_option where parameter='" + (strParameter == null ? null : strParameter.Replace("'", "''")) + "'";
        string strValue = ExecuteScalar(strSQL);
        return strValue;
    }

}


/// <summary>
/// Static helpers that build and split delimited lists.
/// </summary>
public class cStr
{
    public cStr()
    {
    }

    public static string Merge(string strItemList, string strItem)
    {
        return Merge(strItemList, strItem, ",");
    }

    public static string Merge(string strItemList, string strItem, string strLink)
    {
        // An empty item is ignored: Merge("a","b") gives "a,b", Merge("","b") gives "b", and
        // Merge("a","") gives "a".
        if (strItem != "")
            if (strItemList == "")
                strItemList = strItem;
            else
                strItemList = strItemList + strLink + strItem;
        return strItemList;
    }

    public static string[] Split(string strItemList)
    {
        return Split(strItemList, ',');
    }
    public static string[] Split(string strItemList, string strSeparator)
    {
        // A multi-character separator becomes '~' before splitting, so any '~' already in the text
        // also splits; Split("a;;b~c", ";;") gives a, b and c.
        strItemList = strItemList.Replace(strSeparator, "~");
        return Split(strItemList, '~');
    }
    public static string[] Split(string strItemList, char cSeparator)
    {
        string[] strItems;
        // " a, b ,c" gives "a","b","c" after trimming, "" gives an empty array, and "a,,b" keeps
        // the empty middle item.
        if (strItemList.IndexOf(cSeparator) != -1)
            strItems = strItemList.Split(cSeparator);
        else
            if (strItemList != "")
            {
                strItems = new string[1];
                strItems[0] = strItemList;
            }
            else
                strItems = new string[0];

        for (int i=0; i<strItems.Length; i++)
            strItems[i] = strItems[i].Trim();
        return strItems;
    }
}
