/*
 * Converts raw bytes and numbers into WPF display values: images, RTF documents with embedded
 * pictures and objects removed, visibility from a flag, and readable byte sizes.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Text.RegularExpressions;

namespace Bootstrapper.Models
{
    internal static class Conversion
    {
        /// <summary>
        /// OnLoad caching reads the whole stream during EndInit, which lets the using declaration
        /// dispose it afterwards, and Freeze makes the image usable from other threads.
        /// </summary>
        public static ImageSource BytesToImage(byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);
            BitmapImage image = new();
            image.BeginInit();
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();

            return image;
        }

        public static FlowDocument BytesToFlowDocument_Rtf(byte[] bytes)
        {
            FlowDocument document = new FlowDocument();
            document.PagePadding = new Thickness(0);
            document.TextAlignment = TextAlignment.Left;
            document.LineHeight = Double.NaN;
            using (var mem = new MemoryStream(bytes))
            {
                // The bytes are decoded as UTF-8, stripped of picture and object groups, and
                // re-encoded before loading. If RTF parsing throws, the stripped text is shown as
                // plain text instead, with its control words still in it.
                string rtf = StripImagesFromRtf(Encoding.UTF8.GetString(bytes));
                var cleanBytes = Encoding.UTF8.GetBytes(rtf);
                using var blockMem = new MemoryStream(cleanBytes);
                TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                try
                {
                    range.Load(blockMem, DataFormats.Rtf);
                }
                catch
                {
                    blockMem.Position = 0;
                    using var reader = new StreamReader(blockMem);
                    range.Text = reader.ReadToEnd();
                }
            }
            
            return document;
        }
        
        static string StripImagesFromRtf(string rtfContent)
        {
            // Each group pattern removes a brace group that starts with one of the named control
            // words, optionally after \*, and whose body may hold brace groups nested one level
            // deep. The final pass deletes leftover picture control words together with their
            // numeric parameters.
            string blockPattern = @"\{\\\*?(?:pict|shppict|nonshppict)(?:[^{}]|\{[^{}]*\})*\}";
            string bare = Regex.Replace(rtfContent, blockPattern, "", RegexOptions.IgnoreCase);
            blockPattern = @"\{\\\*?(?:object|objdata|objclass)(?:[^{}]|\{[^{}]*\})*\}";
            string noObj = Regex.Replace(bare, blockPattern, "", RegexOptions.IgnoreCase);
            string controlWordPattern = @"\\(?:pict|picw|pich|picwgoal|pichgoal|picscalex|picscaley|piccropl|piccropr|piccropt|piccropb|blipupi|blipuid)\d*";
            return Regex.Replace(noObj, controlWordPattern, "", RegexOptions.IgnoreCase);
        }

        public static Visibility BooleanToVisibility(bool value)
        {
            // Hidden keeps the element's layout space, unlike Collapsed.
            return value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Uses 1024-based units with one decimal: 1536 gives 1.5 KB and 1048576 gives 1.0 MB.
        /// Values under 1024, including negatives, stay in bytes.
        /// </summary>
        public static string LongSizeToString(long size)
        {
            if (size >= 1024 * 1024 * 1024)
            {
                return $"{size / (1024.0 * 1024.0 * 1024.0):F1} GB";
            }
            else if (size >= 1024 * 1024)
            {
                return $"{size / (1024.0 * 1024.0):F1} MB";
            }
            else if (size >= 1024)
            {
                return $"{size / 1024.0:F1} KB";
            }
            else
            {
                return $"{size} Bytes";
            }
        }
    }
}
