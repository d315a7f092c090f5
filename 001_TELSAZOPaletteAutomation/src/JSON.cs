/*
 * Holds layer mapping rows plus flags and renders them as indented JSON through System.Text.Json,
 * which WriteToFile then writes to disk.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;

namespace TELSAZO.Palette.Automation
{
    public class RhinoPhotoshopInstruction
    {
        public List<RhinoPhotoshopMappingRow> MappingRows { get; set; } = new List<RhinoPhotoshopMappingRow>();
        /// <summary>
        /// Set to the local time when the object is constructed.
        /// </summary>
        public DateTime? DateCreated { get; set; } = DateTime.Now;

        public bool LegacyMode { get; set; } = false;
        public bool Log { get; set; }

        public string ToJSON()
        {
            string json = JsonSerializer.Serialize(this, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            return json;
        }

        public bool WriteToFile(string file_path)
        {
            try
            {
                File.WriteAllText(file_path, ToJSON());
                return true;
            }
            catch  
            {
                return false;
            }
        }
    }

    public class RhinoPhotoshopMappingRow
    {
        public Guid RHLayerId { get; set; }
        public string PSLayer { get; set; }
        public string PDFFileName { get; set; }
        public bool Process { get; set; }
        public int ExportMode { get; set; }
    }
}
