/*
 * Wraps the active document's editor for command-line output, entity selection, free text input
 * and setting the current selection. The Editor property looks up the active document on every
 * use, so each call goes to whichever document is active at that moment. The Try methods return
 * true only for an OK status; otherwise ids is an empty array and value keeps whatever string the
 * prompt returned.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace User_Functions
{
    /// <summary>
    /// Talks to the user through the active document's editor.
    /// </summary>
    public static class User_Handler
    {
        private static Editor Editor => Application.DocumentManager.MdiActiveDocument.Editor;

        public static void WriteLine(string text)
        {
            Editor.WriteMessage(text + "\n");
        }

        public static bool TrySelectEntities(string prompt, out ObjectId[] ids)
        {
            PromptSelectionResult result = Editor.GetSelection(new PromptSelectionOptions { MessageForAdding = prompt });
            ids = result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : new ObjectId[0];
            return result.Status == PromptStatus.OK;
        }

        public static bool TryGetString(string prompt, out string value)
        {
            PromptResult result = Editor.GetString(new PromptStringOptions(prompt) { AllowSpaces = true });
            value = result.StringResult;
            return result.Status == PromptStatus.OK;
        }

        public static void SetSelection(ObjectId[] ids)
        {
            Editor.SetImpliedSelection(ids);
        }
    }
}
