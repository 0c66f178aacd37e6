// Part of the stand-in for Microsoft ADO's COM classes (ADODB, msado15.dll); see Connection.cs.
// ADO's XML persistence format (Recordset.Save with adPersistXML, read back by Recordset.Open from
// a Stream): an <xml> document with the XML-Data schema of the row (s:Schema, one s:AttributeType
// per field with its s:datatype) and the rows as z:row elements in rs:data, one attribute per
// non-NULL value. A field whose name is not an XML name, or repeats an earlier one, is written as
// c<ordinal> with its name in rs:name, as ADO does. Only what the code's round trip needs is
// written: names, order, nullability and the data types of the values.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace ADODB
{
    /// <summary>
    /// Writes and reads rowsets in ADO's XML persistence format.
    /// </summary>
    internal static class RowsetXml
    {
        private const string SchemaNamespace = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";

        private const string DataTypeNamespace = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";

        private const string RowsetNamespace = "urn:schemas-microsoft-com:rowset";

        private const string RowNamespace = "#RowsetSchema";

        private const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF";

        /// <summary>
        /// The rowset in ADO's XML persistence format.
        /// </summary>
        public static string Write(Rowset rowset)
        {
            var attributes = new string[rowset.Names.Count];
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < attributes.Length; i++)
            {
                string name = rowset.Names[i];
                attributes[i] = IsXmlName(name) && used.Add(name) ? name : "c" + i.ToString(CultureInfo.InvariantCulture);
                used.Add(attributes[i]);
            }

            var text = new StringBuilder();
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement("xml");
                writer.WriteAttributeString("xmlns", "s", null, SchemaNamespace);
                writer.WriteAttributeString("xmlns", "dt", null, DataTypeNamespace);
                writer.WriteAttributeString("xmlns", "rs", null, RowsetNamespace);
                writer.WriteAttributeString("xmlns", "z", null, RowNamespace);

                writer.WriteStartElement("s", "Schema", SchemaNamespace);
                writer.WriteAttributeString("id", "RowsetSchema");
                writer.WriteStartElement("s", "ElementType", SchemaNamespace);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                for (int i = 0; i < attributes.Length; i++)
                {
                    writer.WriteStartElement("s", "AttributeType", SchemaNamespace);
                    writer.WriteAttributeString("name", attributes[i]);
                    if (attributes[i] != rowset.Names[i])
                    {
                        writer.WriteAttributeString("rs", "name", RowsetNamespace, rowset.Names[i]);
                    }

                    writer.WriteAttributeString("rs", "number", RowsetNamespace, (i + 1).ToString(CultureInfo.InvariantCulture));
                    // Every field is marked rs:nullable="true" whatever it holds, and s:datatype
                    // gets no dt:maxLength or rs:maybenull. ADO writes rs:nullable only for a
                    // field that allows NULL, and also gives the field's length and nullability on
                    // s:datatype.
                    writer.WriteAttributeString("rs", "nullable", RowsetNamespace, "true");
                    writer.WriteStartElement("s", "datatype", SchemaNamespace);
                    WriteDataType(writer, rowset.Types[i]);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("s", "extends", SchemaNamespace);
                writer.WriteAttributeString("type", "rs:rowbase");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("rs", "data", RowsetNamespace);
                foreach (object[] row in rowset.Rows)
                {
                    writer.WriteStartElement("z", "row", RowNamespace);
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        if (row[i] != DBNull.Value && row[i] != null)
                        {
                            writer.WriteAttributeString(attributes[i], Format(row[i], rowset.Types[i]));
                        }
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            return text.ToString();
        }

        /// <summary>
        /// Reads a rowset written in ADO's XML persistence format.
        /// </summary>
        public static Rowset Read(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("s", SchemaNamespace);
            namespaces.AddNamespace("dt", DataTypeNamespace);
            namespaces.AddNamespace("rs", RowsetNamespace);
            namespaces.AddNamespace("z", RowNamespace);

            var rowset = new Rowset();
            var attributes = new List<string>();
            foreach (XmlElement field in document.SelectNodes("/xml/s:Schema/s:ElementType[@name='row']/s:AttributeType", namespaces))
            {
                string attribute = field.GetAttribute("name");
                string name = field.GetAttribute("name", RowsetNamespace);
                var dataType = (XmlElement)field.SelectSingleNode("s:datatype", namespaces);
                attributes.Add(attribute);
                rowset.Names.Add(string.IsNullOrEmpty(name) ? attribute : name);
                rowset.Types.Add(ReadDataType(dataType));
            }

            foreach (XmlElement element in document.SelectNodes("/xml/rs:data/z:row", namespaces))
            {
                var row = new object[attributes.Count];
                for (int i = 0; i < attributes.Count; i++)
                {
                    XmlAttribute value = element.Attributes[attributes[i]];
                    row[i] = value == null ? DBNull.Value : Parse(value.Value, rowset.Types[i]);
                }

                rowset.Rows.Add(row);
            }

            return rowset;
        }

        private static bool IsXmlName(string name)
        {
            try
            {
                return name.Length > 0 && XmlConvert.VerifyNCName(name) == name;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private static void WriteDataType(XmlWriter writer, DataTypeEnum type)
        {
            string name;
            string dbType = null;
            switch (type)
            {
                case DataTypeEnum.adSmallInt:
                    name = "i2";
                    break;
                case DataTypeEnum.adInteger:
                    name = "int";
                    break;
                case DataTypeEnum.adBigInt:
                    name = "i8";
                    break;
                case DataTypeEnum.adUnsignedTinyInt:
                    name = "ui1";
                    break;
                case DataTypeEnum.adSingle:
                    name = "r4";
                    break;
                case DataTypeEnum.adDouble:
                    name = "float";
                    break;
                case DataTypeEnum.adNumeric:
                    name = "number";
                    dbType = "numeric";
                    break;
                case DataTypeEnum.adBoolean:
                    name = "boolean";
                    break;
                case DataTypeEnum.adDBTimeStamp:
                    name = "dateTime";
                    dbType = "timestamp";
                    break;
                case DataTypeEnum.adVarBinary:
                    name = "bin.hex";
                    break;
                default:
                    name = "string";
                    break;
            }

            writer.WriteAttributeString("dt", "type", DataTypeNamespace, name);
            if (dbType != null)
            {
                writer.WriteAttributeString("rs", "dbtype", RowsetNamespace, dbType);
            }
        }

        private static DataTypeEnum ReadDataType(XmlElement dataType)
        {
            string name = dataType == null ? string.Empty : dataType.GetAttribute("type", DataTypeNamespace);
            switch (name)
            {
                case "i2":
                    return DataTypeEnum.adSmallInt;
                case "int":
                case "i4":
                    return DataTypeEnum.adInteger;
                case "i8":
                    return DataTypeEnum.adBigInt;
                case "ui1":
                    return DataTypeEnum.adUnsignedTinyInt;
                case "r4":
                    return DataTypeEnum.adSingle;
                case "float":
                case "r8":
                    return DataTypeEnum.adDouble;
                case "number":
                    return DataTypeEnum.adNumeric;
                case "boolean":
                    return DataTypeEnum.adBoolean;
                case "dateTime":
                    return DataTypeEnum.adDBTimeStamp;
                case "bin.hex":
                    return DataTypeEnum.adVarBinary;
                default:
                    // A dt:type not listed above, such as i1, ui2, ui4, uuid or dateTime.tz, is
                    // read back as a string, where ADO reads each as its own type. This stub reads
                    // only dt:type and ignores rs:dbtype and dt:maxLength, which ADO also uses to
                    // set the field's type and size.
                    return DataTypeEnum.adVarWChar;
            }
        }

        private static string Format(object value, DataTypeEnum type)
        {
            switch (type)
            {
                case DataTypeEnum.adDBTimeStamp:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                case DataTypeEnum.adBoolean:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "True" : "False";
                case DataTypeEnum.adDouble:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                case DataTypeEnum.adSingle:
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                case DataTypeEnum.adVarBinary:
                    return BitConverter.ToString((byte[])value).Replace("-", string.Empty);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object Parse(string text, DataTypeEnum type)
        {
            switch (type)
            {
                case DataTypeEnum.adSmallInt:
                    return short.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adInteger:
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adBigInt:
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adUnsignedTinyInt:
                    return byte.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adSingle:
                    return float.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adDouble:
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case DataTypeEnum.adNumeric:
                    return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case DataTypeEnum.adBoolean:
                    return text == "1" || string.Equals(text, "True", StringComparison.OrdinalIgnoreCase);
                case DataTypeEnum.adDBTimeStamp:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
                case DataTypeEnum.adVarBinary:
                    var bytes = new byte[text.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = byte.Parse(text.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    }

                    return bytes;
                default:
                    return text;
            }
        }
    }
}
