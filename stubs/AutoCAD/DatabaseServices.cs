// Stand-in for AutoCAD: Autodesk.AutoCAD.DatabaseServices, a drawing held in memory and read from the
// plain-text drawing file that README.md describes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead
    }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    /// <summary>The stand-in's id points at its object directly.</summary>
    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public Handle Handle => Target.Handle;
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class DBObject
    {
        internal DBObject()
        {
            ObjectId = new ObjectId(this);
        }

        public ObjectId ObjectId { get; }
        public Handle Handle { get; internal set; }
    }

    public class Entity : DBObject
    {
        public string Layer { get; internal set; }
        public int ColorIndex { get; internal set; }
        public Color Color => new Color((short)ColorIndex);
    }

    public class Solid3d : Entity
    {
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; internal set; }
        public string TextString { get; internal set; }
    }

    public class BlockReference : Entity
    {
        public ObjectId BlockTableRecord { get; internal set; }
        /// <summary>
        /// This is always the same record as BlockTableRecord in this stub, unlike AutoCAD, where a
        /// dynamic block reference points BlockTableRecord at an anonymous record and this property
        /// at the inserted definition.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        public Matrix3d BlockTransform { get; internal set; }
        public List<ObjectId> AttributeCollection { get; } = new List<ObjectId>();
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        internal readonly List<ObjectId> entities = new List<ObjectId>();

        public string Name { get; internal set; }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string name] => records[name];

        internal BlockTableRecord Record(string name)
        {
            if (!records.ContainsKey(name)) records[name] = new BlockTableRecord { Name = name }.ObjectId;
            return (BlockTableRecord)records[name].Target;
        }
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// This stub returns the target whatever the mode, without opening it, unlike AutoCAD,
        /// which opens the object in the transaction and throws when it is erased.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Target;
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Commit and Dispose do nothing in this stub, unlike AutoCAD, where disposing a
        /// transaction that was not committed aborts it and undoes its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Database
    {
        private readonly BlockTable blockTable = new BlockTable();
        private readonly Dictionary<long, ObjectId> handles = new Dictionary<long, ObjectId>();

        public ObjectId BlockTableId => blockTable.ObjectId;
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            return handles.TryGetValue(handle.Value, out id);
        }

        /// <summary>Reads a drawing file: one entity a line, space|type|handle|layer|colour|x,y,z|block name|TAG=value;...</summary>
        internal static Database Read(string fileName)
        {
            var db = new Database();
            db.blockTable.Record(BlockTableRecord.ModelSpace);
            db.blockTable.Record(BlockTableRecord.PaperSpace);
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                string[] f = line.Split('|');
                double[] xyz = f[5].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                Entity entity;
                switch (f[1].Trim().ToUpperInvariant())
                {
                    case "INSERT":
                        var block = new BlockReference
                        {
                            BlockTableRecord = db.blockTable.Record(f[6].Trim()).ObjectId,
                            BlockTransform = Matrix3d.Displacement(new Point3d(xyz[0], xyz[1], xyz[2]))
                        };
                        string attributes = f.Length > 7 ? f[7] : "";
                        foreach (string pair in attributes.Split(';').Where(p => p.Contains('=')))
                        {
                            int eq = pair.IndexOf('=');
                            var attribute = new AttributeReference { Tag = pair.Substring(0, eq).Trim(), TextString = pair.Substring(eq + 1) };
                            block.AttributeCollection.Add(attribute.ObjectId);
                        }
                        entity = block;
                        break;
                    case "3DSOLID":
                        entity = new Solid3d();
                        break;
                    default:
                        entity = new Entity();
                        break;
                }
                entity.Handle = new Handle(Convert.ToInt64(f[2].Trim(), 16));
                entity.Layer = f[3].Trim();
                entity.ColorIndex = int.Parse(f[4].Trim());
                db.handles.Add(entity.Handle.Value, entity.ObjectId);
                string space = f[0].Trim().Equals("Paper", StringComparison.OrdinalIgnoreCase) ? BlockTableRecord.PaperSpace : BlockTableRecord.ModelSpace;
                db.blockTable.Record(space).entities.Add(entity.ObjectId);
            }
            return db;
        }
    }
}
