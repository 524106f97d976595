/*
 * Base class for persisted entity types: each instance saves, deletes or archives itself through
 * the shared DataLayer instance. DataLayer reads the key fields by reflection. Save uses the key
 * values to choose between a multi-key save, an update and an insert, and returns the object with
 * its key fields written back.
 */
using System;
using WELROBEXLogging;

namespace welrobex.Common.Data
{
    [Serializable]
    public abstract class BaseObject<T> : IBaseObject<T> where T : class, new()
    {
        [Obsolete("Obsolete, use DataLayer.GetDataLayer.GetObject() instead.")]
        public static T GetInstance(int id)
        {
            return (T) DataLayer.GetDataLayer.GetObject(typeof (T), id);
        }

        /// <summary>
        /// With one key field, a value that parses to an int above zero counts as an existing row
        /// and is updated, while null or zero inserts and stores the new id; for example, key 17
        /// updates and key 0 inserts.
        /// </summary>
        public virtual T Save(ConnectionShuttle connection = null, System.Data.IDbTransaction transaction = null)
        {
            try
            {
                var kfs = DataLayer.GetDataLayer.GetKeyFieldProperties(GetType().GetMembers(), this);

                if (kfs.Count == 0)
                {
                    throw new Exception("Could not get key fields- ensure the TableUniqueKey attribute is implemented in object");
                }

                bool isCreate = true;

                if (kfs.Count > 1)
                {
                    DataLayer.GetDataLayer.SaveObject(this, connection, transaction);

                    return this as T;
                }

                else
                {
                    isCreate &= kfs[0].Value != null && int.Parse(kfs[0].Value.ToString()) > 0;

                    if (isCreate)
                    {
                        DataLayer.GetDataLayer.UpdateObject(this, connection, transaction);
                        return (T) DataLayer.GetDataLayer.SaveKeyFields<T>(kfs, this);
                    }
                    var newId = DataLayer.GetDataLayer.InsertObject(connection ,transaction, this);
                    return (T) DataLayer.GetDataLayer.SaveKeyFields<T>(newId, this);
                }
                
            }
            catch (Exception e)
            {
                // Failures, including a FormatException from a non-numeric key, are logged at
                // critical level and rethrown unchanged.
                WELROBEXLogging.WELROBEXLog.Error(e.Message, "Save", isLev:VerbosityLevel.Critical);
                throw;
            }
        }

        public virtual void Delete()
        {
            DataLayer.GetDataLayer.DeleteObject(this);
        }

        public virtual void Archive()
        {
            DataLayer.GetDataLayer.ArchiveObject(this);
        }
    }

}
