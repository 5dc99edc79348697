/*
 * Pairs one SQL statement with the named values bound to its placeholders.
 */
using System.Collections.Generic;

namespace TechnicLibraryManager
{
    public class QueryWithParams
    {
        public string CommandText { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
