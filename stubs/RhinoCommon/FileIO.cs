// Stand-in for Rhino (RhinoCommon): file options, the binary archive that carries plug-in data inside
// a document, PDF output, and the stand-in's own plain document format (JSON in a .3dm file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool WriteGeometryOnly { get; set; }
        public bool WriteSelectedObjectsOnly { get; set; }
    }

    public class FileReadOptions
    {
        public bool ImportMode { get; set; }
        public bool ImportReferenceMode { get; set; }
    }

    public class BinaryArchiveWriter
    {
        readonly BinaryWriter _writer;
        internal BinaryArchiveWriter(Stream stream) { _writer = new BinaryWriter(stream, Encoding.UTF8); }

        public void Write3dmChunkVersion(int major, int minor) { _writer.Write(major); _writer.Write(minor); }
        public void WriteString(string value) { _writer.Write(value != null); if (value != null) _writer.Write(value); }

        public void WriteDictionary(ArchivableDictionary dictionary)
        {
            _writer.Write(dictionary.Version);
            WriteString(dictionary.Name);
            _writer.Write(dictionary.Count);
            foreach (var item in dictionary)
            {
                _writer.Write(item.Key);
                switch (item.Value)
                {
                    case string s: _writer.Write((byte)1); _writer.Write(s); break;
                    case int i: _writer.Write((byte)2); _writer.Write(i); break;
                    case bool b: _writer.Write((byte)3); _writer.Write(b); break;
                    case double d: _writer.Write((byte)4); _writer.Write(d); break;
                    case Guid g: _writer.Write((byte)5); _writer.Write(g.ToByteArray()); break;
                    // Values of any other type are written as a bare type byte with no value, and
                    // ReadDictionary drops such keys, so they are lost in this stub; RhinoCommon's
                    // ArchivableDictionary also stores types such as Point3d and arrays.
                    default: _writer.Write((byte)0); break;
                }
            }
            _writer.Flush();
        }
    }

    public class BinaryArchiveReader
    {
        readonly BinaryReader _reader;
        internal BinaryArchiveReader(Stream stream) { _reader = new BinaryReader(stream, Encoding.UTF8); }

        public void Read3dmChunkVersion(out int major, out int minor) { major = _reader.ReadInt32(); minor = _reader.ReadInt32(); }
        public string ReadString() => _reader.ReadBoolean() ? _reader.ReadString() : null;

        public ArchivableDictionary ReadDictionary()
        {
            var dictionary = new ArchivableDictionary(_reader.ReadInt32(), ReadString());
            for (int n = _reader.ReadInt32(); n > 0; n--)
            {
                var key = _reader.ReadString();
                switch (_reader.ReadByte())
                {
                    case 1: dictionary.Set(key, _reader.ReadString()); break;
                    case 2: dictionary.Set(key, _reader.ReadInt32()); break;
                    case 3: dictionary.Set(key, _reader.ReadBoolean()); break;
                    case 4: dictionary.Set(key, _reader.ReadDouble()); break;
                    case 5: dictionary.Set(key, new Guid(_reader.ReadBytes(16))); break;
                }
            }
            return dictionary;
        }
    }

    /// <summary>
    /// A PDF of layout pages. Nothing is rendered: each page has the layout's size and lists, as text,
    /// what was visible in the layout when the page was added.
    /// </summary>
    public class FilePdf
    {
        readonly List<(double width, double height, List<string> lines)> _pages = new List<(double, double, List<string>)>();

        public static FilePdf Create() => new FilePdf();

        public int AddPage(ViewCaptureSettings settings)
        {
            var page = settings.PageView;
            var points = RhinoMath.UnitScale(page.Document.PageUnitSystem, UnitSystem.Inches) * 72;
            var lines = new List<string> { $"Layout {page.PageName} at {settings.Resolution:0} dpi" };
            lines.AddRange(settings.ListVisible());
            _pages.Add((page.PageWidth * points, page.PageHeight * points, lines));
            return _pages.Count - 1;
        }

        public void Write(string filename)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (var (width, height, lines) in _pages)
            {
                var text = new StringBuilder($"BT /F1 9 Tf 11 TL 20 {Num(height - 24)} Td\n");
                foreach (var line in lines)
                    text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                text.Append("ET");
                objects.Add($"<< /Length {Encoding.ASCII.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {Num(width)} {Num(height)}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Add($"{objects.Count} 0 R");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(filename, pdf.ToString(), Encoding.ASCII);
        }

        static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The stand-in's document format: JSON with the layers, block definitions, objects, views and
    /// layouts (with their details), user strings and dictionaries, and each plug-in's data.
    /// </summary>
    static class DocumentFile
    {
        internal static void Read(RhinoDoc doc, string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            if (json["PageUnitSystem"] != null) doc.PageUnitSystem = (UnitSystem)Enum.Parse(typeof(UnitSystem), (string)json["PageUnitSystem"]);
            if (json["ModelUnitSystem"] != null) doc.ModelUnitSystem = (UnitSystem)Enum.Parse(typeof(UnitSystem), (string)json["ModelUnitSystem"]);

            foreach (JObject l in json["Layers"] ?? new JArray())
            {
                var layer = new Layer
                {
                    Name = (string)l["Name"],
                    IsVisible = (bool?)l["Visible"] ?? true,
                    IsLocked = (bool?)l["Locked"] ?? false,
                    PlotColor = System.Drawing.ColorTranslator.FromHtml((string)l["PlotColor"] ?? "#000000"),
                };
                if (l["Id"] != null) layer.Id = (Guid)l["Id"];
                if ((Guid?)l["ParentId"] is Guid parent) layer.ParentLayerId = parent;
                else if (l["Parent"] != null) layer.ParentLayerId = doc.Layers[doc.Layers.FindByFullPath((string)l["Parent"], -1)].Id;
                ReadDictionary(layer.UserDictionary, l["UserDictionary"]);
                foreach (var vp in (JObject)l["PerViewportVisible"] ?? new JObject())
                    layer.SetPerViewportVisible(Guid.Parse(vp.Key), (bool)vp.Value);
                doc.Layers.Add(layer);
            }
            if (doc.Layers.Count == 0) doc.Layers.Add(new Layer { Name = "Default" });

            foreach (JObject v in json["Views"] ?? new JArray())
            {
                if (v["Layout"] == null)
                {
                    doc.Views.Add(new RhinoView(doc, (string)v["Name"], (Guid?)v["Id"] ?? Guid.Empty));
                    continue;
                }
                var page = doc.Views.Add(new RhinoPageView(doc, (string)v["Layout"], (Guid?)v["Id"] ?? Guid.Empty, (double)v["Width"], (double)v["Height"]));
                ReadUserStrings(page.MainViewport, v["UserStrings"]);
            }
            if (doc.Views.GetStandardRhinoViews().Length == 0) doc.Views.Add(new RhinoView(doc, "Top", Guid.Empty));

            foreach (JObject b in json["Blocks"] ?? new JArray())
            {
                var idef = doc.InstanceDefinitions.Add(new InstanceDefinition { Name = (string)b["Name"] });
                if (b["Id"] != null) idef.Id = (Guid)b["Id"];
                idef.SourceArchive = (string)b["LinkedFile"];
                idef.SourceArchiveTime = (DateTime?)b["LinkedFileTime"] ?? DateTime.MinValue;
                foreach (JObject o in b["Objects"] ?? new JArray())
                    idef.Objects.Add(ReadObject(doc, o, true));
            }
            foreach (JObject o in json["Objects"] ?? new JArray())
                doc.Objects.All.Add(ReadObject(doc, o, false));

            if (json["ActiveView"] != null) doc.Views.ActiveView = doc.Views.Find((string)json["ActiveView"], false);

            foreach (var data in (JObject)json["PlugInData"] ?? new JObject())
            {
                // Plug-in data is matched to a loaded plug-in by name in this stub, whereas Rhino
                // keys plug-in document data by the plug-in's id.
                var plugin = PlugIn.LoadedPlugIns.FirstOrDefault(p => p.Name == data.Key);
                using (var stream = new MemoryStream(Convert.FromBase64String((string)data.Value)))
                    plugin?.CallReadDocument(doc, new BinaryArchiveReader(stream), new FileReadOptions());
            }
            doc.Modified = false;
        }

        static RhinoObject ReadObject(RhinoDoc doc, JObject o, bool inBlock)
        {
            var attributes = new ObjectAttributes { LayerIndex = o["Layer"] == null ? 0 : doc.Layers.FindByFullPath((string)o["Layer"], 0) };
            RhinoPageView page = null;
            if (o["Page"] != null)
            {
                page = doc.Views.GetPageViews().First(p => p.PageName == (string)o["Page"]);
                attributes.Space = ActiveSpace.PageSpace;
                attributes.ViewportId = page.MainViewport.Id;
            }
            RhinoObject obj;
            var points = ((JArray)o["Points"] ?? new JArray()).Select(p => new Point3d((double)p[0], (double)p[1], p.Count() > 2 ? (double)p[2] : 0)).ToList();
            switch ((string)o["Type"])
            {
                case "Hatch":
                    var hatch = Hatch.Create(new[] { new PolylineCurve(points) }, 0, 0, 1, doc.ModelAbsoluteTolerance)[0];
                    hatch.PatternIndex = (int?)o["Pattern"] ?? 0;
                    obj = new HatchObject(doc, hatch, attributes);
                    break;
                case "Instance":
                    var idef = doc.InstanceDefinitions.Find((string)o["Block"]);
                    var xform = o["Transform"] != null ? Transform.FromArray(o["Transform"].Select(t => (double)t).ToArray()) : Transform.Identity;
                    obj = new InstanceObject(doc, new InstanceReferenceGeometry(idef.Id, xform, () => Box(idef)), attributes);
                    break;
                case "Detail":
                    var r = o["Rect"].Select(t => (double)t).ToArray();
                    var viewport = new RhinoViewport(page, ViewportType.DetailViewport, (string)o["Name"], (Guid?)o["ViewportId"] ?? Guid.Empty);
                    if (o["ModelWindow"] is JArray w)
                        viewport.ModelWindow = new BoundingBox(new Point3d((double)w[0], (double)w[1], 0), new Point3d((double)w[2], (double)w[3], 0));
                    ReadUserStrings(viewport, o["UserStrings"]);
                    obj = new DetailViewObject(doc, new DetailView(new BoundingBox(new Point3d(r[0], r[1], 0), new Point3d(r[2], r[3], 0))), attributes, viewport);
                    break;
                default:
                    obj = new RhinoObject(doc, new PolylineCurve(points), attributes);
                    break;
            }
            if (o["Id"] != null) obj.Id = (Guid)o["Id"];
            obj.IsHidden = (bool?)o["Hidden"] ?? false;
            obj.IsLocked = (bool?)o["Locked"] ?? false;
            obj.IsInstanceDefinitionGeometry = inBlock;
            return obj;
        }

        static BoundingBox Box(InstanceDefinition idef)
        {
            var boxes = idef.Objects.Select(o => o.Geometry.GetBoundingBox(false)).Where(b => b.IsValid).ToList();
            return new BoundingBox(boxes.SelectMany(b => new[] { b.Min, b.Max }));
        }

        /// <summary>A linked block's objects are those of the linked document.</summary>
        internal static void ReadLinkedBlock(RhinoDoc doc, InstanceDefinition idef)
        {
            var json = JObject.Parse(File.ReadAllText(idef.SourceArchive));
            foreach (JObject o in json["Objects"] ?? new JArray())
                if ((string)o["Type"] != "Detail" && o["Page"] == null)
                    idef.Objects.Add(ReadObject(doc, o, true));
            idef.SourceArchiveTime = File.GetLastWriteTimeUtc(idef.SourceArchive);
        }

        internal static void Write(RhinoDoc doc, string path)
        {
            var json = new JObject
            {
                ["PageUnitSystem"] = doc.PageUnitSystem.ToString(),
                ["ModelUnitSystem"] = doc.ModelUnitSystem.ToString(),
                ["ActiveView"] = doc.Views.ActiveView?.MainViewport.Name,
                ["Layers"] = new JArray(doc.Layers.Where(l => !l.IsDeleted).Select(l => new JObject
                {
                    ["Id"] = l.Id,
                    ["Name"] = l.Name,
                    ["ParentId"] = l.ParentLayerId == Guid.Empty ? null : (JToken)l.ParentLayerId,
                    ["Visible"] = l.IsVisible,
                    ["Locked"] = l.IsLocked,
                    ["PlotColor"] = System.Drawing.ColorTranslator.ToHtml(l.PlotColor),
                    ["UserDictionary"] = WriteDictionary(l.UserDictionary),
                    ["PerViewportVisible"] = new JObject(l.PerViewportVisibility.Select(kv => new JProperty(kv.Key.ToString(), kv.Value))),
                })),
                ["Views"] = new JArray(doc.Views.Select(v => v is RhinoPageView p
                    ? new JObject { ["Layout"] = p.PageName, ["Id"] = p.MainViewport.Id, ["Width"] = p.PageWidth, ["Height"] = p.PageHeight, ["UserStrings"] = WriteUserStrings(p.MainViewport) }
                    : new JObject { ["Name"] = v.MainViewport.Name, ["Id"] = v.MainViewport.Id })),
                ["Blocks"] = new JArray(doc.InstanceDefinitions.Where(d => !d.IsDeleted).Select(d => new JObject
                {
                    ["Id"] = d.Id, ["Name"] = d.Name, ["LinkedFile"] = d.SourceArchive, ["LinkedFileTime"] = d.SourceArchiveTime,
                    ["Objects"] = new JArray(d.Objects.Select(o => WriteObject(doc, o))),
                })),
                ["Objects"] = new JArray(doc.Objects.All.Where(o => !o.IsDeleted).Select(o => WriteObject(doc, o))),
            };
            var data = new JObject();
            foreach (var plugin in PlugIn.LoadedPlugIns)
            {
                var options = new FileWriteOptions();
                if (!plugin.CallShouldCallWriteDocument(options)) continue;
                using (var stream = new MemoryStream())
                {
                    plugin.CallWriteDocument(doc, new BinaryArchiveWriter(stream), options);
                    data[plugin.Name] = Convert.ToBase64String(stream.ToArray());
                }
            }
            json["PlugInData"] = data;
            File.WriteAllText(path, json.ToString());
        }

        static JObject WriteObject(RhinoDoc doc, RhinoObject o)
        {
            var json = new JObject { ["Id"] = o.Id, ["Layer"] = doc.Layers[o.Attributes.LayerIndex]?.FullPath, ["Hidden"] = o.IsHidden, ["Locked"] = o.IsLocked };
            if (o.Attributes.Space == ActiveSpace.PageSpace)
                json["Page"] = (doc.Views.Find(o.Attributes.ViewportId) as RhinoPageView)?.PageName;
            JArray Points(Curve c) => new JArray(c.Points.Select(p => new JArray(p.X, p.Y, p.Z)));
            switch (o)
            {
                case HatchObject h: json["Type"] = "Hatch"; json["Pattern"] = h.HatchGeometry.PatternIndex; json["Points"] = Points(h.HatchGeometry.Outer); break;
                case InstanceObject i: json["Type"] = "Instance"; json["Block"] = i.InstanceDefinition.Name; json["Transform"] = new JArray(i.InstanceXform.ToArray()); break;
                case DetailViewObject d:
                    var b = d.Geometry.Box;
                    var w = d.Viewport.ModelWindow;
                    json["Type"] = "Detail"; json["Name"] = d.Viewport.Name; json["ViewportId"] = d.Viewport.Id;
                    json["Rect"] = new JArray(b.Min.X, b.Min.Y, b.Max.X, b.Max.Y);
                    if (w.IsValid) json["ModelWindow"] = new JArray(w.Min.X, w.Min.Y, w.Max.X, w.Max.Y);
                    json["UserStrings"] = WriteUserStrings(d.Viewport);
                    break;
                default: json["Type"] = "Curve"; json["Points"] = Points((Curve)o.Geometry); break;
            }
            return json;
        }

        static void ReadUserStrings(RhinoViewport viewport, JToken json)
        {
            foreach (var kv in (JObject)json ?? new JObject()) viewport.SetUserString(kv.Key, (string)kv.Value);
        }
        static JObject WriteUserStrings(RhinoViewport viewport) => new JObject(viewport.UserStrings.Select(kv => new JProperty(kv.Key, kv.Value)));

        static void ReadDictionary(ArchivableDictionary dictionary, JToken json)
        {
            foreach (var kv in (JObject)json ?? new JObject())
            {
                switch (kv.Value.Type)
                {
                    case JTokenType.Boolean: dictionary.Set(kv.Key, (bool)kv.Value); break;
                    case JTokenType.Integer: dictionary.Set(kv.Key, (int)kv.Value); break;
                    case JTokenType.Float: dictionary.Set(kv.Key, (double)kv.Value); break;
                    default: dictionary.Set(kv.Key, (string)kv.Value); break;
                }
            }
        }
        static JObject WriteDictionary(ArchivableDictionary dictionary) =>
            new JObject(dictionary.Select(kv => new JProperty(kv.Key, kv.Value is Guid g ? g.ToString() : kv.Value)));

        internal static void ReadSettings(PersistentSettings settings, string text)
        {
            void Read(PersistentSettings s, JObject json)
            {
                foreach (var kv in (JObject)json["Values"] ?? new JObject()) s.Values[kv.Key] = (string)kv.Value;
                foreach (var key in (JArray)json["Hidden"] ?? new JArray()) s.Hidden.Add((string)key);
                foreach (var kv in (JObject)json["Children"] ?? new JObject()) Read(s.Child(kv.Key), (JObject)kv.Value);
            }
            Read(settings, JObject.Parse(text));
        }

        internal static string WriteSettings(PersistentSettings settings)
        {
            JObject Write(PersistentSettings s) => new JObject
            {
                ["Values"] = new JObject(s.Values.Select(kv => new JProperty(kv.Key, kv.Value))),
                ["Hidden"] = new JArray(s.Hidden),
                ["Children"] = new JObject(s.Children.Select(kv => new JProperty(kv.Key, Write(kv.Value)))),
            };
            return Write(settings).ToString();
        }
    }
}
