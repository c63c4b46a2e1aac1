/*
 * Finds block references in the working database and reads their names and attribute text. The
 * searches hand a test to FindBlocks, which walks model space, and paper space when asked, in one
 * transaction and collects the ids the test accepts. Reads of a single reference go through
 * WithBlock, which yields default for any id that is not a block reference. BlockName and
 * AttributeText are shared readers that run inside those transactions. Each search or read opens
 * and commits its own transactions against HostApplicationServices.WorkingDatabase, so no call
 * order is needed beyond a working database being set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

namespace Block_Functions
{
    /// <summary>
    /// Searches the working database for block references.
    /// </summary>
    public static class Block_Handler
    {
        /// <summary>
        /// Only model space is walked and the test accepts every reference, so this returns all
        /// model-space block references in the order the space stores them.
        /// </summary>
        public static List<ObjectId> GetBlocksInModelSpace()
        {
            return FindBlocks(false, (tr, br) => true);
        }

        /// <summary>
        /// With effectiveName true the name comes from DynamicBlockTableRecord, so a dynamic block
        /// gives the definition that was inserted rather than its anonymous record; an id that is
        /// not a block reference gives null.
        /// </summary>
        public static string GetBlockName(ObjectId id, bool effectiveName)
        {
            return WithBlock(id, (tr, br) => BlockName(tr, br, effectiveName));
        }

        /// <summary>
        /// The text of the attribute with this tag, compared ignoring case; null where there is none.
        /// </summary>
        public static string GetAttribute(ObjectId id, string tag)
        {
            // Where several attributes share the tag, the first one in the attribute collection
            // wins.
            return WithBlock(id, (tr, br) => AttributeText(tr, br, tag));
        }

        /// <summary>
        /// Only model space is searched, and references without the tag are dropped before test
        /// runs, so test never receives null.
        /// </summary>
        public static List<ObjectId> FindBlockByAttribute(string tag, Predicate<string> test)
        {
            return FindBlocks(false, (tr, br) =>
            {
                string text = AttributeText(tr, br, tag);
                return text != null && test(text);
            });
        }

        /// <summary>
        /// IsMatch finds the pattern anywhere in the text unless the pattern is anchored, e.g. "D"
        /// matches both "D1" and "ND".
        /// </summary>
        public static List<ObjectId> FindBlockByAttribute(string tag, Regex pattern)
        {
            return FindBlockByAttribute(tag, pattern.IsMatch);
        }

        public static List<ObjectId> FindBlockByName(string name)
        {
            // Effective names are compared ignoring case, so "door" finds references of DOOR in
            // both spaces.
            return FindBlockByName(blockName => string.Equals(blockName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// names holds upper-case block names.
        /// </summary>
        public static List<ObjectId> FindBlockByName(HashSet<string> names)
        {
            // Only the block name is upper-cased, so a set holding "Door" matches nothing unless
            // the set was built with a case-insensitive comparer.
            return FindBlockByName(blockName => names.Contains(blockName.ToUpper()));
        }

        public static List<ObjectId> FindBlockByName(List<Regex> patterns)
        {
            // A name passes when any pattern matches it, so an empty list passes nothing.
            return FindBlockByName(blockName => patterns.Any(p => p.IsMatch(blockName)));
        }

        /// <summary>
        /// The block references named by the hexadecimal handles in text, separated by spaces or commas.
        /// </summary>
        public static List<ObjectId> FindBlockByHandle(string text)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Parts that are not hexadecimal (a "0x" prefix fails too), handles the database
                // lacks and objects that are not block references are skipped. A handle typed
                // twice is added twice, and results keep the typed order: "1C,3A 2A FF" gives 1C
                // and 3A when 2A is a solid and FF is unused.
                foreach (string part in text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (long.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle)
                        && db.TryGetObjectId(new Handle(handle), out ObjectId id)
                        && tr.GetObject(id, OpenMode.ForRead) is BlockReference)
                    {
                        result.Add(id);
                    }
                }
                tr.Commit();
            }
            return result;
        }

        public static Predicate<Entity> FilterByLayer(List<Regex> patterns)
        {
            // Returns a filter and searches nothing; a layer passes when any pattern matches
            // within its name, so "^a-d" passes "a-door" but not "A-DOOR" unless the Regex ignores
            // case.
            return ent => patterns.Any(p => p.IsMatch(ent.Layer));
        }

        /// <summary>
        /// The block references among ids that pass the filter.
        /// </summary>
        public static List<ObjectId> FilterBlocks(List<ObjectId> ids, Predicate<Entity> filter)
        {
            // Each id is opened in its own transaction; an id that is not a block reference gets
            // false from WithBlock and never reaches filter, and the kept ids stay in their input
            // order.
            return ids.Where(id => WithBlock(id, (tr, br) => filter(br))).ToList();
        }

        /// <summary>
        /// The references in model space and paper space whose effective name passes the test.
        /// </summary>
        private static List<ObjectId> FindBlockByName(Predicate<string> test)
        {
            // Unlike the attribute and model-space searches, this one also walks paper space.
            return FindBlocks(true, (tr, br) => test(BlockName(tr, br, true)));
        }

        /// <summary>
        /// Only the model-space and paper-space records are visited, so references held in block
        /// definitions are never found. Results come in space order, then in each space's own
        /// order. The test receives the transaction so that it can open attributes and block
        /// records.
        /// </summary>
        private static List<ObjectId> FindBlocks(bool withPaperSpace, Func<Transaction, BlockReference, bool> test)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var spaces = withPaperSpace
                    ? new[] { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace }
                    : new[] { BlockTableRecord.ModelSpace };
                foreach (string space in spaces)
                {
                    var btr = (BlockTableRecord)tr.GetObject(bt[space], OpenMode.ForRead);
                    foreach (ObjectId id in btr)
                    {
                        // Every entity is opened, but the `is` check keeps non-block entities away
                        // from test.
                        if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br && test(tr, br)) result.Add(id);
                    }
                }
                // Committing ends the read-only transaction normally, where disposing it
                // uncommitted would abort it.
                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// Applies read to the block reference id; default where id is no block reference.
        /// </summary>
        private static T WithBlock<T>(ObjectId id, Func<Transaction, BlockReference, T> read)
        {
            // read must return plain values, because objects opened through tr are closed once the
            // transaction ends.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                // `as` gives null for any other object type; read is then skipped and default is
                // returned, which is null for strings and false for bool.
                T value = br == null ? default(T) : read(tr, br);
                tr.Commit();
                return value;
            }
        }

        private static string BlockName(Transaction tr, BlockReference br, bool effectiveName)
        {
            ObjectId btrId = effectiveName ? br.DynamicBlockTableRecord : br.BlockTableRecord;
            return ((BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead)).Name;
        }

        private static string AttributeText(Transaction tr, BlockReference br, string tag)
        {
            foreach (ObjectId attId in br.AttributeCollection)
            {
                var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                // Tags are compared ordinally ignoring case, so "tag" finds an attribute tagged
                // TAG.
                if (string.Equals(att.Tag, tag, StringComparison.OrdinalIgnoreCase)) return att.TextString;
            }
            return null;
        }
    }
}
