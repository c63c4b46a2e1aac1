using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace File_Functions
{
    public static class File_Handler
    {
        /// <summary>
        /// Asks for a file to open; true only when one was given.
        /// </summary>
        public static bool try_select_a_file(out string fileName, string title, string filter)
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptFileNameResult result = editor.GetFileNameForOpen(new PromptOpenFileOptions(title) { Filter = filter });
            fileName = result.StringResult;
            return result.Status == PromptStatus.OK;
        }
    }
}
