/*
 * Maps a TypeCode to the matching CLR type. Each primitive code, DateTime, Decimal, DBNull and
 * String returns its own type. Object returns only typeof(object), and Empty or any undefined
 * value returns null, so callers must handle a null result.
 */
using System;

namespace Kingdee.BOS.ServiceInterface
{
    public static class TypeCodeExt
    {
        /// <summary>
        /// 类型代码转换类型
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static Type ToType(this TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean:
                    return typeof(bool);
                case TypeCode.Byte:
                    return typeof(byte);
                case TypeCode.Char:
                    return typeof(char);
                case TypeCode.DateTime:
                    return typeof(DateTime);
                case TypeCode.DBNull:
                    return typeof(DBNull);
                case TypeCode.Decimal:
                    return typeof(Decimal);
                case TypeCode.Double:
                    return typeof(double);
                // Empty means no type, so null is returned rather than a type.
                case TypeCode.Empty:
                    return null;
                case TypeCode.Int16:
                    return typeof(short);
                case TypeCode.Int32:
                    return typeof(int);
                case TypeCode.Int64:
                    return typeof(long);
                // Object covers every non-primitive type, so only the common base type object can
                // be returned.
                case TypeCode.Object:
                    return typeof(object);
                case TypeCode.SByte:
                    return typeof(sbyte);
                case TypeCode.Single:
                    return typeof(float);
                case TypeCode.String:
                    return typeof(string);
                case TypeCode.UInt16:
                    return typeof(ushort);
                case TypeCode.UInt32:
                    return typeof(uint);
                case TypeCode.UInt64:
                    return typeof(ulong);
                // A value outside the enum, such as (TypeCode)99, also yields null.
                default:
                    return null;
            }
        }
    }
}
