// Part of the host stand-in (stubs/Host): the selected document, made from a file on the command line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SNAGITLib;

namespace Host
{
    public class Document : ISnagItDocument
    {
        public snagDocumentType DocumentType { get; protected set; } = snagDocumentType.snagDocumentTypeOther;

        /// <summary>An image by its extension, a .mp4 video, or a document of another type.</summary>
        public static Document FromFile(string path)
        {
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ".mp4")
            {
                return new VideoDocument(path);
            }
            return ImageDocument.Types.ContainsKey(extension) ? new ImageDocument(path, ImageDocument.Types[extension]) : new Document();
        }
    }

    public class ImageDocument : Document, ISnagItImageDocument
    {
        internal static readonly Dictionary<string, snagImageFileType> Types = new Dictionary<string, snagImageFileType>
        {
            { ".bmp", snagImageFileType.snagImageFileTypeBMP },
            { ".gif", snagImageFileType.snagImageFileTypeGIF },
            { ".jpg", snagImageFileType.snagImageFileTypeJPEG },
            { ".jpeg", snagImageFileType.snagImageFileTypeJPEG },
            { ".png", snagImageFileType.snagImageFileTypePNG },
            { ".tif", snagImageFileType.snagImageFileTypeTIFF },
            { ".tiff", snagImageFileType.snagImageFileTypeTIFF }
        };

        private static readonly Dictionary<snagImageFileType, ImageFormat> Formats = new Dictionary<snagImageFileType, ImageFormat>
        {
            { snagImageFileType.snagImageFileTypeBMP, ImageFormat.Bmp },
            { snagImageFileType.snagImageFileTypeGIF, ImageFormat.Gif },
            { snagImageFileType.snagImageFileTypeJPEG, ImageFormat.Jpeg },
            { snagImageFileType.snagImageFileTypePNG, ImageFormat.Png },
            { snagImageFileType.snagImageFileTypeTIFF, ImageFormat.Tiff }
        };

        private readonly string _path;

        public ImageDocument(string path, snagImageFileType fileType)
        {
            _path = path;
            ImageFileType = fileType;
            DocumentType = snagDocumentType.snagDocumentTypeImage;
        }

        public snagImageFileType ImageFileType { get; }

        public void SaveImage(string filePath, snagImageFileType fileType)
        {
            if (!Formats.ContainsKey(fileType))
            {
                throw new NotSupportedException("The host stand-in saves BMP, GIF, JPEG, PNG and TIFF only.");
            }
            using (var image = Image.FromFile(_path))
            {
                image.Save(filePath, Formats[fileType]);
            }
        }
    }

    public class VideoDocument : Document, ISnagItVideoDocument
    {
        private readonly string _path;

        public VideoDocument(string path)
        {
            _path = path;
            DocumentType = snagDocumentType.snagDocumentTypeVideo;
        }

        public void GetFile(ref string filePath, snagVideoFileType fileType = snagVideoFileType.snagVideoFileTypeMP4, object options = null)
        {
            filePath = _path;
        }
    }
}
