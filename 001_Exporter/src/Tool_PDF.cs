/*
 * Writes a chat transcript to a PDF with iTextSharp and can then stamp a tiled image watermark
 * over it. PDFExporterHelper keeps the open Document and PdfWriter in fields, so calls follow an
 * order. StartGeneratePDF opens the file and writes the title, AddSessionHeaderInfo and
 * AddTextMessage add content, and EndGeneratePDF closes it. After that, AddWhaterMark rereads the
 * file and replaces it with a stamped copy. Message bubbles come from ThreadParagraghBorder, a
 * page event whose flags are set before each document.Add and cleared after it.
 * MessageHeaderFooterEvent prints header and footer text on each page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Exporter
{
    public class PDFExporterHelper
    {
        private Document document;
        private PdfWriter pdfWriter;        
        private FontSelector selector;
        private Font fontTime;
        private Font fontSender;
        private ThreadParagraghBorder border;               
        private int fontSize = 10;        
        private string pdfPath = string.Empty;
        private string mediaPath;
        private string fileFullPath = string.Empty;
        private string header;
        private string footer;

        private static PDFExporterHelper instance;
        /// <summary>
        /// The one shared instance holds the state of the PDF being built. A second
        /// StartGeneratePDF overwrites that state, so only one document can be in progress through
        /// it.
        /// </summary>
        public static PDFExporterHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PDFExporterHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Header and footer are stored before InitDocument runs, because it passes them to the
        /// page event it creates. A media folder is created beside the PDF; no code in this class
        /// writes to it.
        /// </summary>
        public void StartGeneratePDF(string path, string fileName,string title,string header,string footer)
        {
            this.header = header;
            this.footer = footer;
            mediaPath = Path.Combine(path, "media");
            if (!Directory.Exists(mediaPath))
            {
                Directory.CreateDirectory(mediaPath);
            }
            this.fileFullPath = Path.Combine(path, fileName + ".pdf");
            InitDocument(fileFullPath, title);
        }

        /// <summary>
        /// The image is looked up under the executable's folder. If the image or the PDF is
        /// missing, PDFWatermark returns false, and that result is dropped here.
        /// </summary>
        public void AddWhaterMark()
        {
            var path = Application.ExecutablePath;
            var dir = Path.GetDirectoryName(path);
            string watermarkImgPath = Path.Combine(dir, "Skin\\Default\\watermark.png");
            PDFWatermark(watermarkImgPath);
        }

        public void AddSessionHeaderInfo(string headerText)
        {
            try
            {
                AddNewLine();
                var headerPhrase = new Phrase();
                headerPhrase.Add(selector.Process(headerText));
                document.Add(headerPhrase);

                // Draws a grey dotted rule, 1 unit on and 2 off, across the text width at the
                // current line. GetVerticalPosition(true) first completes the line, so the rule
                // sits under the header text. Errors are only traced, so a failed header does not
                // stop the export.
                var cb = pdfWriter.DirectContent;
                cb.SetLineWidth(1f);
                cb.SetLineDash(1, 2, 0);
                cb.SetRgbColorStroke(180, 180, 180);
                var position = pdfWriter.GetVerticalPosition(true);
                cb.MoveTo(document.LeftMargin, position);
                cb.LineTo(document.PageSize.Width - document.RightMargin, position);
                cb.Stroke();
            }
            catch(Exception ex)
            {
                Trace.WriteLine("<AddSessionHeaderInfo>error:" + ex);
            }
        }

        private void InitDocument(string pdfFilePath, string title)
        {
            try
            {
                //创建新的文档
                document = new Document();
                // The writer owns this stream; it is closed, and the file completed, when
                // document.Close runs in EndGeneratePDF.
                FileStream pdfFile = new FileStream(pdfFilePath, FileMode.Create);//创建pdf文件  
                pdfWriter = PdfWriter.GetInstance(document, pdfFile);//与PDF document 关联  

                this.border = new ThreadParagraghBorder();
                // This page event is replaced after Open by the header/footer handler. The bubble
                // border still receives paragraph calls through its own field.
                this.pdfWriter.PageEvent = border;
                //创建字体选择器
                selector = new FontSelector();
                // FontSelector picks, for each character, the first font in this list that has a
                // glyph for it. Latin text therefore uses Helvetica, and other scripts fall
                // through to the later Windows fonts. The fonts are referenced but not embedded,
                // and the ",0" suffix selects the first face in a .ttc collection.
                selector.AddFont(FontFactory.GetFont(FontFactory.HELVETICA, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\seguisym.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\cambria.ttc", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\georgia.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\msyh.ttc,0",BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\micross.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\malgun.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));
                selector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\msyh.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize));

                // Grey 10-point Helvetica, used for the centred timestamp above each message.
                fontTime = FontFactory.GetFont(FontFactory.HELVETICA, fontSize, Font.NORMAL, new BaseColor(180, 180, 180));
                fontSender = FontFactory.GetFont(FontFactory.HELVETICA, fontSize, Font.NORMAL, new BaseColor(0, 0, 0));


                //打开document开始写数据
                document.Open();
                // PdfWriter does not drop the border set earlier: assigning a second page event
                // wraps both in a forwarder. The border therefore keeps receiving paragraph and
                // page-end calls alongside this handler.
                pdfWriter.PageEvent = new MessageHeaderFooterEvent(selector,this.header, this.footer);
                // The title gets its own 20-point bold font list, built the same way as the body
                // list, and is centred at the top of the first page.
                var titleSelector = new FontSelector();
                titleSelector.AddFont(FontFactory.GetFont(FontFactory.HELVETICA, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\seguisym.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\cambria.ttc", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\georgia.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\msyh.ttc,0", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\micross.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));
                titleSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\malgun.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, 20, Font.BOLD));

                Paragraph documentTitle = new Paragraph(titleSelector.Process(title));
                documentTitle.Alignment = Element.ALIGN_CENTER;
                document.Add(documentTitle);
            }
            catch (Exception e)
            {
                Trace.WriteLine("<GeneratePDFHelper InitDocument Error:" + e);
                throw;
            }
        }

        private void AddNewLine()
        {
            // A blank separator line. InitBorderParameter() with its defaults marks the line
            // active without a bubble, so the border only tracks its positions. SetActive(false)
            // afterwards keeps the flags from carrying over to the next paragraph.
            var newLine = new Paragraph(Chunk.Newline);
            border.InitBorderParameter();
            document.Add(newLine);
            border.SetActive(false);
        }

        /// <summary>
        /// Adds the timestamp and sender, a blank line, the message paragraph and another blank
        /// line. Exceptions are traced and swallowed, so a failing message is left out and the
        /// export continues.
        /// </summary>
        public void AddTextMessage(PdfDataModel message)
        {
            try
            {
                AddMessageDate(message);
                AddNewLine();
                var data = SafeGetString(message.Content);
                Paragraph paragraph;
                // IsRight false puts the text in the left half with a grey bubble; IsRight true
                // puts it in the right half with a green one. On the default A4 page, 595 points
                // wide, either indentation is 297.5 points, leaving 595 - 72 - 297.5 = 225.5
                // points of text width.
                if (!message.IsRight)
                {
                    border.InitBorderParameter(true);
                    paragraph = new Paragraph(selector.Process(data));
                    paragraph.IndentationRight = document.PageSize.Width * 1 / 2;
                }
                else
                {
                    border.InitBorderParameter(true, true);
                    paragraph = new Paragraph(selector.Process(data));
                    paragraph.IndentationLeft = document.PageSize.Width * 1 / 2;
                }
                // The border draws during this Add, using the flags set just above. Clearing them
                // afterwards stops the next paragraph from inheriting the bubble.
                document.Add(paragraph);
                border.SetActive(false);
                AddNewLine();
            }
            catch(Exception e)
            {
                Trace.WriteLine("<AddTextMessageToPDF> Error:" + e);
            }
        }
        
        /// <summary>
        /// Null or empty content becomes a single space, so the bubble paragraph still has text to
        /// lay out.
        /// </summary>
        private string SafeGetString(string content)
        {
            if (!string.IsNullOrEmpty(content))
                return content;
            else
                return " ";
        }

        private void AddMessageDate(PdfDataModel message)
        {
            try
            {
                // In a custom format, "/" and ":" stand for the current culture's date and time
                // separators, so the printed date can differ between machines.
                var date = message.Date.ToString("yyyy/MM/dd HH:mm");
                if (string.IsNullOrEmpty(date))
                    return;
                var paragraph = new Paragraph(date, fontTime);
                paragraph.Alignment = Element.ALIGN_CENTER;
                border.InitBorderParameter();
                document.Add(paragraph);
                border.SetActive(false);

                var sender = message.Name;
                // The sender's name is shown only for left-side messages that carry one, left
                // aligned above the bubble. Its font list is a black, six-font copy of the body
                // list.
                if(!string.IsNullOrEmpty(sender) && !message.IsRight)
                {
                    var senderSelector = new FontSelector();
                    senderSelector.AddFont(FontFactory.GetFont(FontFactory.HELVETICA, fontSize, Font.NORMAL, BaseColor.Black));
                    senderSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\seguisym.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize, Font.NORMAL, BaseColor.Black));
                    senderSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\cambria.ttc", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize, Font.NORMAL, BaseColor.Black));
                    senderSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\georgia.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize, Font.NORMAL, BaseColor.Black));
                    senderSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\msyh.ttc,0", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize, Font.NORMAL, BaseColor.Black));
                    senderSelector.AddFont(FontFactory.GetFont("C:\\Windows\\Fonts\\micross.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED, fontSize, Font.NORMAL, BaseColor.Black));
                    var senderPara = new Paragraph(senderSelector.Process(sender));
                    senderPara.Alignment = Element.ALIGN_LEFT;
                    border.InitBorderParameter();
                    document.Add(senderPara);
                    border.SetActive(false);
                }

            }
            catch(Exception e)
            {
                Trace.WriteLine("<AddMessageDateToPDF> error:" + e);
            }
        }

        /// <summary>
        /// Closing writes the rest of the PDF and releases the file. The watermark step reads that
        /// file, so it has to come after this call.
        /// </summary>
        public void EndGeneratePDF()
        {
            document.Close();            
        }

        /// <summary>
        /// Returns false without doing anything when no PDF was started, when the PDF file does not
        /// exist, or when the image is missing.
        /// </summary>
        public bool PDFWatermark(string ModelPicName)
        {
            if (string.IsNullOrEmpty(fileFullPath) || !File.Exists(fileFullPath) || !File.Exists(ModelPicName))
                return false;

            PdfReader pdfReader = null;
            // The stamped copy is written next to the original, with _temp added to the name:
            // report.pdf gives report_temp.pdf.
            string temppdf = Path.Combine(Path.GetDirectoryName(fileFullPath),Path.GetFileNameWithoutExtension(fileFullPath) + "_temp.pdf");
            PdfStamper pdfStamper = null;
            bool stamped = false;

            try
            {
                pdfReader = new PdfReader(fileFullPath);
                int numberOfPages = pdfReader.NumberOfPages; 
                // The tile grid is sized from page 1 and then used for every page.
                iTextSharp.text.Rectangle PageRectangle = pdfReader.GetPageSize(1);
                float pageWidth = PageRectangle.Width;
                float pageHeight = PageRectangle.Height; 
                pdfStamper = new PdfStamper(pdfReader, new FileStream(temppdf, FileMode.Create));
                PdfContentByte waterMarkContent; //img水印，最后加入到content中
               
                Image img = Image.GetInstance(ModelPicName);
                img.GrayFill = 20;
                int offset = 100;
                // Tiles the image every 200 points over each page, shifting odd rows right by 100
                // so the rows are staggered. On a 595 by 842 page, the rows start at y 0, 200,
                // 400, 600 and 800. Row 1 gets x 100, 300 and 500, and row 2 gets x 0, 200 and
                // 400.
                for (int i = 1; i <= numberOfPages; i++)
                {
                    // The over-content layer draws above the existing page content.
                    waterMarkContent = pdfStamper.GetOverContent(i);//文档内容对应的object
                    int row = 0;
                    for (int h = 0; h < pageHeight; h += 200)
                    {
                        ++row;
                         for (int w = 0; w < pageWidth; w += 200)
                        {                            
                             if (row % 2 == 0)
                             {offset = 0;}
                             else 
                             {offset = 100;}
                             // Stops a row whose shifted x would fall at or past the right edge.
                             // On a page 450 points wide, odd rows stop before x 500.
                             if ((w + offset) >= pageWidth) {break;}
                            img.SetAbsolutePosition(w + offset, h);
                            waterMarkContent.AddImage(img);
                         }
                    }
                }
                stamped = true;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing the stamper completes the temp file.
                if (pdfStamper != null) 
                    pdfStamper.Close(); 
                if (pdfReader != null)
                    pdfReader.Close();
                // The swap runs after both handles are closed, because the original file cannot be
                // deleted while the reader holds it open. A failed stamping leaves the original.
                if (stamped && File.Exists(fileFullPath) && File.Exists(temppdf))
                {
                    File.Delete(fileFullPath);                    
                    File.Move(temppdf, fileFullPath);
                }
            }
        }
    }

    /// <summary>
    /// A page event that paints rounded bubble backgrounds under message paragraphs. The caller
    /// sets its flags with InitBorderParameter before document.Add and clears IsActive afterwards.
    /// OnParagraph records where the paragraph starts, and OnParagraphEnd paints the bubble from
    /// there down to where it ended. OnEndPage paints the part of a bubble cut off by a page break.
    /// </summary>
    internal class ThreadParagraghBorder : PdfPageEventHelper
    {
        private bool IsActive = false;
        private bool IsLeft = false;
        /// <summary>
        /// The y of the last paragraph end. iText y values grow upward, so later text on a page has
        /// a smaller y.
        /// </summary>
        public float CurrentPosition = 0;
        /// <summary>
        /// Bubble padding in points. The rectangle reaches 10 beyond the text on each side, and the
        /// tail sticks out 16, which is offset*8/5.
        /// </summary>
        private float offset = 10f;
        private bool IsNeedBubble = false;
        private bool paragrapEndFlg = false;
        /// <summary>
        /// The top y of the paragraph now being laid out, taken from OnParagraph.
        /// </summary>
        private float startPosition = 0;

        public ThreadParagraghBorder()
        { }

        /// <summary>
        /// The defaults give an active state with no bubble, as used for dates, names and blank
        /// lines. isSend true places the bubble on the right.
        /// </summary>
        public void InitBorderParameter(bool isNeedBubble = false, bool isSend=false, bool isActive = true)
        {
            IsActive = isActive;
            IsLeft = !isSend;            
            IsNeedBubble = isNeedBubble;
        }

        public void SetActive(bool isActive)
        {
            this.IsActive = isActive;
        }

        public override void OnParagraph(PdfWriter writer, Document document, float paragraphPosition)
        {
            base.OnParagraph(writer, document, paragraphPosition);
            startPosition = paragraphPosition;
            paragrapEndFlg = false;
        }

        /// <summary>
        /// A bubble paragraph still open when the page ends is cut there. Its part on this page is
        /// filled, with no tail, from startPosition down to 10 below the bottom margin, on the
        /// layer under the text.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);                           
            if (!IsNeedBubble) 
                return;
            if (IsActive && !paragrapEndFlg)
            {      
                PdfContentByte pcb = writer.DirectContentUnder;
                // Bubble width is half the page minus both margins plus padding on both sides. On
                // A4 with 36-point margins that is 297.5 - 72 + 20 = 245.5, so a left bubble spans
                // x 26 to 271.5 and a right one x 323.5 to 569.
                var w = document.PageSize.Width / 2 - document.LeftMargin - document.RightMargin + offset*2;
                if (IsLeft)
                {                    
                    pcb.SetRgbColorFill(240, 240, 240);  
                    pcb.RoundRectangle(
                       document.Left - offset,
                       document.BottomMargin - offset,
                       w,
                       startPosition - document.BottomMargin + offset,
                       5);                    
                    pcb.Fill();
                }
                else
                {
                    pcb.SetRgbColorFill(210,246,203);
                    pcb.RoundRectangle(
                       document.PageSize.Width/2+document.LeftMargin - offset,
                       document.BottomMargin - offset,
                       w,
                       startPosition - document.BottomMargin + offset,
                       5);
                    pcb.Fill();
                }                
            }            
        }

        public override void OnParagraphEnd(PdfWriter writer, Document document, float paragraphPosition)
        {
            base.OnParagraphEnd(writer, document, paragraphPosition);
            paragrapEndFlg = true;
            CurrentPosition = paragraphPosition;
            if (!IsNeedBubble) 
                return;
            // On the same page, the paragraph ended below its start, so the bubble spans from 10
            // below the end up to startPosition.
            if (IsActive && paragraphPosition < startPosition)
            {
                PdfContentByte pcb = writer.DirectContentUnder;
                var w = document.PageSize.Width / 2 - document.LeftMargin - document.RightMargin + offset * 2;
                if (IsLeft)
                {
                    pcb.SetRgbColorFill(240, 240, 240);
                    pcb.RoundRectangle(
                       document.Left - offset,
                       paragraphPosition - offset,
                       w,
                       startPosition - paragraphPosition + offset,
                       5);
                    pcb.Fill();
                    //draw bubble edge
                    pcb.MoveTo(document.Left - offset * 8 / 5, paragraphPosition - offset);
                    pcb.LineTo(document.Left, paragraphPosition + offset/ 2);                    
                    pcb.LineTo(document.Left, paragraphPosition - offset * 9 / 10);
                    pcb.Fill();                    
                }
                else
                {
                    pcb.SetRgbColorFill(210, 246, 203);
                    // Here the rectangle and tail form one path, and the Fill below fills them
                    // together.
                    pcb.RoundRectangle(
                       document.PageSize.Width / 2 + document.LeftMargin - offset,
                       paragraphPosition - offset,
                       w,
                       startPosition - paragraphPosition + offset,
                       5);                    
                    //draw bubble edge
                    pcb.MoveTo(document.PageSize.Width - document.RightMargin + offset * 8 / 5, paragraphPosition - offset);
                    pcb.LineTo(document.PageSize.Width - document.RightMargin, paragraphPosition + offset / 2);                    
                    pcb.LineTo(document.PageSize.Width - document.RightMargin, paragraphPosition - offset * 9 / 10);
                    pcb.Fill();
                }             
            }
            else
            {
                // Otherwise the paragraph ended on a later page, where its end lies above the
                // previous page's start. This part is filled from 10 below the end up to page
                // height minus bottom margin, which is 806 on A4.
                PdfContentByte  pcb = writer.DirectContentUnder;
                var w = document.PageSize.Width / 2 - document.LeftMargin - document.RightMargin + offset * 2;
                if (IsLeft)
                {
                    pcb.SetRgbColorFill(240, 240, 240);
                    pcb.RoundRectangle(
                       document.Left - offset,
                       paragraphPosition - offset,
                       w,
                       document.PageSize.Height - paragraphPosition - document.BottomMargin + offset,
                       5);
                    pcb.Fill();
                    //draw bubble edge
                    pcb.MoveTo(document.Left - offset * 8 / 5, paragraphPosition - offset);
                    pcb.LineTo(document.Left, paragraphPosition + offset / 2);                    
                    pcb.LineTo(document.Left, paragraphPosition - offset * 9 / 10);
                    pcb.Fill();
                }
                else
                {
                    pcb.SetRgbColorFill(210, 246, 203);
                    pcb.RoundRectangle(
                       document.PageSize.Width / 2 + document.LeftMargin - offset,
                       paragraphPosition - offset,
                       w,
                       document.PageSize.Height - paragraphPosition - document.BottomMargin + offset,
                       5);                    
                    //draw bubble edge
                    pcb.MoveTo(document.PageSize.Width - document.RightMargin + offset * 8 / 5, paragraphPosition - offset);
                    pcb.LineTo(document.PageSize.Width - document.RightMargin,paragraphPosition + offset / 2);                    
                    pcb.LineTo(document.PageSize.Width - document.RightMargin, paragraphPosition - offset * 9 / 10);
                    pcb.Fill();
                }                
            }
        }
    }

    /// <summary>
    /// Prints the same header and footer on every page, using the body font list passed in.
    /// </summary>
    class MessageHeaderFooterEvent : PdfPageEventHelper
    {
        private FontSelector selector;
        private string headerTitle;
        private string footerTitle;

        public MessageHeaderFooterEvent(FontSelector selector, string headerTitle,string footerTitle)
        {
            this.selector = selector;
            this.headerTitle = headerTitle;
            this.footerTitle = footerTitle;
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            Phrase headerPhrase = new Phrase();
            headerPhrase.Add(selector.Process(this.headerTitle));
            PdfContentByte cb = writer.DirectContent;            
            // Coordinates are in points from the lower-left corner: the header is at (10, 810) and
            // the footer at (10, 10). On the default A4 page, the header sits 32 points below the
            // top edge.
            ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT,headerPhrase, 10f, 810f, 0);

            var footerPhrase = new Phrase();
            footerPhrase.Add(selector.Process(footerTitle));                
            ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, footerPhrase, 10f, 10f, 0);        
        }
    }

    /// <summary>
    /// Plain data for one message. Content is the text and Date the timestamp shown above it. Name
    /// is the sender, shown only for left-side messages, and IsRight selects the right-hand green
    /// bubble.
    /// </summary>
    public class PdfDataModel
    {
        private string message;
        private DateTime date;
        private string name;
        private bool isRight;

        public string Content
        {
            get { return message; }
            set { message = value; }
        }
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
        public bool IsRight
        {
            get { return isRight; }
            set { isRight = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
