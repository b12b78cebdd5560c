/*
 * Holds one inspection question, identified by a Guid, along with a pass/fail flag that can be
 * changed. It meets the design-criterion interface with fixed answers: the serial number and order
 * are always zero, no property value is computed for any location, and elevation adjustment is
 * refused. Only the guid and question vary between instances, and both are set once in the
 * constructor.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;

namespace Brimeto.TELMELIX.Data.JobData
{
    public class JobInspectionCriteria : IGCInspectionDesignCriterion
    {
        private Guid criteriaGuid;

        private NLSmartString criteriaQuestion;

        private uint serialNumber;

        private bool passedInspection;

        public Guid CriteriaGuid
        {
            get
            {
                return criteriaGuid;
            }
        }

        public NLSmartString CriteriaQuestion
        {
            get
            {
                return criteriaQuestion;
            }
        }

        public uint SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }

        public JobInspectionCriteria(Guid guid, NLSmartString question)
        {
            criteriaGuid = guid;
            criteriaQuestion = question;
            // Nothing in this class writes serialNumber again, so SerialNumber reads 0 for every
            // instance.
            serialNumber = 0u;
        }

        /// <summary>
        /// PassedInspection is the only state that changes after construction.
        /// </summary>
        public bool PassedInspection
        {
            get
            {
                return passedInspection;
            }
            set
            {
                passedInspection = value;
            }
        }

        public int Order
        {
            get
            {
                return 0;
            }
        }

        public DesignValue? ComputePropertyValue(NLLocation designLoc)
        {
            // Returns a null DesignValue? for every location, so callers receive no computed value
            // from this criterion.
            return default(DesignValue?);
        }

        public double? AdjustElevation(DesignValue designValue, DesignValueSubTypes measurementType, double? elevation)
        {
            // Every call throws NotSupportedException, so callers must not route elevation
            // adjustment through this criterion.
            throw new NotSupportedException(StringXorHelper.XorChars("", 62934));
        }
    }
}
