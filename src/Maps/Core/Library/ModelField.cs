/*
 * Describes one field of a schema table: its size, its reference, list, enum and custom-type
 * flags, the table it references, and details filled in later such as alias, position, annotations
 * and default value. The constructor fixes the flags whose setters are private, and public setters
 * fill in the rest afterwards. GetTypeName turns this metadata into a type name string by
 * choosing, in a fixed order, among the referenced table, the custom type, two mapped value types
 * and a TypeCode name. GetListTypeName wraps that name for list fields.
 */
using System;
using System.Collections.Generic;

internal class ModelField : SchemaNode
{
    private bool isReference;
    private bool hasCustomType;
    private int size;
    private Type valueType;
    private Type customType;
    private ModelTable referencedTable;
    private bool isList;
    private bool isFlagged;
    private bool isEnum;
    private ModelTable enumOwner;
    private string alias;
    private bool isIgnored;
    private List<Annotation> annotations;
    private int position;
    private object defaultValue;

    /// <summary>
    /// Size and the reference, custom-type, list and enum flags can only be set here, because their
    /// setters are private.
    /// </summary>
    public ModelField(
        int size,
        bool hasCustomType,
        bool isReference,
        bool isList,
        bool isEnum,
        string label,
        ModelTable enumOwner)
    {
        SetSize(size);
        SetIsReference(isReference);
        SetHasCustomType(hasCustomType);
        SetIsList(isList);
        SetIsEnum(isEnum);
        SetLabel(label);
        SetEnumOwner(enumOwner);
    }

    public bool IsReference()
    {
        return isReference;
    }

    private void SetIsReference(bool isReference)
    {
        this.isReference = isReference;
    }

    public bool HasCustomType()
    {
        return hasCustomType;
    }

    private void SetHasCustomType(bool hasCustomType)
    {
        this.hasCustomType = hasCustomType;
    }

    internal int GetSize()
    {
        return size;
    }

    private void SetSize(int size)
    {
        this.size = size;
    }

    public Type GetValueType()
    {
        return valueType;
    }

    public void SetValueType(Type valueType)
    {
        this.valueType = valueType;
    }

    public Type GetCustomType()
    {
        return customType;
    }

    public void SetCustomType(Type customType)
    {
        this.customType = customType;
    }

    public ModelTable GetReferencedTable()
    {
        return referencedTable;
    }

    public void SetReferencedTable(ModelTable referencedTable)
    {
        this.referencedTable = referencedTable;
    }

    public bool GetIsList()
    {
        return isList;
    }

    private void SetIsList(bool isList)
    {
        this.isList = isList;
    }

    public bool GetIsFlagged()
    {
        return isFlagged;
    }

    public void SetIsFlagged(bool isFlagged)
    {
        this.isFlagged = isFlagged;
    }

    public bool GetIsEnum()
    {
        return isEnum;
    }

    private void SetIsEnum(bool isEnum)
    {
        this.isEnum = isEnum;
    }

    public ModelTable GetEnumOwner()
    {
        return enumOwner;
    }

    public void SetEnumOwner(ModelTable enumOwner)
    {
        this.enumOwner = enumOwner;
    }

    public string GetAlias()
    {
        return alias;
    }

    public void SetAlias(string alias)
    {
        this.alias = alias;
    }

    public bool GetIsIgnored()
    {
        return isIgnored;
    }

    public void SetIsIgnored(bool isIgnored)
    {
        this.isIgnored = isIgnored;
    }

    public List<Annotation> GetAnnotations()
    {
        return annotations;
    }

    public void SetAnnotations(List<Annotation> annotations)
    {
        this.annotations = annotations;
    }

    public int GetPosition()
    {
        return position;
    }

    public void SetPosition(int position)
    {
        this.position = position;
    }

    /// <summary>
    /// Non-list fields return the plain type name, while a list of Int32 values gives
    /// "IList&lt;Int32&gt;".
    /// </summary>
    public string GetListTypeName()
    {
        if (!GetIsList())
        {
            return GetTypeName();
        }

        return "IList<" + GetTypeName() + ">";
    }

    /// <summary>
    /// The checks run in priority order, so a reference field returns a table-based name even if it
    /// also has a custom type. A reference field needs its referenced table set, and a custom-type
    /// field its custom type, or the member call on null throws NullReferenceException.
    /// </summary>
    public string GetTypeName()
    {
        if (IsReference())
        {
            if (!GetIsEnum())
            {
                return GetReferencedTable().GetLabel();
            }

            // Enum references append a suffix: a referenced table labelled "Color" yields
            // "ColorEnum".
            return GetReferencedTable().GetLabel() + "Enum";
        }

        if (HasCustomType())
        {
            return GetCustomType().Name;
        }

        // These two value types get fixed names instead of their TypeCode, which would be Object.
        if (GetValueType() == typeof(GridCell))
        {
            return "LocationInGrid";
        }

        if (GetValueType() == typeof(MortonPoint))
        {
            return "Location";
        }

        // Any other value type is named after its TypeCode: int gives "Int32", an unset value type
        // gives "Empty" and an unlisted type gives "Object".
        return ToTypeCode(GetValueType()).ToString();
    }

    /// <summary>
    /// With no default set, this returns a boxed int 0 whatever the field's type, so callers use
    /// HasDefaultValue to tell an explicit value from this fallback.
    /// </summary>
    public object GetDefaultValue()
    {
        return defaultValue ?? 0;
    }

    public void SetDefaultValue(object defaultValue)
    {
        this.defaultValue = defaultValue;
    }

    public bool HasDefaultValue()
    {
        return defaultValue != null;
    }

    /// <summary>
    /// Matches exact types only, so enums, nullable types and any type not listed here map to
    /// Object.
    /// </summary>
    private static TypeCode ToTypeCode(Type type)
    {
        if (type == null)
        {
            return TypeCode.Empty;
        }

        if (type == typeof(bool))
        {
            return TypeCode.Boolean;
        }

        if (type == typeof(byte))
        {
            return TypeCode.Byte;
        }

        if (type == typeof(sbyte))
        {
            return TypeCode.SByte;
        }

        if (type == typeof(char))
        {
            return TypeCode.Char;
        }

        if (type == typeof(ushort))
        {
            return TypeCode.UInt16;
        }

        if (type == typeof(uint))
        {
            return TypeCode.UInt32;
        }

        if (type == typeof(ulong))
        {
            return TypeCode.UInt64;
        }

        if (type == typeof(short))
        {
            return TypeCode.Int16;
        }

        if (type == typeof(long))
        {
            return TypeCode.Int64;
        }

        if (type == typeof(int))
        {
            return TypeCode.Int32;
        }

        if (type == typeof(string))
        {
            return TypeCode.String;
        }

        if (type == typeof(double))
        {
            return TypeCode.Double;
        }

        if (type == typeof(float))
        {
            return TypeCode.Single;
        }

        if (type == typeof(DateTime))
        {
            return TypeCode.DateTime;
        }

        if (type == typeof(decimal))
        {
            return TypeCode.Decimal;
        }

        return TypeCode.Object;
    }
}
