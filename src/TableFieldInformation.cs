/*
 * Describes one table column by name, SQL type, default value text and whether it is the primary
 * key.
 */
namespace TechnicLibraryManager
{
    public class TableFieldInformation
    {
        public TableFieldInformation() { }
        public TableFieldInformation(string fieldName, string fieldType, string fieldDefaultValue, bool isPrimaryKey)
        {
            this.FieldName = fieldName;
            this.FieldType = fieldType;
            this.FieldDefaultValue = fieldDefaultValue;
            this.IsPrimaryKey = isPrimaryKey;
        }

        public string FieldName { get; set; }
        public string FieldType { get; set; }
        /// <summary>
        /// Holds the text "null" only when the parameterless constructor is used; the other
        /// constructor overwrites it with whatever it is given.
        /// </summary>
        public string FieldDefaultValue { get; set; } = "null";
        public bool IsPrimaryKey { get; set; }
    }
}
