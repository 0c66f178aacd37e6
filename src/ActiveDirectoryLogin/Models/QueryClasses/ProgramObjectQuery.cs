/*
 * Narrows the navigation tree object search to program-related object types, optionally tied to
 * one BACnet device. BuildObjectPredicate ORs one ObjectType test per type from each specifier in
 * ObjectTypesJSON. GetObjectTypes drops RCX_RUNTIME from the base list, and SetDefaultObjectSearch
 * supplies ten default category names.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using RCWebViewDBLibrary.Models;
using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.QueryClasses
{
    public class ProgramObjectQuery : NavTreeObjects
    {
        private int? deviceNumber;

        public ProgramObjectQuery(int start, int end, int siteId, int? deviceNumber)
            : base(start, end, siteId)
        {
            this.deviceNumber = deviceNumber;
        }

        /// <summary>
        /// body arrives by ref and may already hold a test; each new test is ORed onto it.
        /// </summary>
        protected override void BuildObjectPredicate(ParameterExpression param, bool bacnetOnly, ref Expression body)
        {
            MemberExpression prop = Expression.Property(param, "ObjectType");

            foreach (JToken token in ObjectTypesJSON)
            {
                string objSpecifier = (string)token;

                foreach (int type in GetObjectTypes(objSpecifier, bacnetOnly))
                {
                    // Typed int? so that Expression.Equal can compare it with the property.
                    ConstantExpression constType = Expression.Constant(type, typeof(int?));

                    BinaryExpression addToBody = Expression.Equal(prop, constType);

                    switch (type)
                    {
                        case (int)OBJECT_TYPE.PROGRAM_CODE:
                        case 15:
                        case (int)OBJECT_TYPE.TL_SINGLE:
                        case (int)OBJECT_TYPE.TL_MULTIPLE:
                            // Example: with deviceNumber 1200 a program type becomes (ObjectType
                            // == PROGRAM_CODE && BACnetDeviceNumber == 1200). Other types stay
                            // plain ObjectType tests, and with null no device test is added.
                            if (this.deviceNumber != null)
                            {
                                MemberExpression deviceNumber = Expression.Property(param, "BACnetDeviceNumber");

                                ConstantExpression constDeviceNumber =
                                    Expression.Constant(this.deviceNumber, typeof(int?));

                                addToBody = Expression.AndAlso(addToBody, Expression.Equal(deviceNumber, constDeviceNumber));
                            }

                            break;
                    }

                    if (body == null)
                    {
                        body = addToBody;
                    }

                    else
                    {
                        body = Expression.OrElse(body, addToBody);
                    }
                }
            }
        }

        protected override int[] GetObjectTypes(string objSecifier, bool bacnetOnly)
        {
            var ret = base.GetObjectTypes(objSecifier, bacnetOnly).ToList();

            // List.Remove drops only the first occurrence.
            ret.Remove((int)OBJECT_TYPE.RCX_RUNTIME);

            return ret.ToArray();
        }

        protected override void SetDefaultObjectSearch()
        {            
            ObjectTypesJSON.Add("Inputs");
            ObjectTypesJSON.Add("Outputs");
            ObjectTypesJSON.Add("Variables");
            ObjectTypesJSON.Add("Loops");
            ObjectTypesJSON.Add("Schedules");
            ObjectTypesJSON.Add("Calendars");
            ObjectTypesJSON.Add("Trend Logs");
            ObjectTypesJSON.Add("Runtime Logs");
            ObjectTypesJSON.Add("Arrays");
            ObjectTypesJSON.Add("Programs");
        }
    }
}
