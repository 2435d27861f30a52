/*
 * Decodes a cow's test-day records from a raw byte array into TestDay rows and serves them, newest
 * first, to a grid and to cell lookups. The constructor reads fixed-size records, adding each
 * record's increment to the running days in milk, and then reverses the list. The static field
 * array, filled from TestDay's public fields, defines the column numbering that getColumn, the
 * cell lookups and the bound descriptors share, so it must be set before any column is read.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;

public class TestDays : System.Collections.ArrayList, ITypedList
{
    internal static FieldInfo[] fields;

    public TestDays(Overhead overhead, byte[] cowRecord, DateTime freshDate, int herdAverage)
    {
        initFields();

        // Without a cow map the layout defaults to 16 records of 10 bytes starting at 0x300. With
        // one, the start comes from cmTESTDAYS_LOC and the count is cmTESTDAYS_SPC divided by 16,
        // so 256 bytes gives 16 records.
        int start = (overhead.cowMap == null ? 0x300 : (int)overhead.cowMap["cmTESTDAYS_LOC"]); // should be 8+6*128 = 0x0300 
        int nbytes = (overhead.cowMap == null ? 0x0a : 16);
        int ndays = (overhead.cowMap == null ? 0x10 : (int)overhead.cowMap["cmTESTDAYS_SPC"] / nbytes);

        int lastDim = 0;
        for (int i = 0; i < ndays; i++)
        {
            TestDay testDay = new TestDay(cowRecord, start, freshDate, herdAverage, lastDim, i, nbytes);
            //
            // The increment is zero to indicate the test day list is exhausted
            //
            if (testDay.dimIncr > 0)
            {
                // A record with a zero increment is dropped, but the loop goes on, and lastDim
                // keeps the previous test's days in milk.
                this.Add(testDay);
                lastDim = testDay.dim;
            }
        }
        // Days in milk rise record by record, so reversing puts the latest test at index 0.
        Reverse();
    }

    internal static void initFields()
    {
        if (fields == null)
        {
            fields = typeof(TestDay).GetFields();
        }
    }

    /// <summary>
    /// The offset is added to the column first. Selectors above 100 pick index selector minus 101
    /// (101 is the latest test) and return the raw value. Selectors below zero pick index minus
    /// selector minus 1 and return text. 50, 98 and 99 give the column's average, minimum and
    /// maximum. Any other value counts back from the end, so with 5 tests selector 1 is index 4,
    /// the earliest. An exception leaves the value as it was, which is null when it failed before
    /// being set.
    /// </summary>
    public virtual object getItemObject(int column, int rowSelector, int columnOffset)
    {
        string result = "-";


        column += columnOffset;

        object ob = null;
        try
        {
            int alen = this.Count;
            if (rowSelector > 100)
            {
                int ii = rowSelector - 101;
                ob = ((TestDay)this[ii]).getColumn(column);
                return ob;
            }
            if (rowSelector < 0)
            {
                int ii = -rowSelector - 1;
                ob = ((TestDay)this[ii]).getColumn(column);
                if (ob is DateTime)
                {
                    result = Overhead.asDC305DateDisplayString((DateTime)ob);
                }
                else
                {
                    result = ob.ToString();
                }
                return result;
            }
            // With no test days there is no average, minimum or maximum to show.
            if (alen == 0) return null;
            switch (rowSelector)
            {
                case 50:
                    {
                        double val = 0;
                        double tval = 0;
                        for (int i = 0; i < alen; i++)
                        {
                            tval = Convert.ToDouble(((TestDay)this[i]).getColumn(column));
                            val += tval;
                        }
                        val = val / alen;
                        // Values pass through double and back to the field's type, and Convert
                        // rounds for integer fields, so milks of 80 and 85 average to 82.
                        ob = Convert.ChangeType(val, fields[column].FieldType);
                        break;
                    }
                case 98:
                    {
                        double val = Double.MaxValue;
                        double tval = 0;
                        for (int i = 0; i < alen; i++)
                        {
                            tval = Convert.ToDouble(((TestDay)this[i]).getColumn(column));
                            if (tval < val)
                                val = tval;
                        }
                        ob = Convert.ChangeType(val, fields[column].FieldType);
                        break;
                    }
                case 99:
                    {
                        double val = 0;
                        double tval = 0;
                        for (int i = 0; i < alen; i++)
                        {
                            tval = Convert.ToDouble(((TestDay)this[i]).getColumn(column));
                            if (tval > val)
                                val = tval;
                        }
                        ob = Convert.ChangeType(val, fields[column].FieldType);
                        break;
                    }
                default:
                    {
                        int ii = alen - rowSelector;
                        ob = ((TestDay)this[ii]).getColumn(column);
                        break;
                    }
            }
        }
        catch (Exception)
        {

        }
        return ob;
    }

    /// <summary>
    /// Missing values show as "-", DateTime values use Overhead's date display string, floats show
    /// one decimal (3.28 becomes "3.3"), and other values use ToString.
    /// </summary>
    public virtual string getItem(int column, int rowSelector, int columnOffset)
    {
        string result = "-";
        Object ob = getItemObject(column, rowSelector, columnOffset);

        if (ob == null)
        {
            return result;
        }
        if (ob is DateTime)
        {
            result = Overhead.asDC305DateDisplayString((DateTime)ob);
        }
        else if (ob is float)
        {
            result = ((float)ob).ToString("0.0");
        }
        else
        {
            result = ob.ToString();
        }
        return result;

    }

    /// <summary>
    /// Gives the latest and the earliest test dates joined by a dash; it expects at least one test.
    /// </summary>
    public virtual string toString()
    {
        int n = this.Count - 1;

        TestDay first = (TestDay)this[0];
        TestDay last = (TestDay)this[n];

        return first.ToString() + " - " + last.ToString();
    }


    //
    // ITypedList members
    //
    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
        return FieldPropertyDescriptor.getPropertyDescriptorCollection(fields);
    }

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
        return typeof(TestDays).Name;
    }
}

public class TestDay
{

    //
    // the class to hold a test day
    //
    public DC305Date testDate;
    public int dim;
    public int milk;
    public float pctf;
    public float pctp;
    public int fcm;
    public int relv;
    public int me;
    public int scc;
    public float ls;
    public int mun;
    public int pen;
    internal int dimIncr;
    public float totfat;
    public float totprot;

    /// <summary>
    /// Each record is read at start plus index times record size. Byte 0 is the days-in-milk
    /// increment, 1 is milk, 2 and 3 are fat and protein percent in tenths, 4 is mun, 5 and 6 are
    /// the low and high bytes of me in tens, 7 and 8 are those of scc, and 9 is pen.
    /// </summary>
    public TestDay(byte[] cowRecord, int start, DateTime freshDate, int herdAverage, int lastDIM, int i, int nbytes)
    {
        dimIncr = cowRecord[start + i * nbytes + 0];
        dim = lastDIM + dimIncr;
        testDate = new DC305Date(freshDate, lastDIM + dimIncr);    // DIM of the test date is the last tests date's DIM + increment (to that tests date)
        milk = cowRecord[start + i * nbytes + 1];
        int fatTenths = cowRecord[start + i * nbytes + 2];
        pctf = fatTenths / 10.0f;
        pctp = cowRecord[start + i * nbytes + 3] / 10.0f;
        mun = cowRecord[start + i * nbytes + 4];
        fcm = 0;
        if (fatTenths != 0)
        {
            // Integer arithmetic: milk 80 with 41 fat tenths gives 80 + 480 / 62 = 80 + 7 = 87,
            // and a zero fat byte leaves fcm at 0.
            fcm = milk + milk * (fatTenths - 35) / 62;
        }
        int meLow = cowRecord[start + i * nbytes + 5];
        int meHigh = cowRecord[start + i * nbytes + 6];
        me = ((meHigh << 8) | meLow) * 10;

        int sccLow = cowRecord[start + i * nbytes + 7];
        int sccHigh = cowRecord[start + i * nbytes + 8];
        scc = sccHigh << 8 | sccLow;
        ls = Overhead.SteveLog(scc) / 10.0f;
        pen = cowRecord[start + i * nbytes + 9];
        // With me 3000 and herdAverage 25000, relv is 30000 / 25000 = 1.2, truncated to 1; totfat
        // for 4.1 percent of 80 is 3.28.
        relv = (int)(10f * me / herdAverage);
        totfat = pctf / 100.0f * milk;
        totprot = pctp / 100.0f * milk;
    }

    /**
     * assumes the field list was initialized with TestDays.initFields()
     */
    public object getColumn(int n)
    {
        // The index follows TestDay's public fields, so the internal dimIncr has no column.
        FieldInfo fi = TestDays.fields[n];
        object o = fi.GetValue(this);
        return o;
    }

    public override string ToString()
    {
        return testDate.ToString();
    }

}
