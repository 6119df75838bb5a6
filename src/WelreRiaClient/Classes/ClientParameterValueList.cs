/*
 * Parameter values a client sends back: a list of named parameters, each with individual values
 * that are either discrete text or a range with a bound type for each end. Both lists start empty,
 * so a parameter may be sent with no values at all.
 */
using System.Collections.Generic;

namespace WelreRiaClient.Classes
{
    public enum ClientRangeBoundType
    {
        NoBound,
        BoundExclusive,
        BoundInclusive
    }

    public class ClientParameterValueList
    {
        public List<ClientParameterValue> ClientParameters { get; set; } = new List<ClientParameterValue>();
    }

    public class ClientParameterValue
    {
        public string ParameterName { get; set; }

        public List<ClientParameterIndividualValue> ParameterValueList { get; set; } = new List<ClientParameterIndividualValue>();
    }

    public class ClientParameterIndividualValue
    {
        /// <summary>
        /// A range is written as start and end joined by "#:#", e.g. "2026-01-01#:#2026-01-31"; the
        /// bound types below apply only to such ranges.
        /// </summary>
        public string ActualValue { get; set; }

        public ClientRangeBoundType LowerBoundType { get; set; }

        public ClientRangeBoundType UpperBoundType { get; set; }
    }
}
