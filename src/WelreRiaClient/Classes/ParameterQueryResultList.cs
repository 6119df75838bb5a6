/*
 * One lookup's rows as pairs of key and description text, with an error-message text on the list
 * itself that starts out empty.
 */
using System.Collections.Generic;

namespace WelreRiaClient.Classes
{
    public class ParameterQueryResultList : List<ParameterQueryResult>
    {
        public string ExceptionErrorMessage { get; set; } = string.Empty;
    }

    public class ParameterQueryResult
    {
        public string KeyValue { get; set; }

        public string DescriptionValue { get; set; }
    }
}
