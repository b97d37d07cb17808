/*
 * Builds System.IO.Packaging packages in two ways. One takes a single XAML stream and stores it as
 * the part /Data with an XML content type. The other takes a list of files and stores each as a
 * binary part named after the file. The byte-array overloads build into a memory stream and return
 * its contents. The stream overloads write to the caller's stream, and disposing the package
 * completes the output.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public static class Packaging
    {
        public static byte[] CreatePackage(MemoryStream xamlStream)
        {
            using (MemoryStream destStream = new MemoryStream())
            {
                CreatePackage(xamlStream, destStream);
                return destStream.ToArray();
            }
        }

        public static void CreatePackage(MemoryStream xamlStream, Stream outStream)
        {
            using (Package package = Package.Open(outStream, FileMode.Create))
            {
                // The part is always compressed at the maximum level.
                PackagePart content = package.CreatePart(
                    new Uri("/Data", UriKind.Relative), System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.Maximum);

                Stream contentStream = content.GetStream();
                CopyStream(xamlStream, contentStream);
            }
        }

        public static byte[] CreatePackage(string[] fileNames)
        {
            using (MemoryStream destStream = new MemoryStream())
            {
                CreatePackage(fileNames, destStream, CompressionOption.Maximum);
                return destStream.ToArray();
            }
        }

        public static void CreatePackage(string[] fileNames, Stream outStream, CompressionOption compressionOption)
        {
            using (Package package = Package.Open(outStream, FileMode.Create))
            {
                foreach (string fileName in fileNames)
                {
                    // Parts are named by file name only, so two files with the same name from
                    // different folders collide and CreatePart throws.
                    Uri partUriData = new Uri("/" +  Path.GetFileName(fileName), UriKind.Relative);
                    PackagePart part = package.CreatePart(partUriData, System.Net.Mime.MediaTypeNames.Application.Octet, compressionOption);

                    byte[] bytes = File.ReadAllBytes(fileName);
                    part.GetStream().Write(bytes, 0, bytes.Length);
                }
            }
        }

        static void CopyStream(Stream source, Stream target)
        {
            // Both streams are rewound, so the whole source is copied even after earlier reads,
            // and both must be seekable. Copying runs in 4096-byte blocks.
            source.Position = 0;
            target.Position = 0;
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
                target.Write(buf, 0, bytesRead);
        }
    }
}
