/*
 * Compares ObjectFilterItem values by SystemId and ObjectName together, treating two nulls as
 * equal and exactly one null as unequal, so hash-based collections given this comparer treat items
 * with the same pair as duplicates.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    using System.Collections.Generic;

    public class ObjectFilterItemEqualityComparer : IEqualityComparer<ObjectFilterItem>
    {
        public bool Equals(ObjectFilterItem filterItem1, ObjectFilterItem filterItem2)
        {
            if (filterItem1 == null && filterItem2 == null)
            {
                return true;
            }

            if (filterItem1 == null || filterItem2 == null)
            {
                return false;
            }

            if (filterItem1.SystemId == filterItem2.SystemId && filterItem1.ObjectName == filterItem2.ObjectName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal items always share a hash
        /// code; the item passed in must not be null.
        /// </summary>
        public int GetHashCode(ObjectFilterItem filterItem)
        {
            return (filterItem.SystemId, filterItem.ObjectName).GetHashCode();
        }
    }
}
