/*
 * Provides interactive AutoCAD commands that select objects in the working drawing by block name,
 * attribute value, handle, color index, elevation, layer or 3D solid type. Each command prompts
 * through the active document's editor. It gathers matching ObjectIds either through Block_Handler
 * or by scanning model space in a read-only transaction, then hands the ids to a selection helper.
 * The name and attribute searches also print a sorted count table to the command line through one
 * of three summary printers. The attribute search keeps the last tag in user settings, and its
 * comparison mode builds a numeric predicate with GetStringNumberTester.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;

using User_Functions;
using Block_Functions;
using Layer_Functions;

using System.IO;
using File_Functions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

namespace Find_Block
{
    /// <summary>
    /// Static command bodies with no shared state; each method runs its own prompts and, where it
    /// reads the database, opens its own transaction.
    /// </summary>
    class Find
    {


        /// <summary>
        /// Selects blocks by name from one of three sources chosen at a single prompt: a file of
        /// regular expressions, a file of exact names, or the typed text itself, which is passed on
        /// as one name. Whatever the source, the found ids become the current selection and are
        /// summarized by name and layer.
        /// </summary>
        internal static void FindBlockByName()
        {
            List<ObjectId> ids = new List<ObjectId>();
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptKeywordOptions pso = new PromptKeywordOptions("\nInput the name pattern to select block:");
            // Arbitrary input lets one prompt accept either keyword or a free name, so the result
            // is compared against both keywords before it is treated as a name.
            pso.AllowArbitraryInput = true;
            pso.AllowNone = false;
            string kw1 = "RegexFile";
            string kw2 = "NameFile";
            pso.Keywords.Add(kw1);
            pso.Keywords.Add(kw2);


            PromptResult pstrres = editor.GetKeywords(pso);

            if (pstrres.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("Program exited by user.");
                return;
            }

            if (pstrres.StringResult == kw1)
            {
                string fileName = null;
                List<Regex> patterns = new List<Regex>();
                var diag_result = File_Handler.try_select_a_file(out fileName, "Please select a file", "All Files (*.*)|*.*");
                if (!diag_result)
                {
                    User_Handler.WriteLine("Error selecting files.");
                    return;
                }
                try
                {
                    // Only the first comma-separated field of each line is used; for example the
                    // line 'DOOR.*, note' yields the pattern 'DOOR.*'.
                    var lines = File.ReadAllLines(fileName);
                    for (int i = 0; i < lines.Count(); i++)
                    {
                        Regex temp;
                        try
                        {
                            // Patterns ignore case, so 'door' also matches DOOR. A line that fails
                            // to compile is reported with its zero-based index and skipped, and
                            // the remaining lines are still read.
                            temp = new Regex(lines[i].Split(',')[0].Trim(), RegexOptions.IgnoreCase);
                        }
                        catch (Exception e)
                        {
                            User_Handler.WriteLine($"Error in File {i} : {lines[i]}");
                            User_Handler.WriteLine($"Error : {e.Message}");
                            continue;
                        }
                        if (temp != null) patterns.Add(temp);
                    }
                }
                catch (Exception e)
                {

                    // A file that cannot be read ends the command before any search or selection
                    // happens.
                    User_Handler.WriteLine(e.Message);
                    return;
                }

                // Echoing the compiled patterns shows what is actually searched after splitting
                // and trimming.
                User_Handler.WriteLine("Search Patterns : ");
                foreach (Regex r in patterns)
                {
                    User_Handler.WriteLine($"{r.ToString()}");
                }

                ids = Block_Handler.FindBlockByName(patterns);
            }
            else if (pstrres.StringResult == kw2)
            {
                string fileName = null;
                HashSet<string> blockNames = new HashSet<string>();
                var diag_result = File_Handler.try_select_a_file(out fileName, "Please select a file", "All Files (*.*)|*.*");
                if (!diag_result)
                {
                    User_Handler.WriteLine("Error selecting files.");
                    return;
                }
                try
                {
                    var lines = File.ReadAllLines(fileName);
                    // Names are trimmed and upper-cased before entering the set, so ' door ' and
                    // 'DOOR' collapse to one entry, and blank lines add a single empty name.
                    for (int i = 0; i < lines.Count(); i++)
                        blockNames.Add(lines[i].Split(',')[0].Trim().ToUpper());
                }
                catch (Exception e)
                {

                    User_Handler.WriteLine(e.Message);
                    return;
                }
                User_Handler.WriteLine("Search Names : ");
                foreach (string s in blockNames)
                {
                    User_Handler.WriteLine($"{s}");
                }

                ids = Block_Handler.FindBlockByName(blockNames);
            }
            else
            {
                // Any text that is not one of the two keywords is taken as a single block name.
                string blockName = pstrres.StringResult;
                ids = Block_Handler.FindBlockByName(blockName);
            }
            User_Handler.SetSelection(ids.ToArray());
            // custom printing function.            
            PrintBlockSummaryByNameAndLayer(ids);
        }

        /// <summary>
        /// Prompts for an attribute tag and then a value, and routes the value to one of four
        /// searches: duplicate detection through the keyword, greater-than, less-than, or a regular
        /// expression match. Comparison results are summarized by block name, regex results by
        /// attribute value.
        /// </summary>
        internal static void FindBlockByAttribute()
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptStringOptions pso = new PromptStringOptions("Please Input the Attribute Tag : ");
            pso.AllowSpaces = false;
            // The last accepted tag is offered as the default, and it is saved back only after
            // passing the blank check below, so a cancelled or empty entry never overwrites it.
            pso.DefaultValue = Properties.Settings.Default.fb_att_tag;

            PromptResult pstrres = editor.GetString(pso);

            if (pstrres.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("No valid attribute");
                return;
            }

            string attTag = pstrres.StringResult;
            if (string.IsNullOrWhiteSpace(attTag))
            {
                User_Handler.WriteLine("No valid attribute");
                return;
            }
            Properties.Settings.Default.fb_att_tag = attTag;
            Properties.Settings.Default.Save();

            PromptKeywordOptions pkwo = new PromptKeywordOptions("Value of Attribute :");
            string kw1 = "CheckDumplicates";
            pkwo.Keywords.Add(kw1);
            pkwo.AllowArbitraryInput = true;
            pkwo.AppendKeywordsToMessage = true;


            PromptResult pkwres = editor.GetKeywords(pkwo);

            if (pkwres.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("No valid value");
                return;

            }

            string value = pkwres.StringResult;

            if (value == kw1)
            {
                FindBlockByAttributeDumplication(attTag);
                return;
            }
            // An empty or whitespace-only entry becomes a pattern that finds blocks whose
            // attribute value is itself empty or whitespace.
            if (string.IsNullOrWhiteSpace(value)) value = "^[\\s]*$";


            try
            {
                // A comparison is recognized by a '>' or '<' directly followed by a number
                // anywhere in the input, and the threshold is the first number found in the input.
                // For example '>-2.5' searches for values above -2.5. Because '>' is tested first,
                // input containing both forms is treated as greater-than.
                string pnumber = @"[+-]?\d+(\.\d+)?";

                var patternLarger = new Regex(">" + pnumber);
                var patternSmaller = new Regex("<" + pnumber);
                var pnr = new Regex(pnumber, RegexOptions.IgnorePatternWhitespace);

                var result = new List<ObjectId>();
                if (patternLarger.IsMatch(value))
                {
                    var num = pnr.Match(value).Value;
                    User_Handler.WriteLine($"searching for attribute {attTag} > {num}.");
                    // Invariant culture makes '.' the decimal separator whatever the system
                    // locale, matching the pattern that extracted the number.
                    result = Block_Handler.FindBlockByAttribute(attTag, GetStringNumberTester(Double.Parse(num, CultureInfo.InvariantCulture), true));
                    PrintBlockSummaryByName(result);
                }
                else if (patternSmaller.IsMatch(value))
                {
                    var num = pnr.Match(value).Value;
                    User_Handler.WriteLine($"searching for attribute {attTag} < {num}.");
                    result = Block_Handler.FindBlockByAttribute(attTag, GetStringNumberTester(Double.Parse(num, CultureInfo.InvariantCulture), false));
                    PrintBlockSummaryByName(result);
                }
                else
                {

                    // Any other input is a case-sensitive regular expression. A malformed pattern
                    // throws an exception derived from ArgumentException, which the handler below
                    // reports.
                    var pattern = new Regex(value);
                    User_Handler.WriteLine($"searching for attribute {attTag} = {value}.");
                    result = Block_Handler.FindBlockByAttribute(attTag, pattern);
                    PrintBlockSummaryByAttributeValue(result, attTag);
                }

                // Selection is set for all three branches; an invalid regular expression skips it
                // and ends in the handler below.
                User_Handler.SetSelection(result.ToArray());
            }
            catch (ArgumentException ae)
            {
                User_Handler.WriteLine($"Invalid Input : {ae.Message}");
                return;
            }
        }

        /// <summary>
        /// Scans model space blocks, groups their ids by the text of the given attribute, and
        /// selects every block whose value occurs more than once; blocks lacking the attribute are
        /// ignored. For example values A1, A1 and B2 report A1 and select those two blocks.
        /// </summary>
        internal static void FindBlockByAttributeDumplication(string attTag)
        {

            var blockAttributes = new Dictionary<string, List<ObjectId>>();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {

                    var ids = Block_Handler.GetBlocksInModelSpace();

                    // The finally block commits the transaction even on this early return or after
                    // an exception, and in both cases nothing is selected.
                    if (ids is null) return;

                    foreach (ObjectId id in ids)
                    {
                        var a = Block_Handler.GetAttribute(id, attTag);
                        if (!(a is null))
                        {
                            // Keys use the dictionary's default ordinal comparison, so values
                            // differing only in case or surrounding spaces count as distinct.
                            if (blockAttributes.ContainsKey(a))
                            {
                                blockAttributes[a].Add(id);
                            }
                            else
                            {
                                blockAttributes.Add(a, new List<ObjectId> { id });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    User_Handler.WriteLine(e.Message);
                    return;
                }

                finally
                {
                    trans.Commit();
                }
                var list = new List<ObjectId>();

                foreach (var key in blockAttributes.Keys)
                {
                    if (blockAttributes[key].Count > 1)
                    {
                        User_Handler.WriteLine($"Dumplicates Found : {key}");
                        list.AddRange(blockAttributes[key]);
                    }
                }
                Utils.SelectObjects(list.ToArray());
            }
        }

        /// <summary>
        /// Passes the typed text to Block_Handler as entered and selects whatever it returns;
        /// spaces are allowed in the input.
        /// </summary>
        internal static void FindBlockByHandle()
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptStringOptions pso = new PromptStringOptions("Input the handle value : ");
            pso.AllowSpaces = true;

            PromptResult pstrres = editor.GetString(pso);

            if (pstrres.Status != PromptStatus.OK || string.IsNullOrWhiteSpace(pstrres.StringResult))
            {
                User_Handler.WriteLine("No valid value");
                return;
            }


            var result = Block_Handler.FindBlockByHandle(pstrres.StringResult);
            User_Handler.SetSelection(result.ToArray());
        }

        /// <summary>
        /// Selects model space block references whose stored color index equals the entered value;
        /// other entity types fail the cast and are skipped.
        /// </summary>
        internal static void FindBlockByColor()
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptIntegerOptions pio = new PromptIntegerOptions("Please Input the Color Code : ");

            pio.AllowArbitraryInput = false;
            pio.AllowNegative = false;
            pio.AllowZero = true;
            pio.AllowNone = false;

            PromptIntegerResult pires = editor.GetInteger(pio);

            if (pires.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("No valid attribute");
                return;
            }

            int value = pires.Value;

            // Negative numbers are already refused by the prompt, so this bound leaves 0 to 256
            // accepted. ColorIndex is compared as stored, so a block set to ByLayer matches 256
            // rather than its layer's color.
            if (value > 256)
            {
                User_Handler.WriteLine("Invalid Color Code 0 - 256");
                return;
            }

            var db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in ms)
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (ent == null) continue;

                    int ci = ent.ColorIndex;

                    if (ci == value)
                    {
                        result.Add(id);
                    }
                }
                tr.Commit();
            }
            Utils.SelectObjects(result.ToArray());
        }

        /// <summary>
        /// Selects model space block references whose insertion elevation lies within 0.01 drawing
        /// units of the entered value.
        /// </summary>
        internal static void FindBlockByElevation()
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptDoubleOptions pdo = new PromptDoubleOptions("Please Input the Elevation : ");

            pdo.AllowArbitraryInput = false;
            pdo.AllowNegative = true;
            pdo.AllowZero = true;
            pdo.AllowNone = false;

            PromptDoubleResult pdres = editor.GetDouble(pdo);

            if (pdres.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("No valid attribute");
                return;
            }

            double value = pdres.Value;


            var db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in ms)
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (ent == null) continue;

                    // The origin of the block transform is the insertion point in world
                    // coordinates, so its Z is the elevation.
                    var ele = ent.BlockTransform.CoordinateSystem3d.Origin.Z;

                    // The test is strict: for an entry of 10, a block at 10.005 matches and one at
                    // 10.02 does not.
                    if (Math.Abs(ele - value) < 0.01)
                    {
                        result.Add(id);
                    }
                }
                tr.Commit();
            }
            Utils.SelectObjects(result.ToArray());
        }

        /// <summary>
        /// Selects every model space entity, not only blocks, whose layer name equals the typed
        /// name ignoring case, so 'walls' matches WALLS; there is no wildcard or partial match. A
        /// cancelled or blank entry returns silently.
        /// </summary>
        internal static void FindBlockByLayer()
        {
            if (!User_Handler.TryGetString("Please specify layer for entities : ", out string value) || string.IsNullOrWhiteSpace(value)) return;

            var db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in ms)
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null) continue;

                    if (string.Compare(ent.Layer, value, true) == 0)
                    {
                        result.Add(id);
                    }
                }
                tr.Commit();
            }
            Utils.SelectObjects(result.ToArray());
        }

        /// <summary>
        /// Selects every 3D solid in model space without prompting.
        /// </summary>
        internal static void FindSolid()
        {
            var db = HostApplicationServices.WorkingDatabase;
            var result = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in ms)
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead) as Solid3d;
                    if (ent == null) continue;

                    result.Add(id);
                }

                tr.Commit();
            }
            Utils.SelectObjects(result.ToArray());
        }

        /// <summary>
        /// Counts the given blocks by the value of one attribute and prints a sorted two-column
        /// table. A block without the attribute is counted under an empty value, so it still
        /// appears as a blank row.
        /// </summary>
        internal static void PrintBlockSummaryByAttributeValue(IEnumerable<ObjectId> ids, string attributeTag)
        {
            if (ids is null) return;

            Dictionary<string, int> dict = new Dictionary<string, int>();



            foreach (ObjectId id in ids)
            {
                var attValue = Block_Handler.GetAttribute(id, attributeTag);
                if (attValue is null) attValue = "";
                dict[attValue] = dict.ContainsKey(attValue) ? dict[attValue] + 1 : 1;
            }

            // The total is printed before the empty check, so an empty result still reports 0
            // entities and no header.
            User_Handler.WriteLine($"{ids.Count()} Entity Selected.");

            var keys = dict.Keys.ToList();

            if (dict.Count == 0) return;

            // Keys sort with the default string comparer. The -30 and -20 alignments left-justify
            // columns of 30 and 20 characters, and longer values push the next column right.
            keys.Sort();



            User_Handler.WriteLine($"{"attribute",-30}{"Occurances",-20}");

            foreach (string key in keys)
            {
                User_Handler.WriteLine($"{key,-30}{dict[key],-20}");
            }
            User_Handler.WriteLine("");
        }
        /// <summary>
        /// Counts blocks per upper-cased name, so names differing only in case share a row, and
        /// prints them sorted with the same layout as the attribute summary.
        /// </summary>
        internal static void PrintBlockSummaryByName(IEnumerable<ObjectId> ids)
        {
            if (ids is null) return;

            Dictionary<string, int> dict = new Dictionary<string, int>();

            foreach (ObjectId id in ids)
            {
                string name = Block_Handler.GetBlockName(id, true).ToUpper();
                dict[name] = dict.ContainsKey(name) ? dict[name] + 1 : 1;
            }

            User_Handler.WriteLine($"{ids.Count()} Entity Selected.");

            var keys = dict.Keys.ToList();

            if (dict.Count == 0) return;

            keys.Sort();

            User_Handler.WriteLine($"{"Block Name",-30}{"Occurances",-20}");

            foreach (string key in keys)
            {
                User_Handler.WriteLine($"{key,-30}{dict[key],-20}");
            }
            User_Handler.WriteLine("");
        }

        /// <summary>
        /// Like the name summary, but under each name it prints one row per layer with that layer's
        /// count. The per-name HashSet records which layers occurred so the pair-keyed counts can
        /// be looked up.
        /// </summary>
        internal static void PrintBlockSummaryByNameAndLayer(IEnumerable<ObjectId> ids)
        {
            // The working database is used only to resolve each entity's layer.
            var db = HostApplicationServices.WorkingDatabase;

            if (ids is null) return;

            Dictionary<string, int> dictName = new Dictionary<string, int>();
            Dictionary<string, HashSet<string>> dictLayerSet = new Dictionary<string, HashSet<string>>();
            Dictionary<(string, string), int> dictNameLayer = new Dictionary<(string, string), int>();

            foreach (ObjectId id in ids)
            {
                string name = Block_Handler.GetBlockName(id, true).ToUpper();
                string layer = Layer_Handler.GetLayer(db, id);
                dictName[name] = dictName.ContainsKey(name) ? dictName[name] + 1 : 1;
                // Counts are keyed on the pair of name and layer, so each name lists a count
                // per layer under its total. For example, three DOOR on A and one on B print DOOR
                // 4, then 3 A and 1 B.
                dictNameLayer[(name, layer)] = dictNameLayer.ContainsKey((name, layer)) ? dictNameLayer[(name, layer)] + 1 : 1;

                if (dictLayerSet.ContainsKey(name))
                {
                    dictLayerSet[name].Add(layer);
                }
                else
                {
                    dictLayerSet[name] = new HashSet<string> { layer };
                }
            }

            User_Handler.WriteLine($"{ids.Count()} Entity Selected.");

            var keys = dictName.Keys.ToList();

            if (dictName.Count == 0) return;

            keys.Sort();

            User_Handler.WriteLine($"{"Block Name",-30}{"Occurances",-20}{"Layer",-20}");

            foreach (string key in keys)
            {
                string name = key;
                User_Handler.WriteLine($"{key,-30}{dictName[key],-20}");

                // Layers under a name come from a HashSet, so they print in its enumeration order
                // rather than sorted.
                foreach (string layer in dictLayerSet[name])
                {
                    User_Handler.WriteLine($"{"",-30}{ dictNameLayer[(name, layer)],-20}{layer,-20}");
                }
            }
            User_Handler.WriteLine("");
        }


        /// <summary>
        /// Builds a predicate on attribute text that passes when the first number in it is strictly
        /// above the threshold, or strictly below it when isLarger is false. For example with 10
        /// and isLarger true, '12 mm' passes, while '10' and 'none' fail.
        /// </summary>
        internal static Predicate<string> GetStringNumberTester(double number, bool isLarger)
        {
            return new Predicate<string>(s =>
            {
                // Text with no number fails rather than throwing, and only the first number
                // counts, so '5-8' is judged as 5.
                var p = new Regex(@"[+-]?\s?\d+(\.\d+)?");
                if (!p.IsMatch(s.Trim())) return false;

                var numberStr = p.Match(s).Value;
                // A match that does not parse makes the predicate return false instead of
                // throwing.
                var f = Double.TryParse(numberStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double sd);
                if (!f) return false;

                if (isLarger)
                {
                    return sd > number;
                }
                else
                {
                    return sd < number;
                }

            }
            );
        }
    }
}
