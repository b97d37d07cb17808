/*
 * Renders a report image item as a XAML Image element. It writes the tooltip, stretch and size
 * attributes, stores the picture once per stream name in the document's resources and points
 * Source at it. A hyperlink becomes the element's Tag. Only JPEG and PNG pictures are passed
 * through unchanged; any other picture is re-encoded first.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering.Adapters
{
    using System.Drawing.Imaging;
    using System.IO;
    using Microsoft.ReportingServices.ReportRendering;
    using LinkExtension;

    public class ImageAdapter : ReportItemAdapter
    {
        #region Properties

        protected override string StartElementName
        {
            get
            {
                return "Image";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the bytes and MIME type to store as a resource. The type check ignores case, so
        /// "IMAGE/PNG" is also passed through as it is.
        /// </summary>
        protected ResourceEx GetImageResource()
        {
            Image image = (Image)Item;
            byte[] imageData = image.ImageData;
            string mimeType = image.MIMEType;
            
            // Other types are decoded with System.Drawing. Bitmap, TIFF, in-memory bitmap, JPEG
            // and EXIF sources are saved again as JPEG, and any other raw format, for example GIF,
            // is saved as PNG; the MIME type is changed to match.
            if (!(mimeType.ToLower() == "image/jpeg" || mimeType.ToLower() == "image/png"))
            {
                using (MemoryStream originalImage = new MemoryStream(imageData))
                {
                    using (System.Drawing.Image im = System.Drawing.Image.FromStream(originalImage))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            ImageFormat format;
                            if (im.RawFormat.Equals(ImageFormat.Bmp) ||
                                im.RawFormat.Equals(ImageFormat.Tiff) ||
                                im.RawFormat.Equals(ImageFormat.MemoryBmp) ||
                                im.RawFormat.Equals(ImageFormat.Jpeg) ||
                                im.RawFormat.Equals(ImageFormat.Tiff) ||
                                im.RawFormat.Equals(ImageFormat.Exif))
                            {
                                format = ImageFormat.Jpeg;
                                mimeType = "image/jpeg";
                            }
                            else
                            {
                                format = ImageFormat.Png;
                                mimeType = "image/png";
                            }
                            im.Save(ms, format);
                            imageData = ms.ToArray();
                        }
                    }
                }
            }

            return new ResourceEx(mimeType, imageData);
        }

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);

            Image image = (Image)Item;

            if (!string.IsNullOrEmpty(Item.ToolTip))
            {
                w.WriteAttributeString("ToolTipService.ToolTip", Item.ToolTip);
            }

            w.WriteAttributeString("Stretch", GetStretchAttributeValue());

            // With AutoSize the element takes the picture's own size, so Width and Height are
            // written only for the other sizing modes.
            if (image.Sizing != Image.Sizings.AutoSize)
            {
                w.WriteAttributeSize("Width", Item.Width);
                w.WriteAttributeSize("Height", Item.Height);
            }

            string name = image.StreamName;
            // Images with the same stream name share one resource, so the picture is converted
            // only the first time that name appears in the document.
            if (!w.Document.Resources.ContainsKey(name))
                w.Document.Resources.Add(name, GetImageResource());

            w.WriteAttributeString("Source", w.DeviceInfo.GetImageSource(name));

            if (image.HyperLinkURL != null)
            {
                w.WriteAttributeString("Tag", image.HyperLinkURL.ToUri().AbsoluteUri);
            }
        }

        /// <summary>
        /// Maps the report sizing to XAML Stretch: Fit stretches to fill, FitProportional keeps the
        /// aspect ratio, and every other mode gets None.
        /// </summary>
        protected string GetStretchAttributeValue()
        {
            Image image = (Image)Item;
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

        #endregion
    }
}
