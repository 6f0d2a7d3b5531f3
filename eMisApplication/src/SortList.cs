/*
 * Three thin wrappers around a non-generic SortedList that store doubles under string keys. cA0
 * keys by one integer and cA by an "i,j" pair. Both are sparse: zero values are never stored,
 * setting a zero removes the entry, and reading a missing key returns 0. cSortListD keys by any
 * string and keeps zero values. List exposes or replaces the underlying SortedList.
 */
using System;
using System.Collections;

namespace eMis
{
	// One-Way Int&Double Array Index List, by Index
	public class cA0
	{
		private SortedList sL;
		public cA0(){sL=new SortedList();}
		public SortedList List{set{sL=value;} get{return sL;}}
		
		public void Add(int i,double dValue)
		{
			if (dValue!=0)
			{
				// Keys are strings, so entries sort as text: "10" comes before "2".
				string strKey=i.ToString();
				// SortedList.Add throws on a duplicate key; Set is the method that overwrites.
				sL.Add(strKey,dValue);
			}
		}
		
		public void Set(int i,double dValue)
		{
			string strKey=i.ToString();
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1)
			{
				if (dValue!=0) sL.Add(strKey,dValue);
			}
			else
			{
				// Writing zero removes the entry, so the list only ever holds non-zero values.
				if (dValue!=0) sL.SetByIndex(iIndex,dValue);
				else sL.RemoveAt(iIndex);
			}
		}
		
		public double Get(int i)
		{
			double d;
			string strKey=i.ToString();
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1) d=0;
			else
			{
				string str=sL.GetByIndex(iIndex).ToString();
				d=Double.Parse(str);
			}
			return d;
		}

	}
	
	// Two-Way Int&Double Array Index List, by Index
	public class cA
	{
		private SortedList sL;
		public cA(){sL=new SortedList();}
		public SortedList List{set{sL=value;} get{return sL;}}
		
		public void Add(int i,int j,double dValue)
		{
			if (dValue!=0)
			{
				// The comma keeps pairs distinct: (1,23) gives "1,23" but (12,3) gives "12,3".
				string strKey=i.ToString()+","+j.ToString();
				sL.Add(strKey,dValue);
			}
		}
		
		public void Set(int i,int j,double dValue)
		{
			string strKey=i.ToString()+","+j.ToString();
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1)
			{
				if (dValue!=0) sL.Add(strKey,dValue);	// info list 更新
			}
			else
			{
				if (dValue!=0) sL.SetByIndex(iIndex,dValue); // double 更新
				else sL.RemoveAt(iIndex); // 元素值为 0 抽出
			}
		}
		
		// 2. Get
		public double Get(int i,int j)
		{
			double d;
			string strKey=i.ToString()+","+j.ToString();
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1) d=0;
			else
			{
				string str=sL.GetByIndex(iIndex).ToString();
				d=Double.Parse(str);
			}
			return d;
		}

	}
	
	// One-Way String&Double Array Index List, by Value
	public class cSortListD
	{
		private SortedList sL;
		public cSortListD(){sL=new SortedList();}
		public SortedList List{set{sL=value;} get{return sL;}}

		public void Add(string strKey,double dValue)
		{
			// Unlike cA0 and cA, zero values are stored here, and a duplicate key throws.
			sL.Add(strKey,dValue);
		}

		public void Set(string strKey,double dValue)
		{
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1) sL.Add(strKey,dValue);
			else sL.SetByIndex(iIndex,dValue);
		}
		
		public double Get(string strKey)
		{
			double d;
			int iIndex=sL.IndexOfKey(strKey);
			if (iIndex==-1) d=0;
			else
			{
				string str=sL.GetByIndex(iIndex).ToString();
				d=Double.Parse(str);
			}
			return d;
		}

	}
}
