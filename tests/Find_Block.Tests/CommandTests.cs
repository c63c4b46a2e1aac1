using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;

namespace Find_Block.Tests
{
    /// <summary>
    /// Types each command and its answers at the AutoCAD stand-in's command line, with the plug-in
    /// loaded from its DLL, and reads what was selected and written.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Four block references and a solid sit in model space, and one DOOR reference sits in
        /// paper space. Layers differ in case, z is 0, 3 or 3.005, and the WIDTH values include
        /// "900 mm" and "none", so each search picks a different subset.
        /// </summary>
        private const string Drawing =
            "Model|INSERT|1A|A-DOOR|1|0,0,0|DOOR|TAG=D1;WIDTH=900 mm\n" +
            "Model|INSERT|1B|a-door|2|5,0,0|DOOR|TAG=D2;WIDTH=850\n" +
            "Model|INSERT|1C|A-WINDOW|3|0,5,3|WINDOW|TAG=W1;WIDTH=1200\n" +
            "Model|INSERT|1D|E-LIGHT|1|2,2,3.005|LAMP|TAG=D1;WIDTH=none\n" +
            "Model|3DSOLID|2A|A-DOOR|1|1,1,0\n" +
            "Paper|INSERT|3A|TITLE|7|0,0,3|DOOR|TAG=T1;WIDTH=2000\n";

        /// <summary>
        /// GetTempFileName creates the file, which is then overwritten; the files are left behind
        /// after the tests.
        /// </summary>
        private static string TempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static string Run(string typed)
        {
            var output = new StringWriter();
            // Each Run reads a fresh copy of Drawing, so commands only affect one another within a
            // single typed script.
            Application.Run(TempFile(Drawing), typeof(Commands).Assembly.Location, new StringReader(typed), output, true);
            return output.ToString().Replace("\r", "");
        }

        [Fact]
        public void NameSelectsModelAndPaperSpaceReferencesAndPrintsLayers()
        {
            // "Door" matches DOOR ignoring case, giving model-space 1A and 1B plus paper-space 3A,
            // while WINDOW and LAMP are left out.
            string output = Run("fb\nName\nDoor\n");
            Assert.Contains("Selected 3: 1A 1B 3A\n3 Entity Selected.\n", output);
            Assert.Contains("DOOR                          3", output);
            Assert.Contains("                              1                   TITLE", output);
        }

        [Fact]
        public void NameRegexFileReportsAnInvalidLineAndSearchesTheOthers()
        {
            // "[bad" is reported while the other lines still run: "^DOO" hits 1A, 1B and 3A,
            // "doors" hits nothing, and "lamp$" hits LAMP's 1D, which shows the match ignores
            // case.
            string patterns = TempFile("^DOO,doors\n[bad\nlamp$\n");
            string output = Run($"FB\nName\nRegexFile\n{patterns}\n");
            Assert.Contains("Error in File 1 : [bad", output);
            Assert.Contains("Selected 4: 1A 1B 1D 3A", output);
        }

        [Fact]
        public void NameFileSelectsEachListedName()
        {
            // "window,x" gives two names: WINDOW selects 1C, x matches nothing, and Lamp selects
            // 1D.
            string names = TempFile("window,x\nLamp\n");
            Assert.Contains("Selected 2: 1C 1D", Run($"FB\nName\nNameFile\n{names}\n"));
        }

        [Fact]
        public void AttributeRegexSelectsMatchesAndKeepsTheTagForNextTime()
        {
            // ^D matches D1, D2 and D1 on 1A, 1B and 1D, so D1 is counted twice, and paper-space
            // T1 is not searched. An empty answer at the tag prompt in the second FB reuses TAG,
            // and W\d then picks W1 on 1C.
            string output = Run("FB\nAttributes\nTAG\n^D\nFB\nAttributes\n\nW\\d\n");
            Assert.Contains("D1                            2", output);
            Assert.Contains("Selected 3: 1A 1B 1D", output);
            Assert.Contains("searching for attribute TAG = W\\d.", output);
            Assert.Contains("Selected 1: 1C", output);
        }

        [Fact]
        public void AttributeNumbersCompareStrictlyAndSkipTextWithoutDigits()
        {
            // For >850, 900 (from "900 mm") and 1200 pass, 850 fails the strict comparison, and
            // "none" is skipped; for <900, only 1B's 850 passes.
            string output = Run("FB\nAttributes\nWIDTH\n>850\nFB\nAttributes\nWIDTH\n<900\n");
            Assert.Contains("DOOR                          1", output);
            Assert.Contains("Selected 2: 1A 1C", output);
            Assert.Contains("searching for attribute WIDTH < 900.", output);
            Assert.Contains("Selected 1: 1B", output);

            // The limit is read with a point whatever the user's culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE a point is a group separator, so culture-dependent parsing could read
            // 899.5 as 8995 and select only 1C instead of 1A and 1C.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Contains("> 899.5.\n2 Entity Selected.", Run("FB\nAttributes\nWIDTH\n>899.5\n"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AttributeCheckDumplicatesSelectsRepeatedValues()
        {
            // The model-space TAG values are D1, D2, W1 and D1, so only D1 repeats, on 1A and 1D.
            string output = Run("FB\nAttributes\nTAG\nCheckDumplicates\n");
            Assert.Contains("Dumplicates Found : D1", output);
            Assert.Contains("Selected 2: 1A 1D", output);
        }

        [Fact]
        public void AttributeInvalidRegexIsReported()
        {
            // "[" opens a character set that is never closed, so the pattern cannot be built.
            Assert.Contains("Invalid Input", Run("FB\nAttributes\nTAG\n[\n"));
        }

        [Fact]
        public void HandleSelectsOnlyTheBlockReferencesNamed()
        {
            // Handles are resolved directly, so paper-space 3A is found; 2A is a solid and FF is
            // not in the drawing.
            Assert.Contains("Selected 2: 1C 3A", Run("FB\nHandle\n1C,3A 2A FF\n"));
        }

        [Fact]
        public void ColorSelectsReferencesOfThatIndexAndRefusesOver256()
        {
            // 300 is refused, and colour 1 then picks 1A and 1D; the solid 2A also has colour 1
            // but is not a block reference.
            string output = Run("FB\nColor\n300\nFB\nColor\n1\n");
            Assert.Contains("Invalid Color Code 0 - 256", output);
            Assert.Contains("Selected 2: 1A 1D", output);
        }

        [Fact]
        public void ElevationSelectsWithinTolerance()
        {
            // 1C at z 3 and 1D at z 3.005 pass, so the tolerance is at least 0.005; 3A at z 3 is
            // in paper space.
            Assert.Contains("Selected 2: 1C 1D", Run("FB\nElevation\n3\n"));
        }

        [Fact]
        public void SolidSelectsModelSpaceSolids()
        {
            Assert.Contains("Selected 1: 2A", Run("FB\nSolid\n"));
        }

        [Fact]
        public void LayerSelectsEveryEntityOnItIgnoringCase()
        {
            // Unlike the block searches, this takes any entity, so the solid 2A comes back along
            // with both layer spellings.
            Assert.Contains("Selected 3: 1A 1B 2A", Run("FB\nLayer\nA-DOOR\n"));
        }

        [Fact]
        public void ModelSpaceSearchesSkipPaperSpace()
        {
            // 3A is the only entity with colour 7, layer TITLE or value T1, and it lies in paper
            // space, so each of the three searches prints "Selected 0:".
            string output = Run("FB\nColor\n7\nFB\nLayer\nTITLE\nFB\nAttributes\nTAG\nT1\n");
            Assert.DoesNotContain("3A", output);
            Assert.Equal(3, output.Split("Selected 0:").Length - 1);
        }

        [Fact]
        public void LayerFilterKeepsOnlyMatchingBlocks()
        {
            // ALL gives every model-space entity; "^a-d" keeps 1A and 1B on both layer spellings
            // and drops the solid 2A, and "[a" is reported as invalid.
            string output = Run("LF\nALL\n^a-d\nLF\nALL\n[a\n");
            Assert.Contains("Selected 2: 1A 1B\n2 Entity Selected.\n", output);
            Assert.Contains("                              1                   a-door", output);
            Assert.Contains("Invalid Input : Invalid pattern '[a'", output);
        }

        [Fact]
        public void AnswerThatIsNoKeywordIsRefused()
        {
            // Blocks is not one of FB's keywords.
            Assert.Contains("No Valid Input", Run("FB\nBlocks\n"));
        }
    }
}
