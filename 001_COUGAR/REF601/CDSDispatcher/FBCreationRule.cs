/*
 * Implements IFBCreationRule for the REF601 dispatcher with the cycle time, time-driven flag,
 * instance limit and PID instance list members; it keeps no fields, so its instances carry no
 * state.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;

namespace DRAVEVIO.PCM.REF601.CDSDispatcher
{
	public class FBCreationRule : IFBCreationRule
	{
		#region IFBCreationRule Members

		public double CycleTimeMs
		{
			get
			{
				throw new System.Exception("The method or operation is not implemented.");
			}
		}

		public PIDFnInstance[] GetPIDInstanceList()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public bool IsTimeDriven
		{
			get
			{
				throw new System.Exception("The method or operation is not implemented.");
			}
		}

		public int MaxNumberOfInstances
		{
			get
			{
				throw new System.Exception("The method or operation is not implemented.");
			}
		}

		#endregion
	}
}
