/*
 * Holds a file's path, name and date-time as plain settable properties.
 */
using System;

namespace BeldaTec
{
    public class FileAttributesModel
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public DateTime FileDateTime { get; set; }
    }
}
