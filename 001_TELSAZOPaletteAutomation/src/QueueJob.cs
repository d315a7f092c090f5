/*
 * Describes one job: whether to update an image or prepare a template, which files and viewport it
 * concerns, and the target resolution and size. ToJson gives an indented JSON copy, and equality
 * compares every property.
 */
using System;
using System.Text.Json;

namespace TELSAZO.Palette.Automation
{
    public struct QueueJob : IEquatable<QueueJob>
    {
        public JobType Action { get; set; }
        public uint? InstanceId { get; set; }
        public Guid? ViewportId { get; set; }
        public uint RuntimeSerialNumber { get; set; }
        public string WorkingFilePath { get; set; }

        public string TemplateFilePath { get; set; }
        public string TemplateSaveFilePath { get; set; }

        public int DPI { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Log { get; set; }

        public string ToJson()
        {
            string json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            return json;
        }

        /// <summary>
        /// Because this is an explicit implementation, it is used only through an
        /// IEquatable&lt;QueueJob&gt; reference or generic comparers; a plain Equals call on the
        /// struct uses the default ValueType comparison.
        /// </summary>
        bool IEquatable<QueueJob>.Equals(QueueJob other)
        {
            return Action == other.Action
                && InstanceId == other.InstanceId
                && ViewportId == other.ViewportId
                && RuntimeSerialNumber == other.RuntimeSerialNumber
                && WorkingFilePath == other.WorkingFilePath
                && TemplateFilePath == other.TemplateFilePath
                && TemplateSaveFilePath == other.TemplateSaveFilePath
                && DPI == other.DPI
                && Width == other.Width
                && Height == other.Height
                && Log == other.Log;
        }

        public enum JobType
        {
            UpdatePhotoshop = 0,
            PrepareTemplate = 1
        }
    }
}
