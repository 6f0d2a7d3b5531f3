/*
 * Chooses a forecast for the next T periods from three exponential smoothing models. BuildFM1 uses
 * Brown double smoothing, BuildFM2 triple (quadratic) smoothing, and BuildFTS Holt-Winters
 * multiplicative seasonal smoothing. Each model grid-searches its constants over 0.1 to 0.9,
 * scores one-step-ahead mean squared error on the history, and writes forecasts from its best
 * setting. BuildF keeps the model with the smallest positive error. A model skipped for short
 * history leaves its error at 0 and its forecasts at zero.
 */
namespace eMis
{
	/// <summary>
	/// Forecast 的摘要说明。
	/// </summary>
	public class cForecast
	{
		public cForecast()
		{
		}
		
		public static void BuildF(double[] aA,int L,int T,out double[] aF)
		{
			double[] aFM1=new double[T],aFM2=new double[T],aFTS=new double[T];
			double dMSE1=0,dMSE2=0,dMSETS=0;

			BuildFM1(aA,T,ref aFM1,ref dMSE1);
			BuildFM2(aA,T,ref aFM2,ref dMSE2);
			BuildFTS(aA,L,T,ref aFTS,ref dMSETS);
			
			aF=new double[T];
			double dMSE=dMSE1;
			// Zero means a model was not computed; e.g. errors 4, 0 and 3 select 3. On a tie the
			// later check overwrites, so FTS wins over FM2, which wins over FM1.
			if (dMSE==0 || (dMSE2>0 && dMSE2<dMSE)) dMSE=dMSE2;
			if (dMSE==0 || (dMSETS>0 && dMSETS<dMSE)) dMSE=dMSETS;
			
			if (dMSE==dMSE1)
			{
				for (int t=0;t<T;t++) aF[t]=aFM1[t];
			}
			if (dMSE==dMSE2)
			{
				for (int t=0;t<T;t++) aF[t]=aFM2[t];
			}
			if (dMSE==dMSETS)
			{
				for (int t=0;t<T;t++) aF[t]=aFTS[t];
			}
		}
		
		public static void BuildFM1(double[] aA,int T,ref double[] aF,ref double dMSE)
		{
			int iT=aA.GetLength(0);
			// At least three points are needed because error scoring starts at index 2.
			if (iT<=2) return;
			
			double[] aS=new double[iT];
			double[] aD=new double[iT];
			
			// aF0[a,t,k] is the forecast t+1 steps past the point k-1 it was made from, so for t=0
			// index k lines up with the actual aA[k].
			double[,,] aF0=new double[10,T,iT+1];
			int iBest=3;
			for (int iA=1;iA<=9;iA++)
			{
				double A=0.1*iA;
				double B=1-A;
				aS[0]=aA[0];
				aD[0]=aA[1];
				for (int i=1;i<iT;i++)
				{
					aS[i]=A*aA[i]+B*aS[i-1];
					aD[i]=A*aS[i]+B*aD[i-1];
					for (int t=0;t<T;t++)
					{
						int ii=t+1;
						// Brown forecast m=t+1 steps ahead: level 2S'-S'' plus m times trend
						// (A/B)(S'-S'').
						aF0[iA,t,i+1]=(2+ii*A/B)*aS[i]-(1+ii*A/B)*aD[i];
					}
				}
				double dMSE0=0;
				for (int i=2;i<iT;i++) dMSE0=dMSE0+(aF0[iA,0,i]-aA[i])*(aF0[iA,0,i]-aA[i]);
				dMSE0=dMSE0/(iT-2);
				// The first pass always records, because dMSE starts at 0; afterwards only a
				// strictly smaller error replaces the best.
				if (dMSE0<dMSE || dMSE==0)
				{
					dMSE=dMSE0;
					iBest=iA;
				}
			}
			
			// Index iT holds the forecasts made from the last observation.
			for (int t=0;t<T;t++) aF[t]=aF0[iBest,t,iT];
		}
		
		public static void BuildFM2(double[] aA,int T,ref double[] aF,ref double dMSE)
		{
			int iT=aA.GetLength(0);
			if (iT<=2) return;
			
			double[] aS0=new double[iT];
			double[] aS=new double[iT];
			double[] aSS=new double[iT];
			
			double[,,] aF0=new double[10,T,iT+1];
			int iBest=3;
			for (int iA=1;iA<=9;iA++)
			{
				double A=0.1*iA;
				double B=1-A;
				aS0[0]=aA[0];
				aS[0]=aA[1];
				aSS[0]=aA[1];
				for (int i=1;i<iT;i++)
				{
					aS0[i]=A*aA[i]+B*aS0[i-1];
					aS[i]=A*aS0[i]+B*aS[i-1];
					aSS[i]=A*aS[i]+B*aSS[i-1];
					for (int t=0;t<T;t++)
					{
						int ii=t+1;
						// Brown quadratic forecast m=ii steps ahead, built from the three smoothed
						// series in three terms.
						aF0[iA,t,i+1]=(6*B*B+(6-5*A)*A*ii+A*A*ii*ii)*aS0[i]/2/B/B;
						aF0[iA,t,i+1]=aF0[iA,t,i+1]-(6*B*B+2*(5-4*A)*A*ii+2*A*A*ii*ii)*aS[i]/2/B/B;
						aF0[iA,t,i+1]=aF0[iA,t,i+1]+(2*B*B+(4-3*A)*A*ii+A*A*ii*ii)*aSS[i]/2/B/B;
					}
				}
				double dMSE0=0;
				for (int i=2;i<iT;i++) dMSE0=dMSE0+(aF0[iA,0,i]-aA[i])*(aF0[iA,0,i]-aA[i]);
				dMSE0=dMSE0/(iT-2);
				if (dMSE0<dMSE || dMSE==0)
				{
					dMSE=dMSE0;
					iBest=iA;
				}
			}
			
			for (int t=0;t<T;t++) aF[t]=aF0[iBest,t,iT];
		}

		public static void BuildFTS(double[] aA,int L,int T,ref double[] aF,ref double dMSE)
		{
			int iT=aA.GetLength(0);
			// More than L+1 points are needed: the first L points seed the model, and scoring
			// starts at L+1.
			if (iT<=L+1) return;

			double[] aS0=new double[iT];
			double[] aS1=new double[iT];
			double[] aS2=new double[iT];
			double[] aD0=new double[iT+1];
			
			double dSum=0;
			for (int i=0;i<L;i++) dSum=dSum+aA[i];
			double dMean=dSum/L;
			// Initial seasonal indices are each value's ratio to the first season's mean; the
			// level starts at aA[L-1] and the trend at 0.
			for (int i=0;i<L;i++) aS2[i]=aA[i]/dMean;
			aS0[L-1]=aA[L-1];
			aS1[L-1]=0;
			
			for (int iA=1;iA<=9;iA++)
			{
				for (int iB=1;iB<=9;iB++)
				{
					for (int iC=1;iC<=9;iC++)
					{
						double A=0.1*iA;
						double B=0.1*iB;
						double C=0.1*iC;
						for (int i=L;i<iT;i++)
						{
							// The level is updated from the value divided by its seasonal index
							// from one season back; the trend and index updates follow.
							aS0[i]=A*aA[i]/aS2[i-L]+(1-A)*(aS0[i-1]+aS1[i-1]);
							aS1[i]=B*(aS0[i]-aS0[i-1])+(1-B)*aS1[i-1];
							aS2[i]=C*aA[i]/aS0[i]+(1-C)*aS2[i-L];
							// aD0[i+1] is the one-step forecast for point i+1, using the index
							// from L-1 points back.
							aD0[i+1]=(aS0[i]+aS1[i])*aS2[i-L+1];
						}
						double dMSE0=0;
						for (int i=L+1;i<iT;i++) dMSE0=dMSE0+(aD0[i]-aA[i])*(aD0[i]-aA[i]);
						dMSE0=dMSE0/(iT-L-1);
						if (dMSE0<dMSE || dMSE==0)
						{
							dMSE=dMSE0;
							int iL=0;
							for (int t=0;t<T;t++)
							{
								iL=iL+1;
								if (iL>L) iL=iL-L;
								// iL cycles 1..L, so each step reuses the last season's index for
								// its phase; e.g. with L=4 and iT=10, t=0 and t=4 use index 7, and
								// t=3 uses index 9.
								aF[t]=(aS0[iT-1]+(t+1)*aS1[iT-1])*aS2[iT-1+iL-L];
							}
						}
					}
				}
			}
		}

	}
}
