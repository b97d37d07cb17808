/*
 * Renders a report image item as a XAML Image with its tooltip, stretch, size, a Source that
 * points at a document resource, and a Tag for navigation. Each picture is stored once per stream
 * name. JPEG and PNG pictures are kept as they are, and other formats are re-encoded to one of
 * those two. A drillthrough target takes precedence over a hyperlink when the Tag is chosen.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Microsoft.ReportingServices.ReportRendering;
using Image = Microsoft.ReportingServices.ReportRendering.Image;

using GarteTo.Reporting.Silverlight.LinkExtension;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    public class ImageAdapter : ReportItemAdapter
    {
        protected override string StartElementName
        {
            get
            {
                return "Image";
            }
        }

        /// <summary>
        /// Builds the resource for the item's picture. The MIME check ignores case, and only
        /// pictures that are neither JPEG nor PNG are decoded.
        /// </summary>
        protected ResourceEx GetImageResource()
        {
            var image = (Image)Item;
            var data = image.ImageData;
            var mime = image.MIMEType;

            if (mime.ToLower() != "image/jpeg" && mime.ToLower() != "image/png")
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (System.Drawing.Image drawingImage = System.Drawing.Image.FromStream(ms))
                    {
                        using (MemoryStream output = new MemoryStream())
                        {
                            ImageFormat format;
                            // Bitmap, TIFF, in-memory bitmap, JPEG and EXIF sources become JPEG;
                            // every other decoded format, such as GIF, becomes PNG. The MIME type
                            // follows the format chosen.
                            if (drawingImage.RawFormat.Equals(ImageFormat.Bmp) || drawingImage.RawFormat.Equals(ImageFormat.Tiff)
                                || drawingImage.RawFormat.Equals(ImageFormat.MemoryBmp) || drawingImage.RawFormat.Equals(ImageFormat.Jpeg)
                                || drawingImage.RawFormat.Equals(ImageFormat.Tiff) || drawingImage.RawFormat.Equals(ImageFormat.Exif))
                            {
                                format = ImageFormat.Jpeg;
                                mime = "image/jpeg";
                            }
                            else
                            {
                                format = ImageFormat.Png;
                                mime = "image/png";
                            }

                            drawingImage.Save(output, format);
                            data = output.ToArray();
                        }
                    }
                }
            }

            return new ResourceEx(mime, data);
        }

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);
            var image = (Image)Item;

            if (!string.IsNullOrEmpty(Item.ToolTip))
            {
                w.WriteAttributeString("ToolTipService.ToolTip", Item.ToolTip);
            }

            w.WriteAttributeString("Stretch", GetStretchAttributeValue());

            // AutoSize lets the image keep its natural size, so explicit Width and Height are
            // written only for the other sizings.
            if (image.Sizing != Image.Sizings.AutoSize)
            {
                w.WriteAttributeSize("Width", Item.Width);
                w.WriteAttributeSize("Height", Item.Height);
            }

            string resourceId = image.StreamName;
            // Later images with the same stream name reuse the stored resource and skip the
            // conversion.
            if (!w.Document.Resources.ContainsKey(resourceId))
            {
                w.Document.Resources.Add(resourceId, GetImageResource());
            }

            w.WriteAttributeString("Source", w.DeviceInfo.GetImageSource(resourceId));

            // A drillthrough target wins over a hyperlink: the Tag becomes "report:", the item's
            // unique name and ":0", and the hyperlink is then not written.
            if (image.DrillthroughReport != null)
            {
                w.WriteAttributeString("Tag", string.Format(@"report:{0}:0", image.UniqueName)); 
            }
            else if (image.HyperLinkURL != null)
            {
                w.WriteAttributeString("Tag", image.HyperLinkURL.ToUri().AbsoluteUri);
            }
        }

        /// <summary>
        /// Fit maps to Fill, FitProportional to Uniform, and any other sizing to None.
        /// </summary>
        protected string GetStretchAttributeValue()
        {
            var image = (Image)Item;
            switch (image.Sizing)
            {
                case Image.Sizings.Fit:
                    return "Fill";
                case Image.Sizings.FitProportional:
                    return "Uniform";
                default:
                    return "None";
            }
        }
    }
}
