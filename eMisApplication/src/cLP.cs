/*
 * Solves a linear program in the form A x = b, x >= 0, minimising c·x with a two-phase simplex on
 * dense arrays. In phase one BuildLP puts an identity block of artificial columns with cost 1 in
 * front of A and minimises their sum. When that sum ends near zero, it keeps the real columns in
 * their final order, reorders the caller's costs to match, solves phase two and writes x by
 * original variable index. Throughout, the first iA0 columns are the basis, and aS tracks which
 * variable sits in each column. The caller's aA, aB and aC are overwritten; the method returns 1
 * when feasible and -1 otherwise.
 */
using System;

namespace eMis
{
	/// <summary>
	/// LP 的摘要说明。
	/// </summary>
	public class cLP
	{
		public cLP()
		{
		}
		
		public int BuildLP(ref double[,] aA,ref double[] aB,ref double[] aC,out double[] aX)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);
			
			aX=new double[iA1];
			
			int[] aS=new int[iA1];
			for (int j=0;j<iA1;j++) aS[j]=j;
			
			double[,] aA0=new double[iA0,iA1+iA0];
			double[] aC0=new double[iA1+iA0];
			double[] aX0=new double[iA1+iA0];
			int[] aS0=new int[iA1+iA0];
			for (int j=0;j<iA1+iA0;j++) aS0[j]=j;
			
			BuildA0C0(ref aA,ref aA0,ref aC0);
			BuildDantzig(ref aA0,ref aB,ref aC0,ref aS0);
			BuildX(ref aA0,ref aB,ref aS0,ref aX0);
			
			double dSum=0;
			// After phase one, positions 0 to iA0-1 of aX0 are the artificial variables.
			for (int i=0;i<iA0;i++) dSum=dSum+aX0[i];
			// feasible when the artificial variables are zero, up to the 1.0E-10 that stands for b=0 and rounding
			if (dSum<0.000001)
			{
				// Phase two starts from the basis phase one reached, with the artificial columns
				// removed.
				BuildAS(ref aA,ref aS,ref aA0,ref aS0);
				BuildC(ref aC,ref aS);
				BuildDantzig(ref aA,ref aB,ref aC,ref aS);
				BuildX(ref aA,ref aB,ref aS,ref aX);
				return 1;
			}
			else return -1;
		}

		private void BuildA0C0(ref double[,] aA,ref double[,] aA0,ref double[] aC0)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);
			for (int i=0;i<iA0;i++)
			{
				for (int j=0;j<iA0;j++) aA0[i,j]=0;
				aA0[i,i]=1;
				for (int j=iA0;j<iA0+iA1;j++) aA0[i,j]=aA[i,j-iA0];
			}
			
			for (int i=0;i<iA0;i++) aC0[i]=1;
			for (int j=iA0;j<iA0+iA1;j++) aC0[j]=0;
		}
		
		private void BuildAS(ref double[,] aA,ref int[] aS,ref double[,] aA0,ref int[] aS0)
		{
			int iA0=aA0.GetLength(0);
			int iA1=aA0.GetLength(1);

			int j;
			for (int i=0;i<iA0;i++)
			{
				j=0;
				// Columns whose label is iA0 or more are real variables; they are copied in their
				// current order, so the basis stays in front.
				for (int j0=0;j0<iA1;j0++) if (aS0[j0]>=iA0)
				{
					aA[i,j]=aA0[i,j0];j=j+1;
				}
			}
			
			j=0;
			for (int j0=0;j0<iA1;j0++) if (aS0[j0]>=iA0)
			{
				// Example: iA0=2 and aS0=[3,0,2,1,4] keep positions 0, 2 and 4, giving aS=[1,0,2].
				aS[j]=aS0[j0]-iA0;j=j+1;
			}
		}
		
		private void BuildC(ref double[] aC,ref int[] aS)
		{
			int iL=aC.GetLength(0);
			double[] aC0=new double[iL];
			// Costs follow the column reorder; e.g. aS=[1,0,2] makes the new aC = old [c1,c0,c2].
			for (int i=0;i<iL;i++) aC0[i]=aC[aS[i]];
			for (int i=0;i<iL;i++) aC[i]=aC0[i];
		}
		
		private void BuildDantzig(ref double[,] aA,ref double[] aB,ref double[] aC,ref int[] aS)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);

			double dMin=1;
			while (dMin>0)
			{
				BuildB(ref aA,ref aB,ref aC,ref aS);
				
				int iCol=-1;
				int iRow=-1;
				
				dMin=0;
				// Only non-basic columns are priced; the reduced cost is c_j minus the basis costs
				// times column j.
				for (int j=iA0;j<iA1;j++)
				{
					double dSum=aC[j];
					for (int i=0;i<iA0;i++) dSum=dSum-aC[i]*aA[i,j];
					
					if (dSum<0)
					{
						// Ratio test over rows with positive entries; rows with b=0 hold 1.0E-10
						// after BuildB, so they still pass the b>0 check.
						for (int i=0;i<iA0;i++) if (aA[i,j]>0 && aB[i]>0)
						{
							double d=aB[i]/aA[i,j];
							if (dMin==0 || d<dMin)
							{
								dMin=d;iRow=i;
							}
						}
					}
					
					if (dMin>0)
					{
						// The first column with a negative reduced cost and a valid ratio enters;
						// the loop ends when no column gives a positive ratio.
						iCol=j;break;
					}
				}
				
				if (dMin>0) 
				{
					// Swapping the entering column into basis position iRow moves the leaving
					// variable out to iCol.
					ExchangeCol(ref aA,ref aC,ref aS,iRow,iCol);
					BuildE(ref aA,ref aB,iRow);
				}
			}
		}

		private void BuildB(ref double[,] aA,ref double[] aB,ref double[] aC,ref int[] aS)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);
			
			int iCol=-1;
			int iRow=-1;
			
			while (true)
			{
				// 1. 判断b>=0
				bool lTrue=true;
				
				// 将 b=0 变为 1.0E-10；将 b<0 变为 b>=0
				for (int i=0;i<iA0;i++) if (aB[i]==0) aB[i]=0.0000000001;
				else if (aB[i]<0)
				{
					// A negative row is negated so its b becomes positive; its last positive
					// column then enters at that row, and the scan restarts.
					lTrue=false;	// 若 b<0，则该式退出循环
					for (int j=0;j<iA1;j++) aA[i,j]=-1*aA[i,j];
					aB[i]=-1*aB[i];
					iRow=i;
					for (int j=0;j<iA1;j++) if (aA[i,j]>0) iCol=j;
					ExchangeCol(ref aA,ref aC,ref aS,iRow,iCol);
					BuildE(ref aA,ref aB,iRow);
					break;
				}
				if (lTrue) return;
			}
		}

		private void BuildE(ref double[,] aA,ref double[] aB,int l)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);
			
			// 元素变换之一，使基变量系数为 1
			if (aA[l,l]!=1)
			{
				// Row l and b[l] are divided before aA[l,l] is set to 1, since both divisions use
				// its old value; basis columns other than l are already 0 in this row.
				for (int j=iA0;j<iA1;j++) aA[l,j]=aA[l,j]/aA[l,l];
				aB[l]=aB[l]/aA[l,l];
				aA[l,l]=1;
			}
			
			// 元素变换之二，使其它系数为 0
			
			double dSum;
			// Eliminates column l from the other rows; only non-basic columns change because the
			// basis block stays an identity.
			for (int i=0;i<iA0;i++) if (i!=l && aA[i,l]!=0)
			{
				dSum=-1*aA[i,l]/aA[l,l];
				for (int j=iA0;j<iA1;j++)
				{
					aA[i,j]=aA[i,j]+dSum*aA[l,j];
					// Rounding to 10 places keeps small drift from building up across pivots.
					aA[i,j]=System.Math.Round(aA[i,j],10);
				}
				aA[i,l]=0;
				aB[i]=aB[i]+dSum*aB[l];
			}
		}
				
		private void ExchangeCol(ref double[,] aA,ref double[] aC,ref int[] aS,int iCol1,int iCol2)
		{
			double dSum;
			int iA0=aA.GetLength(0);
			
			for (int i=0;i<iA0;i++)
			{
				dSum=aA[i,iCol1];
				aA[i,iCol1]=aA[i,iCol2];
				aA[i,iCol2]=dSum;
			}
			
			dSum=aC[iCol1];
			aC[iCol1]=aC[iCol2];
			aC[iCol2]=dSum;
			
			int iSum=aS[iCol1];
			aS[iCol1]=aS[iCol2];
			aS[iCol2]=iSum;
		}

		private void BuildX(ref double[,] aA,ref double[] aB,ref int[] aS,ref double[] aX)
		{
			int iA0=aA.GetLength(0);
			int iA1=aA.GetLength(1);

			for (int j=0;j<iA1;j++) aX[j]=0;
			for (int i=0;i<iA0;i++)
			{
				int j=aS[i];
				// Basis position i holds variable aS[i], whose value is b[i]; all non-basic
				// variables are 0.
				aX[j]=aB[i];
			}
		}
	}
}
