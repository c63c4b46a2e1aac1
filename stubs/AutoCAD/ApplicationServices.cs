// Stand-in for AutoCAD: Autodesk.AutoCAD.ApplicationServices and the host's command line, which opens a
// drawing file, loads the plug-in as NETLOAD does and runs the commands typed at its prompt.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Database database, Editor editor)
        {
            Database = database;
            Editor = editor;
        }

        public Database Database { get; }
        public Editor Editor { get; }
    }

    public class DocumentCollection
    {
        private readonly Editor editor;

        internal DocumentCollection(Editor editor)
        {
            this.editor = editor;
        }

        public Document MdiActiveDocument { get; private set; }

        /// <summary>Opens a drawing file as the active document and the working database.</summary>
        public Document Open(string fileName)
        {
            MdiActiveDocument = new Document(Database.Read(fileName), editor);
            HostApplicationServices.WorkingDatabase = MdiActiveDocument.Database;
            return MdiActiveDocument;
        }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get; private set; }

        /// <summary>The command line: usage AutoCAD drawing-file plug-in.dll</summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AutoCAD <drawing file> <plug-in dll>");
                return 2;
            }
            Run(args[0], args[1], Console.In, Console.Out, Console.IsInputRedirected);
            return 0;
        }

        /// <summary>Opens the drawing, loads the plug-in and runs each typed command until the end of input.</summary>
        public static void Run(string drawingFile, string pluginFile, TextReader input, TextWriter output, bool echo)
        {
            DocumentManager = new DocumentCollection(new Editor(input, output, echo));
            Editor editor = DocumentManager.Open(drawingFile).Editor;
            var commands = Assembly.LoadFrom(pluginFile).GetTypes()
                .SelectMany(type => type.GetMethods())
                .Select(method => (method, attribute: method.GetCustomAttribute<CommandMethodAttribute>()))
                .Where(command => command.attribute != null)
                .ToDictionary(command => command.attribute.GlobalName, command => command.method, StringComparer.OrdinalIgnoreCase);
            string name;
            while ((name = editor.Ask("Command: ")) != null)
            {
                if (name == "") continue;
                if (!commands.TryGetValue(name, out MethodInfo method))
                {
                    output.WriteLine($"Unknown command \"{name}\".");
                    continue;
                }
                try
                {
                    method.Invoke(Activator.CreateInstance(method.DeclaringType), null);
                }
                catch (TargetInvocationException e)
                {
                    output.WriteLine("Exception: " + e.InnerException.Message);
                }
            }
        }
    }
}
