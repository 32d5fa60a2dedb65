/*
 * Describes how function-block instances are created: a cycle time, a time-driven flag and an
 * instance limit fixed at construction, plus a list of PID instances that grows through
 * AddPidFNInstance and is handed out as an array copy.
 */
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class CreationRule : PCMInterfaces.CDSInterfaces.TypeData.IFBCreationRule
    {
        private bool _isTimeDriven;
        /// <summary>
        /// These defaults are always overwritten by the only constructor.
        /// </summary>
        private double _cyclTime = 1.0;
        private int _maxNumberOfInst = 1;
        private List<PCMInterfaces.CDSInterfaces.TypeData.PIDFnInstance> _pidInst = new List<PCMInterfaces.CDSInterfaces.TypeData.PIDFnInstance>();

        public CreationRule(double cycleTime, bool isTimeDriven, int maxNumbOfInst)
        {
            _cyclTime = cycleTime;
            _isTimeDriven = isTimeDriven;
            _maxNumberOfInst = maxNumbOfInst;
        }


        #region IFBCreationRule Members

        public double CycleTimeMs
        {
            get { return _cyclTime; }
        }
        
        public PCMInterfaces.CDSInterfaces.TypeData.PIDFnInstance[] GetPIDInstanceList()
        {
            return _pidInst.ToArray();
        }

        public bool IsTimeDriven
        {
            get { return _isTimeDriven;  }
        }

        public int MaxNumberOfInstances
        {
            get { return _maxNumberOfInst; }
        }

        #endregion

        /// <summary>
        /// Adds one entry per number, all sharing execOrder and isFixedInstance. An empty list adds
        /// none, and repeated numbers are added again; for example, [3,3] gives two entries. No
        /// check against MaxNumberOfInstances is made here.
        /// </summary>
        public void AddPidFNInstance(List<int> instNumbers,int execOrder,bool isFixedInstance)
        {
            foreach (int instNumb in instNumbers)
            {
                _pidInst.Add(new PCMInterfaces.CDSInterfaces.TypeData.PIDFnInstance(instNumb,execOrder,isFixedInstance));
            }
        }
    }
}
