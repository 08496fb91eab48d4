// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.DatabaseServices: just what Multisheet Builder
// calls. It cannot read real DWG: its drawings are plain text, one record per line, numbers in invariant
// culture, '#' starting a comment line (see README, "The stand-in's drawing format"):
//   layout NAME        the entities below are in that layout ("layout Model" is model space)
//   block NAME         the entities below define block NAME
//   xref PATH          inside a block: the block is an xref of PATH
//   line X1 Y1 X2 Y2 / insert X Y NAME / viewport CX CY W H VX VY SCALE [off]   ("off": a viewport switched off)
// Objects are changed in place: a transaction only hands them out (no undo, no abort).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum FindFileHint
    {
        Default = 0
    }

    public enum DwgVersion
    {
        Current = 0
    }

    public enum DuplicateRecordCloning
    {
        Ignore = 1
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        internal static ObjectId Null => default;

        public bool IsNull => Target == null;

        public bool IsErased => Target != null && Target.IsErased;
    }

    public sealed class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public sealed class IdMapping
    {
    }

    public abstract class DBObject : IDisposable
    {
        internal ObjectId ObjectId { get; private set; }

        internal Database Database { get; private set; }

        /// <summary>Nothing is ever erased in the stand-in.</summary>
        public bool IsErased => false;

        internal void AddTo(Database database)
        {
            Database = database;
            ObjectId = new ObjectId(this);
        }

        public void Dispose()
        {
        }
    }

    public sealed class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            // Mode and openErased are ignored, so an object opened ForRead can still be changed
            // here, whereas AutoCAD refuses changes to an object that was not opened ForWrite.
            return id.Target ?? throw new ArgumentException("The object id is null.", nameof(id));
        }

        /// <summary>
        /// Does nothing here; in AutoCAD this hands the new object to the transaction, which then
        /// owns it.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }

        public Point3d MaxPoint { get; private set; }

        public void AddExtents(Extents3d src)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, src.MinPoint.X), Math.Min(MinPoint.Y, src.MinPoint.Y), Math.Min(MinPoint.Z, src.MinPoint.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, src.MaxPoint.X), Math.Max(MaxPoint.Y, src.MaxPoint.Y), Math.Max(MaxPoint.Z, src.MaxPoint.Z));
        }
    }

    public abstract class Entity : DBObject
    {
        public abstract Extents3d GeometricExtents { get; }

        /// <summary>A copy of this entity for the target database (blocks it uses are copied along).</summary>
        internal abstract Entity CloneInto(Database target);

        /// <summary>The entity's line in the drawing format.</summary>
        internal abstract string ToRecord();

        internal static string Format(params double[] numbers)
        {
            return string.Join(" ", numbers.Select(n => n.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public sealed class Line : Entity
    {
        public Line(Point3d pointStart, Point3d pointEnd)
        {
            StartPoint = pointStart;
            EndPoint = pointEnd;
        }

        internal Point3d StartPoint { get; }

        internal Point3d EndPoint { get; }

        public override Extents3d GeometricExtents =>
            new(new Point3d(Math.Min(StartPoint.X, EndPoint.X), Math.Min(StartPoint.Y, EndPoint.Y), Math.Min(StartPoint.Z, EndPoint.Z)),
                new Point3d(Math.Max(StartPoint.X, EndPoint.X), Math.Max(StartPoint.Y, EndPoint.Y), Math.Max(StartPoint.Z, EndPoint.Z)));

        internal override Entity CloneInto(Database target)
        {
            return new Line(StartPoint, EndPoint);
        }

        internal override string ToRecord()
        {
            return "line " + Format(StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
        }
    }

    public sealed class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        internal Point3d Position { get; }

        internal ObjectId BlockTableRecord { get; set; }

        private BlockTableRecord Block => (BlockTableRecord)BlockTableRecord.Target;

        public override Extents3d GeometricExtents
        {
            get
            {
                var inner = Block.Extents() ?? throw new InvalidOperationException("Block " + Block.Name + " has nothing drawn.");
                return new Extents3d(Offset(inner.MinPoint), Offset(inner.MaxPoint));
            }
        }

        private Point3d Offset(Point3d p)
        {
            return new Point3d(p.X + Position.X, p.Y + Position.Y, p.Z + Position.Z);
        }

        internal override Entity CloneInto(Database target)
        {
            var copy = target.Blocks.Find(Block.Name);
            if (copy == null)
            {
                copy = new BlockTableRecord { Name = Block.Name, PathName = Block.PathName };
                target.Blocks.Add(copy);
                foreach (var entity in Block.Entities)
                    copy.AppendEntity(entity.CloneInto(target));
            }
            return new BlockReference(Position, copy.ObjectId);
        }

        internal override string ToRecord()
        {
            return "insert " + Format(Position.X, Position.Y) + " " + Block.Name;
        }
    }

    public sealed class Viewport : Entity
    {
        public Point3d CenterPoint { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Point2d ViewCenter { get; set; }

        public double CustomScale { get; set; } = 1;

        /// <summary>A new viewport is off (it shows nothing) until it is switched on.</summary>
        public bool On { get; set; }

        public override Extents3d GeometricExtents =>
            new(new Point3d(CenterPoint.X - Width / 2, CenterPoint.Y - Height / 2, CenterPoint.Z),
                new Point3d(CenterPoint.X + Width / 2, CenterPoint.Y + Height / 2, CenterPoint.Z));

        internal override Entity CloneInto(Database target)
        {
            return new Viewport { CenterPoint = CenterPoint, Width = Width, Height = Height, ViewCenter = ViewCenter, CustomScale = CustomScale, On = On };
        }

        internal override string ToRecord()
        {
            return "viewport " + Format(CenterPoint.X, CenterPoint.Y, Width, Height, ViewCenter.X, ViewCenter.Y, CustomScale) + (On ? "" : " off");
        }
    }

    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        internal readonly List<Entity> Entities = new();

        public string Name { get; set; }

        internal ObjectId LayoutId { get; set; }

        internal bool IsLayout => !LayoutId.IsNull;

        internal string PathName { get; set; } = "";

        internal bool IsFromExternalReference => PathName.Length > 0;

        public ObjectId AppendEntity(Entity entity)
        {
            // Nothing checks that the record is open for write or that the entity is not already
            // in a database, both of which AutoCAD enforces.
            entity.AddTo(Database);
            Entities.Add(entity);
            return entity.ObjectId;
        }

        internal Extents3d? Extents()
        {
            Extents3d? extents = null;
            foreach (var entity in Entities)
            {
                var next = entity.GeometricExtents;
                if (extents.HasValue)
                    next.AddExtents(extents.Value);
                extents = next;
            }
            return extents;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Entities.Select(e => e.ObjectId).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class BlockTable : DBObject
    {
        internal readonly List<BlockTableRecord> Records = new();

        public ObjectId this[string key] => (Find(key) ?? throw new KeyNotFoundException("No block named " + key + ".")).ObjectId;

        public bool Has(string key)
        {
            return Find(key) != null;
        }

        public ObjectId Add(BlockTableRecord value)
        {
            if (Has(value.Name))
                throw new ArgumentException("A block named " + value.Name + " exists already.");
            value.AddTo(Database);
            Records.Add(value);
            return value.ObjectId;
        }

        internal BlockTableRecord Find(string key)
        {
            return Records.FirstOrDefault(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }
    }

    public sealed class DBDictionary : DBObject, IEnumerable
    {
        private readonly List<DBDictionaryEntry> _entries = new();

        internal int Count => _entries.Count;

        public bool Contains(string entryName)
        {
            return _entries.Any(e => string.Equals(e.Key, entryName, StringComparison.OrdinalIgnoreCase));
        }

        public ObjectId GetAt(string entryName)
        {
            if (!Contains(entryName))
                throw new KeyNotFoundException("No entry named " + entryName + ".");
            return _entries.First(e => string.Equals(e.Key, entryName, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// Always appends, so a key already present ends up listed twice; AutoCAD's
        /// DBDictionary.SetAt replaces the existing entry with that key instead.
        /// </summary>
        internal ObjectId SetAt(string searchKey, DBObject newValue)
        {
            newValue.AddTo(Database);
            _entries.Add(new DBDictionaryEntry(searchKey, newValue.ObjectId));
            return newValue.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.GetEnumerator();
        }
    }

    public sealed class Layout : DBObject
    {
        public string LayoutName { get; internal set; }

        public ObjectId BlockTableRecordId { get; internal set; }
    }

    public sealed class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        /// <summary>Adds a layout with an empty paper space to the working database.</summary>
        public ObjectId CreateLayout(string newLayoutName)
        {
            return HostApplicationServices.WorkingDatabase.AddLayout(newLayoutName);
        }
    }

    public sealed class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public static Database WorkingDatabase { get; set; }

        /// <summary>Finds the file as given or in the current folder.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            // Only these two places are tried, while AutoCAD's FindFile also searches its support
            // file search path.
            foreach (var candidate in new[] { fileName, Path.Combine(Environment.CurrentDirectory, Path.GetFileName(fileName)) })
            {
                if (File.Exists(candidate))
                    return Path.GetFullPath(candidate);
            }
            throw new FileNotFoundException("Cannot find " + fileName + ".", fileName);
        }
    }

    public sealed class Database : IDisposable
    {
        internal BlockTable Blocks { get; private set; }

        private DBDictionary _layouts;

        /// <summary>A drawing with model space; with buildDefaultDrawing also the layout "Layout1".</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            Clear();
            if (buildDefaultDrawing)
                AddLayout("Layout1");
        }

        public ObjectId BlockTableId => Blocks.ObjectId;

        public ObjectId LayoutDictionaryId => _layouts.ObjectId;

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        private void Clear()
        {
            Blocks = new BlockTable();
            Blocks.AddTo(this);
            _layouts = new DBDictionary();
            _layouts.AddTo(this);
            AddLayout("Model");
        }

        internal ObjectId AddLayout(string name)
        {
            if (_layouts.Contains(name))
                throw new ArgumentException("A layout named " + name + " exists already.");
            var space = new BlockTableRecord { Name = name == "Model" ? BlockTableRecord.ModelSpace : "*Paper_Space" + _layouts.Count };
            Blocks.Add(space);
            space.LayoutId = _layouts.SetAt(name, new Layout { LayoutName = name, BlockTableRecordId = space.ObjectId });
            return space.LayoutId;
        }

        private BlockTableRecord Space(string layoutName)
        {
            var layout = (Layout)(_layouts.Contains(layoutName) ? _layouts.GetAt(layoutName) : AddLayout(layoutName)).Target;
            return (BlockTableRecord)layout.BlockTableRecordId.Target;
        }

        /// <summary>Reads a drawing in the stand-in's text format; any other file fails as a damaged drawing does.</summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password)
        {
            var lines = File.ReadAllLines(fileName);
            Clear();
            var current = Space("Model");
            var references = new List<(BlockReference Reference, string BlockName)>();
            for (var i = 0; i < lines.Length; i++)
            {
                var text = lines[i].Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;
                try
                {
                    var parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    double N(int k) => double.Parse(parts[k], NumberStyles.Float, CultureInfo.InvariantCulture);
                    var word = parts[0];
                    switch (word)
                    {
                        case "layout":
                            current = Space(Rest(text, 1));
                            break;
                        case "block":
                            var name = Rest(text, 1);
                            current = Blocks.Find(name) ?? (BlockTableRecord)Blocks.Add(new BlockTableRecord { Name = name }).Target;
                            break;
                        case "xref":
                            current.PathName = Rest(text, 1);
                            break;
                        case "line":
                            current.AppendEntity(new Line(new Point3d(N(1), N(2), 0), new Point3d(N(3), N(4), 0)));
                            break;
                        case "insert":
                            var reference = new BlockReference(new Point3d(N(1), N(2), 0), ObjectId.Null);
                            current.AppendEntity(reference);
                            references.Add((reference, Rest(text, 3)));
                            break;
                        case "viewport":
                            current.AppendEntity(new Viewport
                            {
                                CenterPoint = new Point3d(N(1), N(2), 0), Width = N(3), Height = N(4),
                                ViewCenter = new Point2d(N(5), N(6)), CustomScale = N(7), On = parts.Length < 9 || parts[8] != "off"
                            });
                            break;
                        default:
                            throw new FormatException("unknown record '" + word + "'");
                    }
                }
                catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException or ArgumentException)
                {
                    throw new InvalidDataException(fileName + " is not a readable drawing (line " + (i + 1) + ": " + ex.Message + ").", ex);
                }
            }
            foreach (var (reference, blockName) in references)
                reference.BlockTableRecord = Blocks[blockName];
        }

        private static string Rest(string text, int skip)
        {
            var rest = Regex.Match(text, @"^(?:\S+\s+){" + skip + @"}(.+)$").Groups[1].Value;
            return rest.Length > 0 ? rest : throw new FormatException("a name is expected");
        }

        /// <summary>Writes what the database holds in the stand-in's text format, so that it reads back.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            // The version argument is ignored here, whereas AutoCAD writes a DWG file of the
            // requested version.
            var text = new StringBuilder();
            foreach (DBDictionaryEntry entry in _layouts)
                AppendBlock(text, "layout " + ((Layout)entry.Value.Target).LayoutName, Space(entry.Key));
            foreach (var block in Blocks.Records.Where(b => !b.IsLayout))
                AppendBlock(text, "block " + block.Name + (block.IsFromExternalReference ? "\nxref " + block.PathName : ""), block);
            File.WriteAllText(fileName, text.ToString());
        }

        private static void AppendBlock(StringBuilder text, string header, BlockTableRecord block)
        {
            text.Append(header).Append('\n');
            foreach (var entity in block.Entities)
                text.Append(entity.ToRecord()).Append('\n');
        }

        /// <summary>An xref block of fileName; its drawing is not loaded into this database.</summary>
        public ObjectId AttachXref(string fileName, string blockName)
        {
            return Blocks.Add(new BlockTableRecord { Name = blockName, PathName = fileName });
        }

        /// <summary>Copies the entities into the block ownerId of another database, with the blocks they insert.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId ownerId, IdMapping mappingObject, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // mappingObject, cloning and deferTranslation are ignored, so the mapping stays empty,
            // whereas AutoCAD fills it with a source-to-clone id pair for every object it copies.
            var owner = (BlockTableRecord)ownerId.Target;
            foreach (var id in identifiers)
                owner.AppendEntity(((Entity)id.Target).CloneInto(owner.Database));
        }

        public void Dispose()
        {
        }
    }
}
