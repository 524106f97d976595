namespace welrobex.Common.Data
{
    /// <summary>
    /// Container for setting and viewing the manual key field on archiving/revising data
    /// </summary>
    public class KeyFieldProperty
    {
        public string FieldName { get; set; }
        public object Value { get; set; }
        public bool Editable { get; set; }

        /// <summary>
        /// Key fields are read-only unless stated otherwise.
        /// </summary>
        public KeyFieldProperty(string fieldName, object value, bool editable = false)
        {
            this.FieldName = fieldName;
            this.Value = value;
            this.Editable = editable;
        }
    }
}
