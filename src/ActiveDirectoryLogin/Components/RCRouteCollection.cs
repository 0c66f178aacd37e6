using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Routing;

namespace ActiveDirectoryLogin.Components
{
    /// <summary>
    /// Base MVC does not have a public method to get the number of routes or route names.
    /// This class allows the usage of some internal resources to perform validation against routes.
    /// </summary>
    public class RCRouteCollection : RouteCollection
    {
        /// <summary>
        /// Reads the private "_namedMap" dictionary of RouteCollection by reflection; if the field
        /// is not found, the count is 0.
        /// </summary>
        public int GetNamedRouteCount()
        {
            Dictionary<string, RouteBase> namedMap;
            if (TryFindField<Dictionary<string, RouteBase>>("_namedMap", BindingFlags.NonPublic | BindingFlags.Instance, out namedMap))
            {
                return namedMap.Count;
            }
            return 0;
        }

        public string GetNamedRouteName(int index)
        {
            string routeName = string.Empty;
            Dictionary<string, RouteBase> namedMap;
            if (TryFindField<Dictionary<string, RouteBase>>("_namedMap", BindingFlags.NonPublic | BindingFlags.Instance, out namedMap))
            {
                if (index >= 0 && index < namedMap.Keys.Count)
                {
                    // The index follows the dictionary's enumeration order, which holds only while
                    // no named route is added or removed. An out-of-range index gives an empty
                    // string.
                    routeName = namedMap.ElementAt(index).Key;
                }                
            }
            return routeName;
        }

        public bool RoutesEqual(RouteCollection routes)
        {
            bool isEqual = true;

            using (routes.GetReadLock())
            {
                // Optimization: If the route counts differ by more than one, they can't be equal
                if (this.Count < (routes.Count - 1) || routes.Count > (this.Count + 1))
                {
                    isEqual = false;
                    return isEqual;
                }
                
                // Otherwise look at route names to see if any are different
                int namedRouteCount = GetNamedRouteCount();
                // Only this collection's named routes are looked up in the other one; unnamed
                // routes, and names found only in the other, are not compared.
                for (int i = 0; i < namedRouteCount; i++)
                {
                    string currentRouteName = GetNamedRouteName(i);
                    if (!string.IsNullOrEmpty(currentRouteName))
                    {
                        if (routes[currentRouteName] == null)
                        {
                            isEqual = false;
                            break;
                        }
                    }
                }
            }

            return isEqual;
        }

        protected bool TryFindField<T>(string name, BindingFlags flags, out T value)
        {
            // Starts from RouteCollection rather than GetType(), because GetFields on a derived
            // type does not return private fields declared in a base class. The loop then walks up
            // the base types.
            Type type = typeof(RouteCollection);
            bool fieldFound = false;
            value = default(T);
            while (false == fieldFound && type != null)
            { 
                var field = type.GetFields(flags).FirstOrDefault(f => f.Name == name);
                if (field != null)
                {
                    // Throws InvalidCastException if the field's type is not T.
                    value = (T)field.GetValue(this);
                    fieldFound = true;
                }
                else
                {
                    type = type.BaseType;
                }
            }
            return fieldFound;

        }

    }
}
