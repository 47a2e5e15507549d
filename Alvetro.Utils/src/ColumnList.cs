using System.Collections.Generic;

namespace Alvetro.Utils
{
    /// <summary>
    /// Column names of an import template: each entry pairs the column the value is read from
    /// (as the template stores it) with the name it is shown under.
    /// </summary>
    public class ColumnList : List<KeyValuePair<string, string>>
    {
        public void Add(string column, string name)
        {
            Add(new KeyValuePair<string, string>(column, name));
        }
    }
}
