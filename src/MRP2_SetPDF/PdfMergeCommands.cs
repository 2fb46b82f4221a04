/*
 * Combines several PDF files listed in the drawing into one PDF with bookmarks. The M_PDF_Merge
 * command first reads a count, an output path and alternating file/name pairs from the Merge_Infor
 * xrecord in the drawing's named objects dictionary. It then copies every page of each listed
 * file, in order, into the output with iTextSharp's PdfCopy. Each copied page gets an outline
 * entry titled with its source file's name. A file that fails to open stops the merge and deletes
 * the partial output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ZCAD2021P
{
    public class PdfMergeCommands
    {        
        /// <summary>
        /// Fills the caller's variables from the xrecord values in sequence: value 0 is the count,
        /// value 1 is the output path, then even positions go to files and odd ones to names. So
        /// positions 2, 3, 4 and 5 land in files[0], names[0], files[1] and names[1]. When the
        /// dictionary is absent nothing is written and the caller's defaults stay.
        /// </summary>
        public void Merge_Information_Read(ref int Plot_Num, ref string outputFile, string[] files, string[] names)
        { 
            ZwSoft.ZwCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;//获取当前图形对象     
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                
                DBDictionary nod = (DBDictionary)acTrans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (nod.Contains("Merge_Infor"))
                {
                    DBDictionary myDictionary = acTrans.GetObject(nod.GetAt("Merge_Infor"), OpenMode.ForRead) as DBDictionary;
                    Xrecord myXrecord = acTrans.GetObject(myDictionary.GetAt("Merge_Infor"), OpenMode.ForRead) as Xrecord;
                    int ii = 0;
                    ResultBufferEnumerator enumerator = myXrecord.Data.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        TypedValue value = enumerator.Current;
                        if (ii == 0) Plot_Num = Convert.ToInt32(value.Value);
                        else if (ii == 1) outputFile = Convert.ToString(value.Value);
                        else if (ii % 2 == 0) files[ii / 2 - 1] = Convert.ToString(value.Value);
                        else names[ii / 2 - 1] = Convert.ToString(value.Value);
                        ii++; 
                    }
                }

                acTrans.Commit();
            }
        }

        private static void MergePdfFiles(string[] sourcePdfs, string[] names, int Plot_Num, string outputPdf)//将多个pdf文件合并成一个文件
        {
            PdfReader reader = null;
            iTextSharp.text.Document document = new iTextSharp.text.Document();  //要输出的pdf文档对象  
            PdfImportedPage newPage = null;
            PdfCopy writer = null;  //pdf页面复制工具，负责从一个pdf文档拷贝页面到另一个文档里
            System.IO.FileStream output = null;
            int pageCount = 0;
            List<System.util.INullValueDictionary<string, object>> outlines = new List<System.util.INullValueDictionary<string, object>>();
            // Plot_Num, not the array length, bounds the loop, because the caller's arrays are
            // larger than the number of entries read.
            for (int j = 0; j < Plot_Num; j++)//读取每一个pdf文档，拷贝每一页到输出文档里
            {
                try
                {
                    reader = new PdfReader(sourcePdfs[j]);  //打开pdf文档 
                }
                catch
                {
                    // An open failure closes what has been written, removes the partial output
                    // file and stops, so no half-merged PDF is left behind.
                    document.Close();
                    output?.Close();
                    System.IO.File.Delete(outputPdf);
                    System.Windows.Forms.MessageBox.Show("文件< " + sourcePdfs[j] + " >出错，无法合并!\n\n可能原因：\n\n      1、该文件生成出错\n\n      2、电脑上装有加密软件，导致该文件被加密", "MPR2提示");
                    return;
                }
                reader.ConsolidateNamedDestinations();
                int pageCountcurr = reader.NumberOfPages;
                // The output document and writer are created only after the first source is open,
                // so the output's initial page size comes from that file's first page, rotation
                // included.
                if (j == 0)
                {
                    document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(1));
                    writer = new PdfCopy(document, output = new System.IO.FileStream(outputPdf, System.IO.FileMode.Create));
                    document.Open();  //打开输出文档对象  
                }
                for (int i = 1; i <= pageCountcurr; i++)
                {
                    newPage = writer.GetImportedPage(reader, i);
                    writer.AddPage(newPage);
                    pageCount++;
                    // Each copied page gets its own bookmark, pointing at its 1-based position in
                    // the merged file. If the first source has 2 pages and the second has 3, the
                    // bookmarks target pages 1–2 titled names[0] and pages 3–5 titled names[1].
                    System.util.NullValueDictionary<string, object> outP1 = new System.util.NullValueDictionary<string, object>
                    {
                        {"Action","GoTo"},
                        {"Title",names[j]},
                        {"Page", pageCount.ToString() + " Fit"}
                    };
                    outlines.Add(outP1);
                }
                reader.Close();
            }

            writer.Outlines = outlines;
            // Makes viewers open the result with the bookmark panel shown.
            writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;
            document.Close();
            output.Close();
        }

        [CommandMethod("M_PDF_Merge")]
        public void M_PDF_Merge() // This method can have any name
        {
            ZwSoft.ZwCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;//获取当前图形对象     
            Database db = doc.Database;
            Editor ed = doc.Editor;


            int Plot_Num = 0;
            string outputFile = "";
            // Room for up to 2000 file/name pairs read from the xrecord.
            string[] files = new string[2000];
            string[] names = new string[2000];

            Merge_Information_Read(ref Plot_Num, ref outputFile, files, names);

            // A zero count also covers a drawing with no Merge_Infor dictionary, since the reader
            // then leaves Plot_Num untouched.
            if(Plot_Num <= 0)
            {
                ed.WriteMessage("\nPdf Page Num = 0 ! Quit！\n");
                return;
            }
            MergePdfFiles(files, names, Plot_Num, outputFile);
            return;
        }
    }

}
