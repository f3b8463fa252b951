// Stand-in for the CAD program's .NET API (GrxCAD.DatabaseServices): an in-memory drawing
// database with model space, the layer table and plain transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrxCAD.ApplicationServices;
using GrxCAD.Runtime;

namespace GrxCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    /// <summary>A handle on an object of the database; the number is the id the user types.</summary>
    public struct ObjectId
    {
        internal readonly DBObject Target;
        internal ObjectId(DBObject target) { Target = target; }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => Target == null;
        public long Handle => Target?.handle ?? 0;
        public RXClass ObjectClass => new RXClass(Target?.DxfName);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;
        public override bool Equals(object obj) => obj is ObjectId id && id.Target == Target;
        public override int GetHashCode() => Handle.GetHashCode();
        public override string ToString() => Handle.ToString();
    }

    public abstract class DBObject : IDisposable
    {
        internal long handle;
        internal Database database;

        public ObjectId Id { get; internal set; }
        public ObjectId ObjectId => Id;
        public bool IsErased { get; private set; }
        internal virtual string DxfName => GetType().Name.ToUpperInvariant();

        /// <summary>
        /// Erase(false) clears IsErased but does not put the entity back into model space, unlike
        /// the CAD API, where unerasing restores it.
        /// </summary>
        public void Erase(bool erasing)
        {
            IsErased = erasing;
            if (erasing) database?.ModelSpace.ids.Remove(Id);
        }

        /// <summary>
        /// Objects are never really opened: UpgradeOpen does nothing, and an object got ForRead can
        /// be changed here, where the CAD API throws eNotOpenForWrite.
        /// </summary>
        public void UpgradeOpen() { }
        public void Dispose() { }
    }

    public class Database
    {
        private long nextHandle = 1;
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly BlockTableRecord ModelSpace = new BlockTableRecord();
        internal readonly LayerTable Layers = new LayerTable();

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId CurrentSpaceId => ModelSpace.Id;
        public TransactionManager TransactionManager { get; }

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            Add(ModelSpace);
            BlockTableId = Add(new BlockTable(ModelSpace));
            LayerTableId = Add(Layers);
            // Layer 0 is the only record made. The linetype table starts empty, where a new
            // drawing holds ByBlock, ByLayer and Continuous.
            LinetypeTableId = Add(new LinetypeTable());
            Layers.Add(new LayerTableRecord { Name = "0" });
        }

        internal ObjectId Add(DBObject o)
        {
            o.handle = nextHandle++;
            o.database = this;
            o.Id = new ObjectId(o);
            objects[o.handle] = o;
            return o.Id;
        }

        /// <summary>The entity of model space with this id number, or null.</summary>
        public Entity FindEntity(long handle) =>
            objects.TryGetValue(handle, out var o) && ModelSpace.ids.Contains(o.Id) ? o as Entity : null;

        public IEnumerable<Entity> Entities => ModelSpace.ids.Select(id => (Entity)id.Target).ToList();

        /// <summary>Copies each entity into the owner and maps each original to its copy.</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
        {
            var owner = (BlockTableRecord)id.Target;
            foreach (ObjectId original in identifiers)
            {
                var copy = (Entity)((Entity)original.Target).Clone();
                owner.AppendEntity(copy);
                mapping.pairs.Add(new IdPair(original, copy.Id, true));
            }
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase => Application.DocumentManager.MdiActiveDocument.Database;
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() => new Transaction(database);
    }

    /// <summary>Objects change in place, so Commit and Abort have nothing more to do.</summary>
    public class Transaction : IDisposable
    {
        private readonly Database database;
        internal Transaction(Database database) { this.database = database; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull) throw new Runtime.Exception("eNullObjectId");
            if (id.Target.IsErased && !openErased) throw new Runtime.Exception("eWasErased");
            return id.Target;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.database == null) database.Add(obj);
        }

        public void Commit() { }
        /// <summary>
        /// Abort keeps every change, and disposing an uncommitted transaction keeps them too, where
        /// the CAD API rolls them back.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids;
        public ObjectIdCollection() { ids = new List<ObjectId>(); }
        public ObjectIdCollection(ObjectId[] values) { ids = new List<ObjectId>(values); }
        public int Count => ids.Count;
        public ObjectId this[int index] => ids[index];
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IdPair
    {
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        // The stand-in clones only the objects asked for, never what they own.
        public bool IsPrimary => true;
        public IdPair(ObjectId key, ObjectId value, bool isCloned) { Key = key; Value = value; IsCloned = isCloned; }
    }

    public class IdMapping : IEnumerable<IdPair>
    {
        internal readonly List<IdPair> pairs = new List<IdPair>();
        public IEnumerator<IdPair> GetEnumerator() => pairs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : DBObject
    {
        private readonly BlockTableRecord modelSpace;
        internal BlockTable(BlockTableRecord modelSpace) { this.modelSpace = modelSpace; }
        /// <summary>
        /// Only *Model_Space is known. *Paper_Space, which a real drawing's block table holds,
        /// throws eKeyNotFound here.
        /// </summary>
        public ObjectId this[string name] =>
            name == BlockTableRecord.ModelSpace ? modelSpace.Id : throw new Runtime.Exception("eKeyNotFound");
    }

    public class BlockTableRecord : DBObject
    {
        public const string ModelSpace = "*Model_Space";
        internal readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            // An entity already in a database gets a second handle here, where the CAD API throws
            // eAlreadyInDb.
            database.Add(entity);
            if (entity.LayerId.IsNull) entity.LayerId = database.Layers.Find("0");
            entity.AddSubObjects(database);
            ids.Add(entity.Id);
            return entity.Id;
        }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord { }

    public class SymbolTable : DBObject, IEnumerable
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        public bool Has(string name) => records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        internal ObjectId Find(string name) =>
            records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.Id ?? ObjectId.Null;

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Runtime.Exception("eDuplicateRecordName");
            records.Add(record);
            return database.Add(record);
        }

        public IEnumerator GetEnumerator() => records.Select(r => r.Id).ToList().GetEnumerator();
    }

    public class LayerTable : SymbolTable { }

    public class LinetypeTable : SymbolTable { }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
    }
}
