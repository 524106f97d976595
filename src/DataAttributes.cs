using System;

namespace welrobex.Common.Data
{
    public class DataAttributes
    {
        /// <summary>
        /// Generic searchable attribute
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
        public class GenericSearchable : Attribute
        {
            public GenericSearchable()
            {
            }
        }

        /// <summary>
        /// Unique business key with optional parent search - used in DeTroYed diff
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
        public class BuisnessFK : Attribute
        {
            /// <summary>
            /// Names the parent property and type that scope the business key.
            /// </summary>
            public BuisnessFK(string ParentPropertyName, Type ParentType)
            {
                _parentPropertyName = ParentPropertyName;
                _parentType = ParentType;
            }

            protected Type _parentType { get; set; }
            protected string _parentPropertyName { get; set; }

            public Type ParentType { get { return _parentType; } }

            public string ParentPropertyName { get { return _parentPropertyName; } }
        }

        /// <summary>
        /// This attribute is used to add meta data about database fields to properties
        /// This allows us to automatically sync data with the database using generic code 
        /// by converting database types to C# types
        /// Also allows us to define custom mappings
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public class DataMappingAttribute : Attribute
        {
            protected string _fieldName = String.Empty;
            protected string _tableName = String.Empty;
            protected bool _canWrite = true;
            protected bool _canUpdate = true;
            protected bool _archiveFlag = false;
            protected string _aliasName = String.Empty;

            /// <summary>
            /// Setup the Field Mapping Attribute
            /// </summary>
            /// <param name="FieldName">Field Name</param>
            /// <param name="CanWrite">Is this field data writable</param>
            /// <param name="ArchiveFlag">Is this an archive flag field</param>
            /// <param name="TableName">Table name for this field</param>
            public DataMappingAttribute(string FieldName = null, bool CanWrite = true, bool ArchiveFlag = false, string TableName = null, string AliasName = null)
            {
                this._fieldName = FieldName;
                this._canUpdate = CanUpdate;
                this._archiveFlag = ArchiveFlag;
                this._canWrite = CanWrite;
                this._tableName = TableName;
                this._aliasName = AliasName;
            }

            public DataMappingAttribute()
            {
            }

            /// <summary>
            /// Database Field Name
            /// </summary>
            public string FieldName
            {
                get
                {
                    return this._fieldName;
                }
            }

            public string TableName
            {
                get { return this._tableName; }
            }

            public string AliasName {
                get
                {
                    // Falls back to the field name when no alias was given.
                    return this._aliasName ?? this._fieldName;
                }
            }

            public bool CanWrite
            {
                get
                {
                    return this._canWrite;
                }
            }

            public bool CanUpdate
            {
                get
                {
                    return this._canUpdate;
                }
            }

            public bool ArchiveFlag
            {
                get
                {
                    return this._archiveFlag;
                }
            }
        }

        /// <summary>
        /// Mapping Attribute for classes that suggest how they map to the database
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
        public class TableMappingAttribute : Attribute
        {
            protected string _tableName = String.Empty;

            /// <summary>
            /// ContextName and ContextValue are accepted but not stored.
            /// </summary>
            public TableMappingAttribute(string TableName, string ContextName = null, object ContextValue = null)
            {
                this._tableName = TableName;
            }

            /// <summary>
            /// Database Table Name
            /// </summary>
            public string TableName
            {
                get
                {
                    return this._tableName;
                }
            }
        }

        /// <summary>
        /// Class attribute that indicates that when doing version control diff, that this particular object is deemed modified
        /// if any subclasses are modified in any way at all.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
        public class FullObjectAttribute : Attribute
        {
            public FullObjectAttribute()
            {
            }
        }

        /// <summary>
        /// Marks this property as being the key field generally used for syncing data between two databases
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public class TableUniqueKeyAttribute : Attribute
        {
            public TableUniqueKeyAttribute()
            {
            }
        }
    }
}
