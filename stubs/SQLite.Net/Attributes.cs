// Stand-in for SQLite.Net-PCL's attributes (not served); SQLiteConnection turns them into
// sqlite-net table flags or attributes.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// A property that is not stored; sqlite-net honours it as its own IgnoreAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }
}
