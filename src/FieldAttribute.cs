/*
 * Attribute holding a field's string size, array sizes, element type and text encoding.
 */
using System;

public sealed class FieldAttribute : Attribute
{
    public int StringSize;

    public int[] ArraySize;

    public Type ArraySubType = typeof(object);

    public string EncodingType = "gb2312";
}
