/*
 * Resolves the file path of the document currently selected in a Snagit instance, and maps image
 * file-type enum values to file extensions. GetFilePathOfSharedDocument checks whether the
 * selected document is a video or an image and hands off to the matching path getter. IsTempFile
 * lets callers tell whether a path sits under the system temp folder.
 */
using SNAGITLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CommonUtilAssembly
{
	public static partial class FilePathHelper
    {
		public static bool IsTempFile(string filePath)
		{
			return filePath.ToLower().StartsWith(Path.GetTempPath().ToLower());
		}

		/// <summary>
		/// Each check reads SelectedDocument anew, so a selection change between calls can change
		/// the answer.
		/// </summary>
		public static bool IsVideo(ISnagIt snagit)
		{
			return (snagit.SelectedDocument.DocumentType == snagDocumentType.snagDocumentTypeVideo);
		}
		
		public static bool IsImage(ISnagIt snagit)
		{
			return (snagit.SelectedDocument.DocumentType == snagDocumentType.snagDocumentTypeImage);
		}

        /// <summary>
        /// Returns an empty string, not null, when the selected document is neither a video nor an
        /// image. The extension list is passed on only in the image case.
        /// </summary>
        public static string GetFilePathOfSharedDocument(ISnagIt snagit, List<string> supportedImageExtensions = null)
		{
			if (IsVideo(snagit))
			{
				return GetVideoFilePath(snagit);
			}
			else if (IsImage(snagit))
			{
				return GetImageFilePath(snagit, supportedImageExtensions);
			}
			return "";
		}

		private static string GetVideoFilePath(ISnagIt snagit)
		{
			string result = string.Empty;
			// For a document that is not a video, the as cast yields null, GetFile is skipped, and
			// the empty string set above is returned.
			ISnagItVideoDocument videoDoc = snagit.SelectedDocument as ISnagItVideoDocument;
			videoDoc?.GetFile(ref result);
			return result;
		}

        /// <summary>
        /// Returns the extension with its leading dot, so snagImageFileTypeTIFF gives ".tif". Any
        /// enum value not listed falls out of the switch.
        /// </summary>
        static string GetExtensionForFileType(snagImageFileType imageFileType)
        {
            switch (imageFileType)
            {
                case snagImageFileType.snagImageFileTypeBitmap:
                    return ".bmp"; //"Windows or OS/2 Bitmap"

                case snagImageFileType.snagImageFileTypeGIF:
                    return ".gif"; //"CompuServe GIF"

                case snagImageFileType.snagImageFileTypeJPEG:
                    return ".jpg"; //"JPEG"

                case snagImageFileType.snagImageFileTypePNG:
                    return ".png"; //"Portable Network Graphics"

                case snagImageFileType.snagImageFileTypeTIFF:
                    return ".tif"; //"Tagged Image File Format"

                case snagImageFileType.snagImageFileTypeEMF:
                    return ".emf"; //"EMF Metafile"

                case snagImageFileType.snagImageFileTypeEPS:
                    return ".eps"; //"Encapsulated PostScript"

                case snagImageFileType.snagImageFileTypeWMF:
                    return ".wmf"; //"Windows MetaFile"

                case snagImageFileType.snagImageFileTypeTGA:
                    return ".tga"; //"TrueVision TARGA"

                case snagImageFileType.snagImageFileTypeRAS:
                    return ".ras"; //"SunRaster Bitmap Image"

                case snagImageFileType.snagImageFileTypeOS2:
                    return ".os2"; //"OS/2 BitMap Array"

                case snagImageFileType.snagImageFileTypeWFX:
                    return ".wfx"; //"Wavelet Compressed Image"

                case snagImageFileType.snagImageFileTypeWPG:
                    return ".wpg"; //"WordPerfect Graphics Metafile"

                case snagImageFileType.snagImageFileTypePSD:
                    return ".psd"; //"Adobe Photoshop PSD"

                case snagImageFileType.snagImageFileTypeICO:
                    return ".ico"; //"Windows Associated Icon"

                case snagImageFileType.snagImageFileTypeCUR:
                    return ".cur"; //"Windows Cursor"

                case snagImageFileType.snagImageFileTypePDF:
                    return ".pdf"; //"Portable Document Format"

                case snagImageFileType.snagImageFileTypeSNAG:
                    return ".snag"; //"Snagit Image"

                case snagImageFileType.snagImageFileTypeMHTML:
                    return ".mht"; //"Web Page, Single File (*.mht)"
            }
            // Unmapped types give null here, while this class elsewhere uses an empty string for
            // no result, so callers must check for null.
            return null;
        }
    }
}
