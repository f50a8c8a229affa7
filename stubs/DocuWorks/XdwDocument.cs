// Plain stand-in for DocuWorks, the host program that reads DocuWorks (.xdw) documents and renders
// their pages. It cannot read the format: every document answers one A4 page, rendered white.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TalviTec.MediaDEPO.Author.DocuWorks
{
    /// <summary>
    /// An opened DocuWorks document.
    /// </summary>
    public class XdwDocument : IDisposable
    {
        // A4 at 96 dpi
        private static readonly Size A4 = new Size(794, 1123);

        private XdwDocument()
        {
        }

        /// <summary>
        /// Opens a document; a missing file throws.
        /// </summary>
        public static XdwDocument Open(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("document not found", path);
            }
            return new XdwDocument();
        }

        /// <summary>
        /// Number of pages.
        /// </summary>
        public int PageCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Size of a page (1-based) in pixels.
        /// </summary>
        private Size GetPageSize(int page)
        {
            return A4;
        }

        /// <summary>
        /// Renders a page (1-based) into a JPEG file at the page's size.
        /// </summary>
        public void RenderPage(int page, string jpegPath)
        {
            Size size = GetPageSize(page);
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                }
                bitmap.Save(jpegPath, ImageFormat.Jpeg);
            }
        }

        public void Dispose()
        {
        }
    }
}
