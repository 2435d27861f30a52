/*
 * Turns the weekly milk-weight bytes of a raw cow record into a list ordered latest week first.
 * The list is exposed for data binding through ITypedList, and the public fields of
 * WeeklyMilkWeight serve as its columns.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;


public class WeeklyMilkWeights : ArrayList, ITypedList {
    static FieldInfo[] fields;

    public WeeklyMilkWeights(Overhead overhead, byte[] cowRecord) {
        // The offset and week count come from cowMap, or fall back to 928 and 64 when there is no
        // map.
        int loc = (overhead.cowMap == null) ? 928 : (int) overhead.cowMap["cmWEEKLY_LOC"];
        int spc = (overhead.cowMap == null) ? 64 : (int) overhead.cowMap["cmWEEKLY_SPC"];

        for (int week = 0; week < spc; ++week) {
            // Week 0 gives day 7 and week 9 gives day 70. Each byte is a weight from 0 to 255, and
            // zero bytes are skipped.
            int dim = week * 7 + 7;
            int wt = cowRecord[loc + week];
            if (wt != 0) {
                Add(new WeeklyMilkWeight(dim, wt));
            } //if record week has a nonzero item
        } //for each week

        // Reversing puts the latest nonzero week first.
        Reverse();
    } //constructor

    /// <summary>
    /// Gives the first-to-last day range, such as "7 - 70". An empty list makes this[0] throw, so
    /// call it only when Count &gt; 0.
    /// </summary>
    virtual public string toString() {
        int last = Count - 1;
        StringBuilder sb = new StringBuilder();
        WeeklyMilkWeight wtLast = (WeeklyMilkWeight) this[0];
        WeeklyMilkWeight wtFirst = (WeeklyMilkWeight) this[last];
        sb.Append(wtFirst.ToString() + " - " + wtLast.ToString());
        return sb.ToString();
    } //toString

    /// <summary>
    /// Field reflection runs once for the type and is shared by every instance.
    /// </summary>
    static WeeklyMilkWeights() {
        if (fields == null)
        {
            fields = typeof(WeeklyMilkWeight).GetFields();
        } //if need fields
    } //static constructor

    /// <summary>
    /// The columns are always the WeeklyMilkWeight fields, whatever listAccessors holds.
    /// </summary>
    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
        return FieldPropertyDescriptor.getPropertyDescriptorCollection(fields);
    } //GetItemProperties

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
        return typeof(WeeklyMilkWeights).Name;
    }
} //class WeeklyMilkWeights

public class WeeklyMilkWeight
{
    public int dim;
    public int wt;

    public WeeklyMilkWeight(int dim, int wt)
    {
        this.dim = dim;
        this.wt = wt;
    } //constructor

    /// <summary>
    /// Returns only the day number, which toString uses for its range ends.
    /// </summary>
    public override string ToString()
    {
        return Convert.ToString(dim);
    }
} //class WeeklyMilkWeight
