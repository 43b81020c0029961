using SNAGITLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace CommonUtilAssembly
{
	public static partial class FilePathHelper
	{
		/// <summary>
		/// Saves the selected image to a new temp file, in its own type when that type's extension is
		/// in supportedImageExtensions (or the list is null), otherwise as PNG, and returns its path.
		/// </summary>
		private static string GetImageFilePath(ISnagIt snagit, List<string> supportedImageExtensions)
		{
			ISnagItImageDocument imageDoc = (ISnagItImageDocument)snagit.SelectedDocument;
			snagImageFileType fileType = imageDoc.ImageFileType;
			string extension = GetExtensionForFileType(fileType);
			if (extension == null || (supportedImageExtensions != null && !supportedImageExtensions.Contains(extension)))
			{
				fileType = snagImageFileType.snagImageFileTypePNG;
				extension = GetExtensionForFileType(fileType);
			}
			string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
			imageDoc.SaveImage(filePath, fileType);
			return filePath;
		}
	}
}
