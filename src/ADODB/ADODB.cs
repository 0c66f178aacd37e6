/*
 * Declares .NET views of the ADO COM interfaces for connections, recordsets, fields and errors, so
 * managed code can open a connection, open a recordset on it, walk its rows, read field values and
 * save the recordset. Each interface carries its COM GUID and a TypeIdentifier, which makes it
 * type-equivalent to any other type declared with the same identity, so objects passed between
 * assemblies still match. Every member carries its DispId, and DispId 0 is the default member
 * named by DefaultMember. The interfaces inherit in chains, such as Recordset15 to Recordset20 to
 * Recordset21 to _Recordset, and each link redeclares Fields with new.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

#pragma warning disable 0108
namespace ADODB {

    /// <summary>
    /// Empty base interface shared by Connection15, Field20 and Recordset15; it declares no members
    /// of its own.
    /// </summary>
    [ComImport, Guid("00000534-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface _ADO {
    }

    /// <summary>
    /// Empty base of Fields; Count and the indexer are declared only on Fields.
    /// </summary>
    [ComImport, Guid("0000054D-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Fields20 {
    }

    /// <summary>
    /// ConnectionString is the default member at DispId 0; _Connection redeclares it with new and
    /// adds Open, Close and State.
    /// </summary>
    [ComImport, DefaultMember("ConnectionString"), Guid("00000515-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Connection15 : _ADO {
        [DispId(0)]
        string ConnectionString {
            // The getter returns a string marshaled from a COM BSTR, and the setter below passes
            // its value in as a BSTR.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }
    }

    /// <summary>
    /// Only Description is declared here; it is read-only and is the default member.
    /// </summary>
    [ComImport, DefaultMember("Description"), Guid("00000500-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Error {
        [DispId(0)]
        string Description {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Extends Field20 with Name and redeclares Value as dynamic, so a value read through Field is
    /// handled with dynamic binding in C#, while Field20.Value yields plain object.
    /// </summary>
    [ComImport, DefaultMember("Value"), Guid("00000569-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Field : Field20 {
        [DispId(1100)]
        string Name {
            [DispId(1100)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0)]
        new dynamic Value {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.Struct), In]
            set;
        }
    }

    /// <summary>
    /// Base of Field; here Value is typed object instead of dynamic.
    /// </summary>
    [ComImport, DefaultMember("Value"), Guid("0000054C-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Field20 : _ADO {
        [DispId(0)]
        object Value {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.Struct), In]
            set;
        }
    }

    [ComImport, Guid("00000564-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Fields : Fields20 {
        [DispId(1)]
        int Count {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
        /// <summary>
        /// The index travels as a VARIANT, so callers may pass either an int position or a string
        /// column name.
        /// </summary>
        [DispId(0)]
        Field this[
            [MarshalAs(UnmanagedType.Struct), In] object Index] {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

    }

    /// <summary>
    /// Cursor types for _Recordset.Open; adOpenUnspecified (-1) is that method's default argument.
    /// </summary>
    [Guid("0000051B-0000-0010-8000-00AA006D2EA4"), TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.CursorTypeEnum")]
    public enum CursorTypeEnum {

        adOpenUnspecified = -1,
        adOpenForwardOnly = 0,
        adOpenKeyset = 1,
        adOpenDynamic = 2,
        adOpenStatic = 3,
    }

    /// <summary>
    /// No member equals 0, so default(LockTypeEnum) has no name; _Recordset.Open defaults to
    /// adLockUnspecified (-1).
    /// </summary>
    [Guid("0000051D-0000-0010-8000-00AA006D2EA4"), TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.LockTypeEnum")]
    public enum LockTypeEnum {

        adLockUnspecified = -1,
        adLockReadOnly = 1,
        adLockPessimistic = 2,
        adLockOptimistic = 3,
        adLockBatchOptimistic = 4,
    }

    /// <summary>
    /// Formats for _Recordset.Save; adPersistADTG is 0, so it is both the enum's default and Save's
    /// default argument.
    /// </summary>
    [Guid("00000548-0000-0010-8000-00AA006D2EA4"), TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.PersistFormatEnum")]
    public enum PersistFormatEnum {

        adPersistADTG = 0,
        adPersistXML = 1,
    }

    /// <summary>
    /// Head of the recordset chain; Fields is the default member at DispId 0.
    /// </summary>
    [ComImport, DefaultMember("Fields"), Guid("0000050E-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Recordset15 : _ADO {
        [DispId(0)]
        Fields Fields {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Redeclares Fields with new, so a lookup through this interface binds here rather than on
    /// Recordset15.
    /// </summary>
    [ComImport, DefaultMember("Fields"), Guid("0000054F-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Recordset20 : Recordset15 {
        [DispId(0)]
        new Fields Fields {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("00000555-0000-0010-8000-00AA006D2EA4"), DefaultMember("Fields"), TypeIdentifier]
    public interface Recordset21 : Recordset20 {
        [DispId(0)]
        new Fields Fields {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Adds Open, Close and State; a connection is opened before being passed as a recordset's
    /// ActiveConnection.
    /// </summary>
    [ComImport, Guid("00000550-0000-0010-8000-00AA006D2EA4"), DefaultMember("ConnectionString"), TypeIdentifier]
    public interface _Connection : Connection15 {
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Close();
        /// <summary>
        /// Every argument is optional: Open() with no arguments sends three empty strings and
        /// Options -1.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Open([MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue("")] string ConnectionString, [MarshalAs(UnmanagedType.BStr), In,
            Optional, DefaultParameterValue("")] string UserID,
            [MarshalAs(UnmanagedType.BStr), In, Optional, DefaultParameterValue("")] string Password,
            [In, Optional, DefaultParameterValue(-1)] int Options);
        [DispId(0)]
        new string ConnectionString {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }
        /// <summary>
        /// Integer state of the connection; its values come from ADO, not from an enum declared
        /// here.
        /// </summary>
        [DispId(18)]
        int State {
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }

    [ComImport, Guid("00000556-0000-0010-8000-00AA006D2EA4"), DefaultMember("Fields"), TypeIdentifier]
    public interface _Recordset : Recordset21 {
        [DispId(0)]
        new Fields Fields {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Becomes true once MoveNext passes the last record, or at once when the recordset is
        /// empty, so loops test it before reading Fields.
        /// </summary>
        [DispId(1006)]
        bool EOF {
            [DispId(1006)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
        /// <summary>
        /// Returned as long; with some cursor types ADO reports -1 instead of a count.
        /// </summary>
        [DispId(1010)]
        long RecordCount {
            [DispId(1010)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
        [DispId(1014)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Close();
        [DispId(1018)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MoveNext();
        [DispId(1020)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MoveFirst();
        /// <summary>
        /// Source and ActiveConnection are VARIANTs, so a SQL string and either a _Connection or a
        /// connection string can be passed; cursor, lock and options default to -1 values.
        /// </summary>
        [DispId(1022)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Open([MarshalAs(UnmanagedType.Struct), In, Optional] object Source,
            [MarshalAs(UnmanagedType.Struct), In, Optional] object ActiveConnection,
            [In] CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified,
            [In] LockTypeEnum LockType = LockTypeEnum.adLockUnspecified,
            [In] int Options = -1);

        [DispId(1054)]
        int State {
            [DispId(1054)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
        /// <summary>
        /// Destination defaults to null and the format to ADTG; pass adPersistXML to save as XML.
        /// </summary>
        [DispId(1057)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Save([MarshalAs(UnmanagedType.Struct), In, Optional, DefaultParameterValue(null)] object Destination, [In] PersistFormatEnum PersistFormat = PersistFormatEnum.adPersistADTG);
    }
}
