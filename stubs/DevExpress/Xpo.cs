// Stand-in for DevExpress XPO and the rich-edit field type (not served): the attributes and base
// classes the library's persistent classes declare; nothing here reads or writes a database.
using System;

namespace DevExpress.Xpo
{
    public class Session { }

    public class XPLiteObject
    {
        public XPLiteObject(Session session) { Session = session; }
        public Session Session { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class KeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class PersistentAttribute : Attribute
    {
        public PersistentAttribute(string mapTo) { MapTo = mapTo; }
        public string MapTo { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OptimisticLockingAttribute : Attribute
    {
        public OptimisticLockingAttribute(bool enabled) { Enabled = enabled; }
        public bool Enabled { get; private set; }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>A document field; the library only holds references to it.</summary>
    public interface Field { }
}
