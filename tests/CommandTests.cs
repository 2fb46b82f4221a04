using System;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;
using ZCAD2021P;

namespace MRP2_SetPDF.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Created once, when the class is first used, under a fresh GUID name, so every test in a
        /// run shares it but separate runs don't collide.
        /// </summary>
        private static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        // 如同在 ZWCAD 中：加载插件，把 Xrecord 存入图形，按名运行命令
        private static void Run(params string[] args)
        {
            // Host arguments are: plug-in path, command name, then an optional Xrecord key
            // followed by its values, all stored as strings.
            ZwCAD.Host.Main(new[] { typeof(PdfMergeCommands).Assembly.Location }.Concat(args).ToArray());
        }

        private static string MakePdf(string name, params int[] rotations)
        {
            string path = Path.Combine(dir, name);
            PdfDocument document = new PdfDocument();
            // Adds one page per rotation given, so ("a.pdf", 0, 0) yields two unrotated pages.
            foreach (int rotation in rotations) document.AddPage().Rotate = rotation;
            document.Save(path);
            return path;
        }

        [Fact]
        public void Merge_CopiesEveryPageWithItsBookmark()
        {
            string output = Path.Combine(dir, "merged.pdf");
            Run("M_PDF_Merge", "Merge_Infor", "2", output, MakePdf("a.pdf", 0, 0), "A", MakePdf("b.pdf", 0), "B");
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(output);
            Assert.Equal(3, reader.NumberOfPages);
            // iTextSharp reports each bookmark's Page as the page number followed by its fit mode.
            // a.pdf's two pages both take title A, and b.pdf's page becomes page 3 with title B.
            Assert.Equal(new[] { "A 1 Fit", "A 2 Fit", "B 3 Fit" }, iTextSharp.text.pdf.SimpleBookmark.GetBookmark(reader).Select(b => b["Title"] + " " + b["Page"]));
            reader.Close();
        }

        [Fact]
        public void Merge_NoPages_QuitsAndWritesNothing()
        {
            string output = Path.Combine(dir, "none.pdf");
            StringWriter console = new StringWriter();
            // This redirect lasts for the whole process and is not restored. The stub editor
            // writes through Console, so the command's message is captured here.
            Console.SetOut(console);
            Run("M_PDF_Merge", "Merge_Infor", "0", output);
            Assert.Contains("Pdf Page Num = 0 ! Quit！", console.ToString());
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void Rotate_TurnsEveryPageOfAMergeInTheSameSession()
        {
            string output = Path.Combine(dir, "turned.pdf");
            Run("M_PDF_Merge", "Merge_Infor", "1", output, MakePdf("c.pdf", 0, 270), "C");
            Run("M_PDF_Rotate", "PDF_Rotate_Flag", "180", output);
            PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(output, PdfDocumentOpenMode.Import);
            // The expected values are each page's own rotation plus 180, modulo 360: 0 becomes
            // 180, and 270 becomes 450, which is 90.
            Assert.Equal(new[] { 180, 90 }, document.Pages.Cast<PdfPage>().Select(p => p.Rotate));
        }

        [Fact]
        public void Rotate_NoFlag_LeavesTheFileUnchanged()
        {
            string path = MakePdf("d.pdf", 90);
            byte[] before = File.ReadAllBytes(path);
            // Only the command name is passed, so no Xrecord is stored. The command sees these
            // static fields, which other tests in the same process may also have left set.
            PdfRotateCommands.m_rotationDegreesClockwise = 90;
            PdfRotateCommands.m_inputPdf_FileName = path;
            Run("M_PDF_Rotate");
            Assert.Equal(before, File.ReadAllBytes(path));
        }
    }
}
