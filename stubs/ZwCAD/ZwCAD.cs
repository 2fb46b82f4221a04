// Stand-in for ZWCAD 2021's managed API (ZwSoft.ZwCAD.*), not ZWCAD itself: only the members that the
// MRP2 plug-in calls, with the drawing kept in memory.
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace ZwSoft.ZwCAD.Geometry
{
    public struct Point3d { }
}

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document
    {
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();
    }
}

namespace ZwSoft.ZwCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message) { Console.Write(message); }
    }
}

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode { ForRead }

    public struct ObjectId
    {
        internal ObjectId(DBObject target) { Target = target; }
        internal DBObject Target { get; }
    }

    public abstract class DBObject { }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, DBObject> entries = new Dictionary<string, DBObject>();
        public bool Contains(string entryName) { return entries.ContainsKey(entryName); }
        public ObjectId GetAt(string entryName) { return new ObjectId(entries[entryName]); }
        public void SetAt(string searchKey, DBObject newValue) { entries[searchKey] = newValue; }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct TypedValue
    {
        public TypedValue(object value) { Value = value; }
        public object Value { get; }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values; }
        public ResultBufferEnumerator GetEnumerator() { return new ResultBufferEnumerator(values); }
    }

    public class ResultBufferEnumerator
    {
        private readonly TypedValue[] values;
        private int index = -1;
        internal ResultBufferEnumerator(TypedValue[] values) { this.values = values; }
        public bool MoveNext() { return ++index < values.Length; }
        public TypedValue Current { get { return values[index]; } }
    }

    public class Database
    {
        private readonly DBDictionary namedObjects = new DBDictionary();
        public ObjectId NamedObjectsDictionaryId { get { return new ObjectId(namedObjects); } }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// Ignores the open mode and hands back the in-memory object. ZWCAD opens it in that mode,
        /// and changing an object opened ForRead throws.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Target; }
        /// <summary>
        /// Commit and Dispose do nothing, so changes stand either way. In ZWCAD, disposing an
        /// uncommitted transaction aborts its changes.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }
}
