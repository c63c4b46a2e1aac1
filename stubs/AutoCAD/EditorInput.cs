// Stand-in for AutoCAD: Autodesk.AutoCAD.EditorInput, an editor that answers each prompt from typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        None,
        Cancel,
        Error
    }

    public class PromptOptions
    {
        public PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message)
        {
        }

        public List<string> Keywords { get; } = new List<string>();
        public bool AllowArbitraryInput { get; set; }
        public bool AllowNone { get; set; }
        public bool AppendKeywordsToMessage { get; set; } = true;
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message)
        {
        }

        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
    }

    public class PromptNumericalOptions : PromptOptions
    {
        public PromptNumericalOptions(string message) : base(message)
        {
        }

        public bool AllowArbitraryInput { get; set; }
        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public bool AllowNone { get; set; }
    }

    public class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message)
        {
        }
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message)
        {
        }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptOpenFileOptions : PromptOptions
    {
        public PromptOpenFileOptions(string message) : base(message)
        {
        }

        public string Filter { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, double value) : base(status, null)
        {
            Value = (int)value;
        }

        public int Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status, null)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptFileNameResult : PromptResult
    {
        internal PromptFileNameResult(PromptStatus status, string fileName) : base(status, fileName)
        {
        }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds()
        {
            return ids;
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly bool echo;

        internal Editor(TextReader input, TextWriter output, bool echo)
        {
            this.input = input;
            this.output = output;
            this.echo = echo;
        }

        public void WriteMessage(string message)
        {
            output.Write(message);
        }

        /// <summary>Writes the prompt and reads the answer; null at the end of input. Typed answers that
        /// do not come from a terminal are echoed, so that the output reads as a command line.</summary>
        internal string Ask(string message)
        {
            output.Write(message);
            string line = input.ReadLine();
            if (echo) output.WriteLine(line ?? "");
            return line?.Trim();
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string message = options.Message + (options.AppendKeywordsToMessage ? "[" + string.Join("/", options.Keywords) + "] " : "");
            while (true)
            {
                string line = Ask(message);
                if (line == null) return new PromptResult(PromptStatus.Cancel, null);
                string keyword = options.Keywords.FirstOrDefault(k => string.Equals(k, line, StringComparison.OrdinalIgnoreCase));
                if (keyword != null) return new PromptResult(PromptStatus.OK, keyword);
                if (line == "" && options.AllowNone) return new PromptResult(PromptStatus.None, "");
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, line);
                output.WriteLine("Invalid option keyword.");
            }
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string line = Ask(options.Message);
            if (line == null) return new PromptResult(PromptStatus.Cancel, null);
            if (!options.AllowSpaces) line = line.Split(' ')[0];
            return new PromptResult(PromptStatus.OK, line == "" ? options.DefaultValue : line);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            PromptStatus status = GetNumber(options, true, out double value);
            return new PromptIntegerResult(status, value);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            PromptStatus status = GetNumber(options, false, out double value);
            return new PromptDoubleResult(status, value);
        }

        private PromptStatus GetNumber(PromptNumericalOptions options, bool integer, out double value)
        {
            value = 0;
            while (true)
            {
                string line = Ask(options.Message);
                if (line == null) return PromptStatus.Cancel;
                if (line == "" && options.AllowNone) return PromptStatus.None;
                bool parsed;
                if (integer)
                {
                    parsed = int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole);
                    value = whole;
                }
                else
                {
                    parsed = double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                }
                if (!parsed) output.WriteLine(integer ? "Requires an integer value." : "Requires numeric value.");
                else if (value < 0 && !options.AllowNegative) output.WriteLine("Value must be positive.");
                else if (value == 0 && !options.AllowZero) output.WriteLine("Value must not be zero.");
                else return PromptStatus.OK;
            }
        }

        /// <summary>
        /// AutoCAD lets the user pick objects, but this stub reads one line instead: ALL adds every
        /// model-space entity, and each hexadecimal handle found in the database is added once, so
        /// "ALL 1A" still lists 1A once. A line that yields no ids gives Error with no set.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string line = Ask(options.MessageForAdding);
            if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            Database db = HostApplicationServices.WorkingDatabase;
            var ids = new List<ObjectId>();
            if (line.Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                var blockTable = (BlockTable)db.BlockTableId.Target;
                ids.AddRange((BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].Target);
            }
            foreach (string part in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (long.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle)
                    && db.TryGetObjectId(new Handle(handle), out ObjectId id) && !ids.Contains(id)) ids.Add(id);
            }
            if (ids.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }

        /// <summary>
        /// AutoCAD may show a file dialog that applies Filter, but this stub ignores Filter, takes
        /// the typed line as the name, and treats an empty line or the end of input as Cancel.
        /// </summary>
        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions options)
        {
            string line = Ask(options.Message);
            if (string.IsNullOrEmpty(line)) return new PromptFileNameResult(PromptStatus.Cancel, null);
            return new PromptFileNameResult(PromptStatus.OK, line);
        }

        /// <summary>Makes ids the current selection and shows it as AutoCAD highlights it.</summary>
        public void SetImpliedSelection(ObjectId[] ids)
        {
            // This stub stores nothing and only prints the handles, whereas AutoCAD makes the ids
            // the pickfirst set that the next command can use.
            output.WriteLine($"Selected {ids.Length}: " + string.Join(" ", ids.Select(id => id.Handle)));
        }
    }
}
