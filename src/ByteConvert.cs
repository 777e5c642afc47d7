/*
 * Converts values to and from byte arrays for a binary message format, with JSON-to-struct helpers
 * alongside. The integer converters follow the static IsLittleEndian flag, and the reading side
 * returns 0 when too few bytes remain. Struct serialization walks public fields in the order
 * GetFields returns them. Primitives, fixed-width strings, arrays and nested value types are
 * appended in that order, or read back in it. Reading shares the static cursor mIndex:
 * PrimitiveValue advances it, and nested struct and array reads continue from it. The JSON path
 * first rewrites the text so keys are quoted, then fills fields by position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

/// <summary>
/// 各种字节转换
/// </summary>
public class ByteConvert
{
    /// <summary>
    /// With an empty replacement string, characters that cannot be encoded and bytes that cannot be
    /// decoded are dropped rather than replaced or raising an exception.
    /// </summary>
    private static EncoderReplacementFallback enrf = new EncoderReplacementFallback(string.Empty);
    private static DecoderReplacementFallback derf = new DecoderReplacementFallback(string.Empty);
    /// <summary>
    /// 是否低字节序：默认是
    /// </summary>
    public static bool IsLittleEndian = true;
    /// <summary>
    /// Read position shared by both BytesToStruct overloads and PrimitiveValue; each primitive read
    /// moves it forward by that primitive's size.
    /// </summary>
    private static int mIndex = 0;

    #region 基础数据类型与字节数组转换
    #region Int16/UInt16
    /// <summary>
    /// 将short类型转成字节数组
    /// </summary>
    public static byte[] Int16ToBytes(short r)
    {
        // The cast keeps the bit pattern, so -2 (0xFFFE) is written as FE FF in little-endian
        // order.
        return UInt16ToBytes((ushort)r);
    }

    /// <summary>
    /// 将ushort类型转成字节数组
    /// </summary>
    public static byte[] UInt16ToBytes(ushort r)
    {
        // Example: 0x1234 gives {0x34, 0x12} when little-endian and {0x12, 0x34} otherwise.
        byte[] byts = new byte[2];
        if (IsLittleEndian)
        {
            byts[0] = (byte)r;
            byts[1] = (byte)(r >> 8);
        }
        else
        {
            byts[0] = (byte)(r >> 8);
            byts[1] = (byte)r;
        }
        return byts;
    }
    #endregion

    #region Int32/UInt32
    /// <summary>
    /// 将int32转成字节数组
    /// </summary>
    public static byte[] Int32ToBytes(int r)
    {
        return UInt32ToBytes((uint)r);
    }

    /// <summary>
    /// 将uint32转成字节数组
    /// </summary>
    public static byte[] UInt32ToBytes(uint r)
    {
        byte[] byts = new byte[4];
        if (IsLittleEndian)
        {
            for (int i = 0; i < 4; i++)
            {
                // Byte i takes bits 8i to 8i+7, so 0x11223344 becomes 44 33 22 11.
                byts[i] = (byte)(r >> 8 * i);
            }
        }
        else
        {

            for (int i = 0; i < 4; i++)
            {
                // Reversed order puts the top byte first: 0x11223344 becomes 11 22 33 44.
                byts[i] = (byte)(r >> 8 * (3 - i));
            }
        }
        return byts;
    }
    #endregion

    #region Int64/UInt64
    /// <summary>
    /// 将int64转成字节数组 
    /// </summary>
    public static byte[] Int64ToBytes(long r)
    {
        return UInt64ToBytes((ulong)r);
    }

    /// <summary>
    /// 将uint64转成字节数组
    /// </summary>
    public static byte[] UInt64ToBytes(ulong r)
    {
        // Same scheme as UInt32ToBytes, widened to eight bytes.
        byte[] byts = new byte[8];
        if (IsLittleEndian)
        {
            for (int i = 0; i < 8; i++)
            {
                byts[i] = (byte)(r >> 8 * i);
            }
        }
        else
        {
            for (int i = 0; i < 8; i++)
            {
                byts[i] = (byte)(r >> 8 * (7 - i));
            }
        }
        return byts;
    }
    #endregion

    #region 字节数组转基础数据类型
    /// <summary>
    /// 将字节数组转成int16
    /// </summary>
    public static Int16 BytesToInt16(byte[] bytes, int index)
    {
        // Needs two bytes starting at index; when fewer remain, 0 is returned, and a caller cannot
        // tell this from a stored zero.
        if (index + 1 >= bytes.Length)
            return 0;
        if (IsLittleEndian)
        {
            // Example: {0x34, 0x12} at index 0 gives 0x1234.
            return (short)(bytes[index] | (bytes[index + 1] << 8));
        }
        else
        {
            return (short)(bytes[index] << 8 | bytes[index + 1]);
        }
    }

    /// <summary>
    /// 将字节数组转成uint16
    /// </summary>
    public static UInt16 BytesToUInt16(Byte[] bytes, int index)
    {
        // Reinterprets the bits, so bytes that read as -1 give 65535.
        return (UInt16)BytesToInt16(bytes, index);
    }

    /// <summary>
    /// 将字节数组转成int32
    /// </summary>
    public static int BytesToInt32(byte[] bytes, int index)
    {
        // Needs four bytes from index onward, otherwise returns 0.
        if (index + 3 >= bytes.Length)
        {
            return 0;
        }
        if (IsLittleEndian)
        {
            // The top byte shifted by 24 can set the sign bit, so bytes FF FF FF FF read as -1.
            return bytes[index] | bytes[index + 1] << 8 | bytes[index + 2] << 16 | bytes[index + 3] << 24;
        }
        else
        {
            return bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3];
        }
    }

    /// <summary>
    /// 将字节数组转成uint32
    /// </summary>
    public static UInt32 BytesToUInt32(byte[] bytes, int index)
    {
        return (UInt32)BytesToInt32(bytes, index);
    }

    /// <summary>
    /// 将字节数组转成int64
    /// </summary>
    public static Int64 BytesToInt64(byte[] bytes, int index)
    {
        if (index + 7 >= bytes.Length)
        {
            return 0;
        }
        if (IsLittleEndian)
        {
            // Each four-byte half is built as a uint before widening, so the low half's top bit is
            // zero-extended instead of sign-extended into the upper 32 bits.
            return (long)((uint)(bytes[index] | bytes[index + 1] << 8 | bytes[index + 2] << 16 | bytes[index + 3] << 24) | (ulong)(uint)(bytes[index + 4] | bytes[index + 5] << 8 | bytes[index + 6] << 16 | bytes[index + 7] << 24) << 32);
        }
        else
        {
            // Big-endian mirror: the first four bytes form the high half.
            return (long)((ulong)(uint)(bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3]) << 32 | (uint)(bytes[index + 4] << 24 | bytes[index + 5] << 16 | bytes[index + 6] << 8 | bytes[index + 7]));
        }
    }

    /// <summary>
    /// 将字节数组转成uint64
    /// </summary>
    public static UInt64 BytesToUInt64(byte[] bytes, int index)
    {
        return (UInt64)BytesToInt64(bytes, index);
    }
    #endregion
    #endregion

    #region 字符串与字节数组转换
    /// <summary>
    /// 将字符串转换成GB2312编码的字节数组
    /// </summary>
    public static byte[] StrToBytesGB2312(string s)
    {
        // The named encoding must be available on the running platform; Encoding.GetEncoding
        // throws when it is not.
        return Encoding.GetEncoding("GB2312", enrf, derf).GetBytes(s);
    }

    /// <summary>
    /// 得到字符串GB2312编码的字节数量
    /// </summary>
    public static int StrSizeGB2312(string s)
    {
        // Byte length of the GB2312 encoding; JsonToBytes uses it to fill the length fields.
        return Encoding.GetEncoding("GB2312", enrf, derf).GetByteCount(s);
    }

    /// <summary>
    /// 将GB2312编码的字节数组转换成字符串
    /// </summary>
    public static string BytesToStrGB2312(byte[] bt, int index, int count)
    {
        // Counts bytes up to the first zero or up to count, so a NUL-padded fixed-width field
        // decodes without trailing zeros. Example: count 8 with bytes 41 42 00 ... gives size 2.
        int size = 0;
        for (int i = 0; i < count; i++)
        {
            if (bt[i + index] != 0)
            {
                size++;
                continue;
            }
            break;
        }
        return Encoding.GetEncoding("GB2312", enrf, derf).GetString(bt, index, size);
    }

    /// <summary>
    /// 将字符串转换成UTF8编码的字节数组
    /// </summary>
    public static byte[] StrToBytesUTF8(string s)
    {
        return Encoding.UTF8.GetBytes(s);
    }

    /// <summary>
    /// 将UTF8编码的字节数组转换成字符串
    /// </summary>
    public static string BytesToStrUTF8(byte[] bt, int index, int count)
    {
        // Unlike the GB2312 reader, all count bytes are decoded, zeros included.
        return Encoding.UTF8.GetString(bt, index, count);
    }
    #endregion

    #region 自定义结构体与字节数组转换(将结构体对象按字段顺序转成字节数组同时反向转换)
    /// <summary>
    /// Fills an existing object from bytes starting at index. A string or array field takes its
    /// length from the field directly after it. That field must be a short whose name starts with
    /// "stringLen" or "arrayLen", and its value is read from obj, not from bytes. The length field
    /// is then skipped, so no bytes are read into it.
    /// </summary>
    public static object BytesToStruct(object obj, byte[] bytes, int index)
    {
        // Nested calls pass the current mIndex back in, so this reset continues reading where the
        // outer call stopped.
        ByteConvert.mIndex = index;
        FieldInfo[] fs = obj.GetType().GetFields();
        int len = fs.Length;
        for (int i = 0; i < len; i++)
        {
            FieldInfo f = fs[i];
            Type type = f.FieldType;

            if (type.IsPrimitive)
            {
                // PrimitiveValue handles only the eight integer types; for any other primitive it
                // returns null and does not move the cursor.
                f.SetValue(obj, PrimitiveValue(type, bytes));
            }
            else if (type == typeof(string))
            {
                if (i + 1 < len)
                {
                    FieldInfo f1 = fs[i + 1];
                    if (f1.FieldType == typeof(short) && f1.Name.StartsWith("stringLen"))
                    {
                        // The length is the value already set on obj, so the caller must fill the
                        // stringLen field before the call.
                        short str_len = (short)f1.GetValue(obj);
                        // Decoding stops at the first zero, but the cursor still advances by the
                        // full str_len.
                        f.SetValue(obj, ByteConvert.BytesToStrGB2312(bytes, ByteConvert.mIndex, str_len));
                        ByteConvert.mIndex += str_len;
                        // Skips the length field so the next loop pass does not treat it as data.
                        i++;
                    }
                    else
                    {
                        throw new Exception("Try to get string length,but the length not set!");
                    }
                }
                else
                {
                    throw new Exception("Try to get string length,but the length not set!");
                }
            }
            else if (type.IsArray)
            {
                // When the next field is not a short named arrayLen..., the array field is left
                // unchanged and no bytes are consumed.
                if (i + 1 < len)
                {
                    FieldInfo f1 = fs[i + 1];
                    if (f1.FieldType == typeof(short) && f1.Name.StartsWith("arrayLen"))
                    {
                        short arr_len = (short)f1.GetValue(obj);
                        // The element type comes from the type name: "System.Int32[]" becomes
                        // "System.Int32", which is resolved with Type.GetType.
                        string sub_type_name = type.ToString().Replace("[]", string.Empty);
                        Type sub_type = Type.GetType(sub_type_name);
                        Array arr = Array.CreateInstance(sub_type, arr_len);
                        if (sub_type.IsPrimitive)
                        {
                            for (int j = 0; j < arr_len; j++)
                            {
                                arr.SetValue(PrimitiveValue(sub_type, bytes), j);
                            }
                        }
                        else if (sub_type.IsValueType && !sub_type.IsPrimitive && !sub_type.IsEnum)
                        {
                            for (int j = 0; j < arr_len; j++)
                            {
                                // Each element is a fresh boxed default instance that the
                                // recursive call fills from the current cursor.
                                object element = Activator.CreateInstance(sub_type);
                                arr.SetValue(BytesToStruct(element, bytes, ByteConvert.mIndex), j);
                            }
                        }
                        else
                        {
                            throw new Exception("the type \"" + type + "\" of array doesn't support");
                        }
                        f.SetValue(obj, arr);
                        i++;
                    }
                }
                else
                {
                    throw new Exception("Try to get array length,but the length not set!");
                }
            }
            else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
            {
                // GetValue returns a boxed copy of the nested struct; the recursive call fills
                // that box, and SetValue writes it back.
                f.SetValue(obj, BytesToStruct(f.GetValue(obj), bytes, ByteConvert.mIndex));
            }
            else
            {
                throw new Exception("the type \"" + type + "\" of field doesn't support");
            }
        }
        return obj;
    }

    /// <summary>
    /// Creates a new T instead of filling an existing object.
    /// </summary>
    public static T BytesToStruct<T>(byte[] bytes, int index)
    {
        return (T)BytesToStruct(typeof(T), bytes, index);
    }

    /// <summary>
    /// Type-driven reader: builds an instance of type and takes string widths and array shapes from
    /// each field's FieldAttribute, not from neighbouring length fields.
    /// </summary>
    public static object BytesToStruct(Type type, byte[] bytes, int index)
    {
        mIndex = index;
        object obj = Activator.CreateInstance(type);
        FieldInfo[] fs = type.GetFields();
        foreach (FieldInfo f in fs)
        {
            // When the cursor reaches the end of the data, the remaining fields keep their default
            // values.
            if (mIndex >= bytes.Length)
                break;
            Type field_type = f.FieldType;
            if (field_type.IsPrimitive)
            {
                f.SetValue(obj, PrimitiveValue(field_type, bytes));
            }
            else if (field_type == typeof(string))
            {
                object[] attrs = f.GetCustomAttributes(typeof(FieldAttribute), false);
                if (attrs == null || attrs.Length == 0)
                {
                    throw new Exception("the string need FieldAttribute");
                }
                FieldAttribute attr = attrs[0] as FieldAttribute;
                // Strings occupy a fixed width: StringSize when positive, otherwise 1024 bytes.
                int str_len = attr.StringSize > 0 ? attr.StringSize : 1024;
                int size = 0;
                // Scans for the first zero inside the fixed width so the padding is not decoded.
                for (int i = 0; i < str_len; i++)
                {
                    if (bytes[i + mIndex] != 0)
                    {
                        size++;
                        continue;
                    }
                    break;
                }
                string s = Encoding.GetEncoding(attr.EncodingType, enrf, derf).GetString(bytes, mIndex, size);
                f.SetValue(obj, s);
                // Moves past the whole width, not just the decoded bytes. Example: StringSize 16
                // holding "abc" decodes 3 bytes, and the next field starts 16 bytes later.
                mIndex += str_len;
            }
            else if (field_type.IsArray)
            {
                object[] attrs = f.GetCustomAttributes(typeof(FieldAttribute), false);
                if (attrs == null || attrs.Length == 0)
                {
                    throw new Exception("the array need FieldAttribute");
                }
                FieldAttribute attr = attrs[0] as FieldAttribute;
                // The element type comes from the attribute, not from the field's declared array
                // type.
                Type arr_sub_type = attr.ArraySubType;
                int[] dims = attr.ArraySize;
                // ArraySize lists the dimensions; {2, 3} creates a 2x3 array whose Length is 6.
                Array arr = Array.CreateInstance(arr_sub_type, dims);
                
                int len = dims.Length;
                // Multi-dimensional index, advanced row-major like an odometer.
                int[] indices = new int[len];
                int arr_len = arr.Length;


                if (arr_sub_type.IsPrimitive)
                {
                    for (int i = 0; i < arr_len; i++)
                    {
                        arr.SetValue(PrimitiveValue(arr_sub_type, bytes), indices);
                        // Bumps the last index, then carries leftward whenever an index reaches
                        // its dimension. For {2, 3}: [0,2] becomes [0,3], then [1,0]. After the
                        // last element the indices overflow to [2,0], which is never used.
                        indices[len - 1] += 1;

                        for (int j = len - 1; j > 0; j--)
                        {
                            if (indices[j] >= dims[j])
                            {
                                indices[j] = 0;
                                indices[j - 1] += 1;
                            }
                            else
                            {
                                break;
                            }
                        }

                    }
                }
                else if (arr_sub_type.IsValueType && !arr_sub_type.IsPrimitive && !arr_sub_type.IsEnum)
                {
                    for (int i = 0; i < arr_len; i++)
                    {
                        // Each struct element is read by the recursive call, which restarts at the
                        // current cursor and leaves it after the element.
                        arr.SetValue(BytesToStruct(arr_sub_type, bytes, mIndex), indices);
                        indices[len - 1] += 1;

                        for (int j = len - 1; j > 0; j--)
                        {
                            if (indices[j] >= dims[j])
                            {
                                indices[j] = 0;
                                indices[j - 1] += 1;
                            }
                            else
                            {
                                break;
                            }
                        }

                    }
                }
                else
                {
                    throw new Exception("the type \"" + field_type + "\" of array doesn't support");
                }

                f.SetValue(obj, arr);
            }
            else if (field_type.IsValueType && !field_type.IsPrimitive && !field_type.IsEnum)
            {
                // A nested struct continues from the current cursor.
                f.SetValue(obj, BytesToStruct(field_type, bytes, mIndex));
            }
            else
            {
                throw new Exception("the type \"" + field_type + "\" of filed doesn't support");
            }
        }
        return obj;
    }

    /// <summary>
    /// Serializes obj using its runtime type. When hasPackLength is set, the first two bytes are
    /// overwritten with the total length.
    /// </summary>
    public static byte[] StructToBytes(object obj, bool hasPackLength)
    {
        return StructToBytes(obj.GetType(), obj, hasPackLength);
    }

    public static byte[] StructToBytes(Type type, object obj, bool hasPackLength)
    {
        // Starts as null; PieceArray skips null parts, so the first piece is simply copied. Each
        // field appends by building a new array.
        byte[] bytes = null;
        FieldInfo[] fs = type.GetFields();
        foreach (FieldInfo f in fs)
        {
            object val = f.GetValue(obj);
            Type t = f.FieldType;
            if (t.IsPrimitive)
            {
                // PrimitiveBytes returns null for primitives other than the eight integer types,
                // so such fields add no bytes.
                bytes = PieceArray<byte>(bytes, PrimitiveBytes(t, val));
            }
            else if (t == typeof(string))
            {
                object[] attrs = f.GetCustomAttributes(typeof(FieldAttribute), false);
                if (attrs == null || attrs.Length == 0)
                {
                    throw new Exception("the string need FieldAttribute");
                }
                FieldAttribute attr = attrs[0] as FieldAttribute;
                // The encoding comes from the field's FieldAttribute, as in the type-driven
                // reader.
                byte[] str = Encoding.GetEncoding(attr.EncodingType, enrf, derf).GetBytes((string)val);
                if (attr.StringSize > 0)
                {
                    // Array.Resize truncates or zero-pads to the fixed width. Example: a 5-byte
                    // string with StringSize 16 gets 11 zero bytes, which the reader trims at the
                    // first zero. When StringSize is 0 or less, the encoded bytes are written at
                    // their own length.
                    Array.Resize<byte>(ref str, attr.StringSize);
                }
                bytes = PieceArray<byte>(bytes, str);
            }
            else if (t.IsArray)
            {
                object[] attrs = f.GetCustomAttributes(typeof(FieldAttribute), false);
                if (attrs == null || attrs.Length == 0)
                {
                    throw new Exception("the array need FieldAttribute");
                }
                FieldAttribute attr = attrs[0] as FieldAttribute;
                Array arr = (Array)val;
                // The element count comes from the actual array, but the carry uses
                // attr.ArraySize, so the array's shape has to match ArraySize.
                int len = arr.Length;
                int rank = arr.Rank;
                Type sub_type = attr.ArraySubType;
                int[] dims = attr.ArraySize;
                int[] indices = new int[rank];
                if (sub_type.IsPrimitive)
                {
                    for (int i = 0; i < len; i++)
                    {
                        // Elements are written in the same row-major order the type-driven reader
                        // uses.
                        bytes = PieceArray<byte>(bytes, PrimitiveBytes(sub_type, arr.GetValue(indices)));
                        indices[rank - 1] += 1;

                        for (int j = rank - 1; j > 0; j--)
                        {
                            if (indices[j] >= dims[j])
                            {
                                indices[j] = 0;
                                indices[j - 1] += 1;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                else if (sub_type.IsValueType && !sub_type.IsPrimitive && !sub_type.IsEnum)
                {
                    for (int i = 0; i < len; i++)
                    {
                        // Nested elements are written without a pack length; only the outermost
                        // call may carry one.
                        bytes = PieceArray<byte>(bytes, StructToBytes(sub_type, arr.GetValue(indices), false));
                        indices[rank - 1] += 1;

                        for (int j = rank - 1; j > 0; j--)
                        {
                            if (indices[j] >= dims[j])
                            {
                                indices[j] = 0;
                                indices[j - 1] += 1;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("the type \"" + t + "\" of array doesn't support");
                }
            }
            else
            {
                // Nested value-type fields are serialized recursively, also without a pack length.
                if (t.IsValueType && !t.IsPrimitive && !t.IsEnum)
                    bytes = PieceArray<byte>(bytes, StructToBytes(t, val, false));
                else
                    throw new Exception("the type \"" + t + "\" of field doesn't support");
            }
        }
        // Requires at least two bytes of output, and those bytes should be a field reserved for
        // the length. Example: 40 bytes in total, little-endian, sets bytes[0] = 0x28 and bytes[1]
        // = 0. The cast to short wraps above 32767 bytes.
        if (hasPackLength)
        {
            byte[] len = Int16ToBytes((short)bytes.Length);
            bytes[0] = len[0];
            bytes[1] = len[1];
        }
        return bytes;
    }
    #endregion

    /// <summary>
    /// Reads one integer primitive at mIndex and advances by its size. Multi-byte reads past the
    /// end yield 0 yet still advance; single-byte reads index the array directly.
    /// </summary>
    private static object PrimitiveValue(Type type, byte[] bytes)
    {
        object o = null;
        if (type == typeof(byte))
        {
            o = bytes[ByteConvert.mIndex];
            ByteConvert.mIndex++;
        }
        else if (type == typeof(sbyte))
        {
            o = (sbyte)(bytes[ByteConvert.mIndex]);
            ByteConvert.mIndex++;
        }
        else if (type == typeof(short))
        {
            o = BytesToInt16(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 2;
        }
        else if (type == typeof(ushort))
        {
            o = BytesToUInt16(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 2;
        }
        else if (type == typeof(int))
        {
            o = BytesToInt32(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 4;
        }
        else if (type == typeof(uint))
        {
            o = BytesToUInt32(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 4;
        }
        else if (type == typeof(long))
        {
            o = BytesToInt64(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 8;
        }
        else if (type == typeof(ulong))
        {
            o = BytesToUInt64(bytes, ByteConvert.mIndex);
            ByteConvert.mIndex += 8;
        }
        return o;
    }

    /// <summary>
    /// Inverse of PrimitiveValue, built on the *ToBytes methods, so it follows IsLittleEndian too.
    /// </summary>
    private static byte[] PrimitiveBytes(Type type, object value)
    {
        byte[] bytes = null;
        if (type == typeof(byte) || type == typeof(sbyte))
        {
            bytes = new byte[1];
            // The sbyte-to-byte cast keeps the bits: -1 is written as 0xFF.
            bytes[0] = type == typeof(byte) ? (byte)value : (byte)(sbyte)value;
        }
        else if (type == typeof(short) || type == typeof(ushort))
        {
            // The casts keep the bit pattern, so a negative short is written as its two's complement.
            bytes = type == typeof(short) ? Int16ToBytes((short)value) : UInt16ToBytes((ushort)value);
        }
        else if (type == typeof(int) || type == typeof(uint))
        {
            // Same bit-preserving routing for 32-bit values.
            bytes = type == typeof(int) ? Int32ToBytes((int)value) : UInt32ToBytes((uint)value);
        }
        else if (type == typeof(long) || type == typeof(ulong))
        {
            // Same bit-preserving routing for 64-bit values.
            bytes = type == typeof(long) ? Int64ToBytes((long)value) : UInt64ToBytes((ulong)value);
        }
        return bytes;
    }

    #region Json相关
    /// <summary>
    /// Builds a packet: a command header, a value, the GB2312 byte lengths of the function name and
    /// the JSON, then both strings joined. It is serialized with the pack length written into its
    /// first two bytes.
    /// </summary>
    public static byte[] JsonToBytes(string function, string json, ushort mainCmd = 210, ushort subCmd = 0, uint value = 0)
    {

        SC_JSONStruct cmd;
        cmd = new SC_JSONStruct();
        cmd.head.command.main = mainCmd;
        // With the default main command 210 and sub command 0, the sub command is taken from
        // Access.user.serverSN; otherwise subCmd is used as given.
        cmd.head.command.sub = (mainCmd == 210 && subCmd == 0) ? Access.user.serverSN : subCmd;
        cmd.value = value;
        // Byte counts, not character counts, so the receiver can split data into the function name
        // and the parameters.
        cmd.funcLen = (ushort)ByteConvert.StrSizeGB2312(function);
        cmd.paraLen = (ushort)ByteConvert.StrSizeGB2312(json);
        cmd.data = function + json;
        return ByteConvert.StructToBytes(typeof(SC_JSONStruct), cmd, true);
    }

    /// <summary>
    /// 将不合法的json字符串格式化成合法json对象（作为参数传递的json对象中的双引号为转义字符，合法的json对象）
    /// </summary>
    private static JSONObject ModifyJsonObject(string json)
    {
        // Quotes keys by inserting a quote before and after each key. The loop walks the original
        // characters, and add_num maps an original index to its place in the growing string.
        char[] chars = json.ToCharArray();
        int key_start = 0;
        int add_num = 0;
        bool string_flag = false;

        for (int i = 0; i < chars.Length; i++)
        {
            char ch = chars[i];

            if (ch == '{' || ch == ',')
            {
                // The key starts just after '{' or ','. Example: in a:1,b:"x", after the first key
                // is quoted (add_num 2), the ',' at index 3 sets key_start to 3 + 2 + 1 = 6.
                key_start = i + add_num + 1;
            }
            else if (ch == ':')
            {
                // A colon inside a quoted string value is left alone.
                if (string_flag)
                    continue;
                // Each colon outside a quoted string is taken to end an unquoted key. For a:1 the
                // text becomes "a":1; two insertions raise add_num by 2.
                json = json.Insert(key_start, "\"");
                add_num++;
                json = json.Insert((i + add_num), "\"");
                add_num++;
            }
            else if (ch == '\"')
            {
                string_flag = !string_flag;
            }
        }
        
        //最外加括号
        if (json.Substring(0, 1) != "{")
        {
            json = json.Insert(0, "{");
            json += "}";
        }
        // Logs the rewritten JSON through Unity's print.
        MonoBehaviour.print(json);
        return new JSONObject(json);
    }

    public static T JsonToStruct<T>(string json)
    {
        return (T)JsonToStruct(typeof(T), ModifyJsonObject(json));
    }

    public static object JsonToStruct(Type type, string json)
    {
        return JsonToStruct(type, ModifyJsonObject(json));
    }

    /// <summary>
    /// Fills fields by position, not by name: field i takes the i-th JSON child, so the JSON
    /// members must follow the field order.
    /// </summary>
    private static object JsonToStruct(Type type, JSONObject jos)
    {
        object obj = Activator.CreateInstance(type);
        FieldInfo[] fs = type.GetFields();


        for (int i = 0; i < fs.Length; i++)
        {
            JSONObject jo = jos[i];
            FieldInfo f = fs[i];
            Type field_type = f.FieldType;
            if (field_type.IsValueType && !field_type.IsPrimitive && !field_type.IsEnum)
            {
                f.SetValue(obj, JsonToStruct(field_type, jo));
            }
            else if (field_type.IsArray)
            {
                f.SetValue(obj, JsonToArray(field_type, jo));
            }
            else if (field_type.IsPrimitive || field_type == typeof(string))
            {
                // The printed JSON text has every double quote removed before Convert.ChangeType.
                // Example: "\"12\"" becomes "12", and then 12 for an int field.
                f.SetValue(obj, Convert.ChangeType(jo.print().Replace("\"", string.Empty), field_type));
            }
            else
            {
                throw new Exception("the type \"" + field_type + "\" of field doesn't support");
            }
        }
        return obj;
    }

    /// <summary>
    /// Builds an array from a JSON list, recursing for struct elements and jagged arrays.
    /// </summary>
    private static object JsonToArray(Type type, JSONObject jo)
    {
        if (!type.IsArray)
            throw new Exception("the type \"" + type + "\" is not an array,this function just be used to analysis jsonobject to array!");
        string str_type = type.ToString();
        // Strips only the last "[]": "System.Int32[][]" gives element type "System.Int32[]", which
        // the subType.IsArray branch handles.
        Type subType = Type.GetType(str_type.Remove(str_type.LastIndexOf("[]")));
        int len = jo.list.Count;
        // An empty list yields null, not an empty array.
        if (len == 0)
            return null;
        Array arr = Array.CreateInstance(subType, len);
        if (subType.IsPrimitive)
        {
            for (int i = 0; i < len; i++)
            {
                arr.SetValue(Convert.ChangeType(jo[i].print().Replace("\"", string.Empty), subType), i);
            }
        }
        else if (subType == typeof(string))
        {
            for (int i = 0; i < len; i++)
            {
                arr.SetValue(Convert.ChangeType(jo[i].print().Replace("\"", string.Empty), typeof(string)), i);
            }
        }
        else if (subType.IsValueType && !subType.IsPrimitive && !subType.IsEnum)
        {
            for (int i = 0; i < len; i++)
            {
                arr.SetValue(JsonToStruct(subType, jo[i]), i);
            }
        }
        else if (subType.IsArray)
        {
            for (int i = 0; i < len; i++)
            {
                arr.SetValue(JsonToArray(subType, jo[i]), i);
            }
        }

        else
        {
            throw new Exception("the type \"" + subType + "\" of array doesn't support");
        }

        return arr;
    }
    #endregion

    #region 数组
    /// <summary>
    /// Concatenates arrays in order and skips null parts. Example: {1,2}, null, {3} gives {1,2,3}.
    /// </summary>
    public static T[] PieceArray<T>(params T[][] args)
    {
        int length = 0;
        foreach (T[] arg in args)
        {
            if (arg == null) continue;
            length += arg.GetLength(0);
        }
        T[] re = new T[length];
        int start = 0;
        foreach (T[] arg in args)
        {
            if (arg == null) continue;
            arg.CopyTo(re, start);
            start += arg.Length;
        }
        return re;
    }

    /// <summary>
    /// A negative index counts as 0; an index at or past the end returns null; a length of 0 or
    /// less means "to the end".
    /// </summary>
    public static T[] CutArray<T>(T[] arr, int index, int length = 0)
    {
        index = Math.Max(0, index);
        int arrLength = arr.Length;
        if (index >= arrLength)
            return null;
        if (length <= 0)
            length = arrLength - index;
        else
            length = Math.Min(length, arrLength - index);

        T[] subArr = new T[length];
        for (int i = 0; i < length; i++)
        {
            subArr[i] = arr[i + index];
        }
        return subArr;
    }

    /// <summary>
    /// 将数据转换为指定类型，转换失败返回default(T),转换异常会输出异常
    /// </summary>
    /// <typeparam name="T">目标类型</typeparam>
    /// <param name="source">源数据</param>
    public static T ConvertType<T>(object source)
    {
        T target = default(T);
        try
        {
            // Any conversion failure is logged, and default(T) is returned instead of the
            // exception propagating.
            target = (T)Convert.ChangeType(source, typeof(T));
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        return target;
    }

    /// <summary>
    /// 将数组元素逐个转换为指定类型，转换失败的元素为default(T)
    /// </summary>
    /// <typeparam name="T">目标类型</typeparam>
    /// <param name="source">源数据</param>
    public static T[] ConvertArrType<T>(Array source)
    {
        // Converts each element separately, so one failure only defaults that element.
        T[] targetArr = new T[source.Length];
        for (int i = 0; i < targetArr.Length; i++)
        {
            targetArr[i] = ConvertType<T>(source.GetValue(i));
        }
        return targetArr;
    }
    #endregion
}
