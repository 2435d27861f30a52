/*
 * Exposes public fields as read-only bound properties, so a grid can show columns for objects that
 * carry fields rather than properties. Each descriptor reads its field by reflection; writes and
 * resets do nothing, and nothing is marked for serialization.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

public class FieldPropertyDescriptor : PropertyDescriptor
{
    private static System.Attribute[] noAttributes = new Attribute[0];

    private FieldInfo fieldInfo;
    private Type typeInfo;

    /// <summary>
    /// The field name becomes the property name, with no attributes attached.
    /// </summary>
    public FieldPropertyDescriptor(Type typeinfo, FieldInfo fieldInfo) : base(fieldInfo.Name, noAttributes)
    {
        this.fieldInfo = fieldInfo;
        this.typeInfo = typeinfo;
    }

    public override bool CanResetValue(object component)
    {
        return false;
    }

    public override object GetValue(object component)
    {
        object o = fieldInfo.GetValue(component);
        return o;

    }

    public override bool ShouldSerializeValue(object component)
    {
        return false;
    }

    public override void ResetValue(object component)
    {
    }

    public override void SetValue(object component, object value)
    {
    }

    public override bool IsReadOnly { get { return true; } }


    // 	The class which can accept this component
    public override Type ComponentType
    {
        get { return typeInfo; }
    }

    public override Type PropertyType
    {
        get { return fieldInfo.FieldType; }
    }



    //
    // static utility methods, for the tablestyle box to populate itself from
    //

    public static PropertyDescriptorCollection getPropertyDescriptorCollection(FieldInfo[] fields)
    {
        // Builds one descriptor per field in array order, each owned by the type the field was
        // obtained from; an empty array yields an empty collection.
        int n = fields.Length;
        FieldPropertyDescriptor[] desc = new FieldPropertyDescriptor[n];
        int j = 0;
        for (int i = 0; i < n; i++)
        {
            desc[j] = new FieldPropertyDescriptor(fields[i].ReflectedType, fields[i]);
            j++;
        }
        return new PropertyDescriptorCollection(desc);
    }
}
