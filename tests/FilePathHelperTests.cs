/*
 * Saves small images to temporary files and wraps each one as the selected Document of a host
 * Program. The tests then check which path FilePathHelper.GetFilePathOfSharedDocument returns for
 * a given list of supported extensions. A supported image comes back as a temporary copy with the
 * same pixels. An unsupported image is converted to PNG, and a null list keeps the original type.
 * A video comes back as its own path, and any other document gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CommonUtilAssembly;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FilePathHelper on a document that the host stand-in makes from a file.
    /// </summary>
    public class FilePathHelperTests
    {
        /// <summary>
        /// The 4×3 bitmap has one distinctive pixel at (1,2). Reading that pixel back after a
        /// lossless re-save shows that the picture was carried over exactly.
        /// </summary>
        private static string MakeImage(ImageFormat format, string extension)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (var bitmap = new Bitmap(4, 3))
            {
                bitmap.SetPixel(1, 2, Color.FromArgb(255, 200, 10, 30));
                bitmap.Save(path, format);
            }
            return path;
        }

        private static string SharedPath(string file, List<string> supported)
        {
            return FilePathHelper.GetFilePathOfSharedDocument(new Program { SelectedDocument = Document.FromFile(file) }, supported);
        }

        [Fact]
        public void SupportedImageIsSavedAsTheSamePictureInATempFile()
        {
            string path = SharedPath(MakeImage(ImageFormat.Png, ".png"), new List<string> { ".png" });

            Assert.Equal(".png", Path.GetExtension(path));
            // The result is a new temporary file, not the source file that MakeImage wrote.
            Assert.True(FilePathHelper.IsTempFile(path));
            using (var saved = new Bitmap(path))
            {
                Assert.Equal(Color.FromArgb(255, 200, 10, 30), saved.GetPixel(1, 2));
            }
        }

        [Fact]
        public void UnsupportedImageTypeIsSavedAsPngAndNullListKeepsItsType()
        {
            string bmp = MakeImage(ImageFormat.Bmp, ".bmp");

            // A .bmp is not in the list {.png, .jpg}, so it is re-encoded. The test checks the
            // file's actual format, not just its extension.
            string converted = SharedPath(bmp, new List<string> { ".png", ".jpg" });
            Assert.Equal(".png", Path.GetExtension(converted));
            using (var saved = Image.FromFile(converted))
            {
                Assert.Equal(ImageFormat.Png, saved.RawFormat);
            }
            // With a null list, no conversion happens and the .bmp extension is kept.
            Assert.Equal(".bmp", Path.GetExtension(SharedPath(bmp, null)));
        }

        [Fact]
        public void VideoGivesItsOwnFileAndOtherDocumentsNothing()
        {
            // The video is placed under the user profile rather than the temp folder, so the
            // IsTempFile check at the next step tests the file itself. Its contents are plain text
            // and are never read as video.
            string video = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Guid.NewGuid() + ".mp4");
            File.WriteAllText(video, "video");

            Assert.Equal(video, SharedPath(video, new List<string> { ".png" }));
            Assert.False(FilePathHelper.IsTempFile(video));
            File.Delete(video);
            // notes.txt is never created; a document of that type is expected to give an empty
            // string.
            Assert.Equal("", SharedPath("notes.txt", null));
        }
    }
}
