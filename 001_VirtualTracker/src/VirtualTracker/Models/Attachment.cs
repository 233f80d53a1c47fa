/*
 * Holds an attachment's metadata and turns a byte count stored as text into a readable size
 * string. FileSizeFormatString parses FileSize again on each read, so a value assigned through its
 * setter is replaced on the next get, and it falls back to the raw text when parsing fails.
 */
using System;

namespace VirtualTracker.Models
{
    public class Attachment
    {
        private static string[] suffixes = { " Bytes", " KB", " MB", " GB", " TB", " PB" };

        public Attachment()
        {
        }

        private string _fileSizeFormat;
        public int AttachmentId { get; set; }
        public DateTime DateCreated { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public int InstructionId { get; set; }
        public string LocationUrl { get; set; }
        public int OwnerId { get; set; }
        public string SasUri { get; set; }

        public string FileSizeFormatString
        {
            get
            {
                // Text that doesn't parse as a number, including null or empty, is returned
                // unchanged.
                if (double.TryParse(FileSize, out double fileSizeBytes))
                {
                    _fileSizeFormat = ToSize(fileSizeBytes);
                }
                else
                {
                    _fileSizeFormat = FileSize;
                }
                return _fileSizeFormat;
            }
            set
            {
                _fileSizeFormat = value;
            }
        }

        public static string ToSize(Double number, int precision = 2)
        {
            var index = 0;

            // Strict greater-than keeps exactly 1024 as "1024 Bytes", while 1536 divides once to
            // 1.5 and becomes "1.5 KB".
            while (number > 1024)
            {
                number /= 1024.0;

                index++;
            }

            return Math.Round(number, precision).ToString() + suffixes[index];
        }
    }
}
