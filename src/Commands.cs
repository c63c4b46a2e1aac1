/*
 * Registers two AutoCAD commands. FB asks the user to pick a search criterion from a keyword
 * prompt and passes control to the matching Find routine. LF takes a selection of entities, keeps
 * those whose layer matches a pattern the user types, hands that subset to SetSelection and prints
 * a summary of it by name and layer.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Linq;
using System.Collections.Generic;
using User_Functions;
using Block_Functions;
using System.Text.RegularExpressions;

namespace Find_Block
{
    public class Commands
    {


        /// <summary>
        /// Runs at most one Find routine per call, chosen by comparing the prompt's string result
        /// against each keyword in turn.
        /// </summary>
        [CommandMethod("FB", CommandFlags.Redraw)]
        public void cmdFB()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            var boundName = "Name";
            var boundAttri = "Attributes";
            var boundHandle = "Handle";
            var boundColor = "Color";
            var boundElev = "Elevation";
            var boundSolid = "Solid";
            var boundLayer = "Layer";

            PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("Critiria of Finding Blocks : By -> ");
            // Free text is accepted by the prompt instead of being refused, so text that is not a
            // keyword reaches the final else branch and is reported there.
            pKeyOpts.AllowArbitraryInput = true;
            pKeyOpts.AllowNone = true;
            pKeyOpts.Keywords.Add(boundName);
            pKeyOpts.Keywords.Add(boundAttri);
            pKeyOpts.Keywords.Add(boundHandle);
            pKeyOpts.Keywords.Add(boundColor);
            pKeyOpts.Keywords.Add(boundElev);
            pKeyOpts.Keywords.Add(boundSolid);
            pKeyOpts.Keywords.Add(boundLayer);

            PromptResult pKeyRes = ed.GetKeywords(pKeyOpts);

            // Equality here is case-sensitive; a chosen keyword comes back as its full keyword
            // name, so only text that differs from every name falls through.
            if (pKeyRes.StringResult == boundName)
            {
                Find.FindBlockByName();
            }
            else if (pKeyRes.StringResult == boundAttri)
            {
                Find.FindBlockByAttribute();
            }
            else if (pKeyRes.StringResult == boundHandle)
            {
                Find.FindBlockByHandle();
            }
            else if (pKeyRes.StringResult == boundColor)
            {
                Find.FindBlockByColor();
            }
            else if (pKeyRes.StringResult == boundElev)
            {
                Find.FindBlockByElevation();
            }
            else if (pKeyRes.StringResult == boundSolid)
            {
                Find.FindSolid();
            }
            else if (pKeyRes.StringResult == boundLayer)
            {
                Find.FindBlockByLayer();
            }
            else
            {
                User_Handler.WriteLine("No Valid Input");
                return;
            }
        }

        [CommandMethod("LF", CommandFlags.Redraw)]
        public void cmdLF()
        {
            ObjectId[] qb;

            // Each prompt ends the command early when it does not succeed, so no filtering or
            // selection happens without both inputs.
            if (!User_Handler.TrySelectEntities("Please select blocks to filter :  ", out qb))
                return;

            string layerReg;
            if (!User_Handler.TryGetString("Please input regex for layer : ", out layerReg))
                return;

            // IgnoreCase makes the layer pattern match regardless of capitalisation; text the user
            // types that is not a valid pattern is reported and ends the command.
            Regex layerRegex;
            try
            {
                layerRegex = new Regex(layerReg, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException ae)
            {
                User_Handler.WriteLine($"Invalid Input : {ae.Message}");
                return;
            }

            var qbList = qb.ToList();

            List<ObjectId> selObjList;
            // FilterByLayer takes a list of patterns, so the single pattern is wrapped in a
            // one-element list.
            var regexList = new List<Regex> { layerRegex };
            selObjList = Block_Handler.FilterBlocks(qbList, Block_Handler.FilterByLayer(regexList));

            // An empty filter result still reaches both SetSelection and the summary.
            User_Handler.SetSelection(selObjList.ToArray());

            //write out summary
            Find.PrintBlockSummaryByNameAndLayer(selObjList);
        }











    }
}
