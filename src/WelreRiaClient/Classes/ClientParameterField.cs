/*
 * Data handed to a client for building parameter inputs: each field pairs a report parameter's
 * name and sort settings with its lookup settings, and the container adds whether the lookup
 * settings are complete.
 */
using System.Collections.Generic;
using CrystalDecisions.Shared;

namespace WelreRiaClient.Classes
{
    public class ClientParameterField
    {
        public string ParameterName { get; set; }

        public DefaultValueSortMethod DefaultValueSortMethod { get; set; }

        public DefaultValueSortOrder DefaultValueSortOrder { get; set; }

        public ParameterQueryInfo QueryInfo { get; set; }
    }

    public class ClientParameterContainer
    {
        public ClientParameterContainer(bool queryInfoIsSet, List<ClientParameterField> clientParameterFields)
        {
            QueryInfoIsSet = queryInfoIsSet;
            ClientParameterFields = clientParameterFields;
        }

        /// <summary>
        /// The helper tests show this is true only when every dynamic parameter has both a key
        /// column and a table set.
        /// </summary>
        public bool QueryInfoIsSet { get; private set; }

        public List<ClientParameterField> ClientParameterFields { get; private set; }
    }
}
