/*
 * Rotates every page of a PDF in place by an angle stored in the drawing. The M_PDF_Rotate command
 * reads the angle and the file path from the PDF_Rotate_Flag xrecord into two static fields. Only
 * if that read succeeds does it open the file with PdfSharp, add the angle to each page's rotation
 * and save over the same file.
 */
using System;
using System.Linq;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ZCAD2021P
{
    public class PdfRotateCommands
    {
        public static int m_rotationDegreesClockwise;
        public static string m_inputPdf_FileName;

        /// <summary>
        /// Returns true only when the xrecord exists and holds at least one value. The first value
        /// sets the angle, the second sets the path, and later values are ignored.
        /// </summary>
        private static bool Infor_Read()
        {
            bool ret = false;

            { 
                Document doc = Application.DocumentManager.MdiActiveDocument;//获取当前图形对象     
                Database db = doc.Database;
                Editor ed = doc.Editor;
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    DBDictionary nod = (DBDictionary)acTrans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                    if (nod.Contains("PDF_Rotate_Flag"))
                    {
                        DBDictionary myDictionary = acTrans.GetObject(nod.GetAt("PDF_Rotate_Flag"), OpenMode.ForRead) as DBDictionary;
                        Xrecord myXrecord = acTrans.GetObject(myDictionary.GetAt("PDF_Rotate_Flag"), OpenMode.ForRead) as Xrecord;
                        int ii = 0;
                        ResultBufferEnumerator enumerator = myXrecord.Data.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            TypedValue value = enumerator.Current;
                            if (ii == 0) m_rotationDegreesClockwise = Convert.ToInt32(value.Value);
                            else if (ii == 1) m_inputPdf_FileName = Convert.ToString(value.Value);
                            ii++;
                            ret = true;
                        }
                    }

                    acTrans.Commit();
                }
            }

            return ret;
        }

        private static void RotatePdf()
        {
            PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(m_inputPdf_FileName, PdfDocumentOpenMode.Modify);

            for (int i = 0; i < document.PageCount; ++i)
            {
                PdfPage page = document.Pages[i];
                // Adds to the page's existing rotation and wraps at 360; for example, a page
                // already at 270 turned by 180 becomes 90.
                page.Rotate = (page.Rotate + m_rotationDegreesClockwise) % 360;
            }

            // Saving to the input path replaces the original file.
            document.Save(m_inputPdf_FileName);
            document.Close();
        }

        [CommandMethod("M_PDF_Rotate")]
        public void M_PDF_Rotate() // This method can have any name
        {
            if (!Infor_Read()) return;

            RotatePdf();
        }
    }

}
