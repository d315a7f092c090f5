/*
 * Models the result a script reports back: a success flag, a message, console lines and details of
 * the open document with its metadata. ToString renders it as indented JSON, and Deserialize reads
 * such JSON with case-insensitive property names.
 */
using TELSAZO.Palette.Automation.Language;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TELSAZO.Palette.Automation
{
    public class Info
    {
        public string Title { get; set; }
        public string Category { get; set; }
        public List<object> Keywords { get; set; }
        public string CreationDate { get; set; }
        public string Instructions { get; set; }
    }

    public class Doc
    {
        public int DPI { get; set; }
        public bool Saved { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public int PixelAspectRatio { get; set; }
        public Info Info { get; set; }
    }

    public class ScriptResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<string> Console { get; set; }
        public Doc Doc { get; set; }

        public override string ToString()
        {
            string json = JsonSerializer.Serialize(this, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            return json;
        }

        public static ScriptResult Deserialize(string in_json)
        {
            ScriptResult sr = new ScriptResult();
            try
            {
                // The JSON literal null yields a null result here, which is returned as is.
                sr = JsonSerializer.Deserialize<ScriptResult>(in_json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                // Parse errors, including null or malformed input, return the fresh empty result
                // marked failed, with the localized parse error text followed by the exception
                // message.
                sr.Success = false;
                sr.Message = strings.JSONParseError + " " + ex.Message;
            }
            return sr;
        }
    }

}
