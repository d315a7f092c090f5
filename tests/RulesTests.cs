/*
 * Checks the helper rules the export jobs depend on: layer selection by regular expression, twin
 * layers, lookups of blocks nesting an object, wildcard and file-name strings, per-layout export
 * modes, DPI limits and the template list. All but the pure string checks run on the example
 * document.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Rhino;
using TELSAZO.Palette.Extensions;
using Xunit;

namespace TELSAZO.Palette.Tests
{
    /// <summary>The rules the jobs rest on, on the example document.</summary>
    public class RulesTests
    {
        [Fact]
        public void Layer_filter_expression_matches_the_end_of_the_full_path() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            // ::(Floors|Walls) matches the tail of the full paths of the two layers.
            Assert.Equal(new[] { "Floors", "Walls" }, doc.Layers.GetLayersByFilterExpression("::(Floors|Walls)").Select(l => l.Name));
            Assert.Empty(doc.Layers.GetLayersByFilterExpression("Architecture::Walls"));
            // The pattern is a regular expression, so P.*ing matches both Paving and Planting.
            Assert.Equal(new[] { "Paving", "Planting" }, doc.Layers.GetLayersByFilterExpression("P.*ing").Select(l => l.Name));
            // A pattern of only whitespace selects every layer.
            Assert.Equal(doc.Layers.Count(), doc.Layers.GetLayersByFilterExpression("  ").Length);
        });

        [Fact]
        public void A_twin_layer_is_made_beside_its_layer_and_found_again() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var walls = doc.Layers.First(l => l.Name == "Walls");
            // With create false, a missing twin gives null rather than making one.
            Assert.Null(walls.GetTwin(doc, false));
            var twin = walls.GetTwin(doc, true);
            // The twin sits under the same parent as its layer, named after it with an
            // _ILLUSTRATIVE suffix.
            Assert.Equal("Architecture::Walls_ILLUSTRATIVE", twin.FullPath);
            // Asking again without create finds the twin just made, with the same index.
            Assert.Equal(twin.Index, walls.GetTwin(doc, false).Index);
        });

        [Fact]
        public void Definitions_holding_an_object_include_those_that_nest_its_block() => Host.Run(() =>
        {
            var path = Host.OpenExample().Path;
            var json = JObject.Parse(File.ReadAllText(path));
            ((JArray)json["Blocks"]).Add(JObject.Parse("{ 'Name': 'Grove', 'Objects': [ { 'Type': 'Instance', 'Block': 'Tree', 'Layer': 'Landscape::Planting' } ] }"));
            // The active document is closed before its file is rewritten with a Grove block that
            // nests a Tree instance.
            RhinoDoc.ActiveDoc.Dispose();
            File.WriteAllText(path, json.ToString());
            var doc = RhinoDoc.Open(path, out _);
            var hatch = doc.InstanceDefinitions.Find("Tree").Object(0);
            // The hatch inside Tree is held by Tree directly and by Grove through its nested Tree.
            var holders = doc.InstanceDefinitions.FindInstanceDefinitionsContainingObject(hatch.Id).Select(d => d.Name);
            // Duplicates are removed before comparing, so only which definitions appear, and in
            // what order, is checked.
            Assert.Equal(new[] { "Tree", "Grove" }, holders.Distinct());
        });

        [Fact]
        public void Wildcard_search_turns_stars_and_question_marks_into_a_pattern() 
        {
            // An escaped \* stays a literal star, an unescaped * becomes .*, and the pattern is
            // anchored at both ends.
            Assert.Equal(@"^a\*b.*$", @"a\*b*".ToWildCardPattern());
            Assert.Matches("*::w?lls".ToWildCardPattern(), "Architecture::walls");
            // Because of the anchors, w?lls alone cannot match a longer full path.
            Assert.DoesNotMatch("w?lls".ToWildCardPattern(), "Architecture::walls");
            // The slash and the colon each become a hyphen.
            Assert.Equal("Layer-1-", "Layer/1:".ToFileNameSafeString());
        }

        [Fact]
        public void Export_mode_defaults_to_hatch_per_layout() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var pages = doc.Views.GetPageViews();
            var floors = doc.Layers.First(l => l.Name == "Floors");
            // Verbatim is set for the first layout only.
            floors.SetExportModeByLayoutId(pages[0].MainViewport.Id, LayerExportMode.Verbatim);
            Assert.Equal(LayerExportMode.Verbatim, floors.GetExportModeByLayoutId(pages[0].MainViewport.Id));
            // The second layout has no mode set for Floors, so it falls back to Hatch.
            Assert.Equal(LayerExportMode.Hatch, floors.GetExportModeByLayoutId(pages[1].MainViewport.Id));
            Assert.Contains(floors, doc.Layers.GetLayersForExportByLayoutIdByExportMode(LayerExportMode.Verbatim, pages[0].MainViewport.Id, false));
            // A layer is listed under one export mode per layout, never both.
            Assert.DoesNotContain(floors, doc.Layers.GetLayersForExportByLayoutIdByExportMode(LayerExportMode.Hatch, pages[0].MainViewport.Id, false));
        });

        [Fact]
        public void DPI_is_clamped_and_sets_the_pixel_size_of_the_page() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var settings = ValviNoPlugIn.Instance.Settings;
            settings.SetDefaultDPI(20);
            // Values are clamped to the range 50 to 1200.
            Assert.Equal(50, settings.GetDefaultDPI());
            settings.SetDefaultDPI(5000);
            Assert.Equal(1200, settings.GetDefaultDPI());
            settings.SetDefaultDPI(150);

            var page = doc.Views.GetPageViews()[0];
            page.SetDPI(150);
            // 2480 by 1754 pixels fit a 420 by 297 mm sheet at 150 DPI: 420 / 25.4 × 150 ≈ 2480.
            Assert.Equal((2480, 1754), (page.GetPixelWidth(), page.GetPixelHeight()));
            // In Auto mode the job queue gets -1 instead of a DPI; only Custom passes the set
            // value.
            Assert.Equal(-1, page.GetDPIForJobQueue());
            page.SetResolutionMode(ResolutionMode.Custom);
            Assert.Equal(150, page.GetDPIForJobQueue());
        });

        [Fact]
        public void Template_list_holds_the_folders_templates_and_each_layouts_own() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var folder = Path.Combine(Path.GetDirectoryName(doc.Path), "Templates");
            Directory.CreateDirectory(folder);
            // notes.txt is not a .psdt file and must not show up in the list.
            foreach (var name in new[] { "b.psdt", "a.psdt", "notes.txt" }) File.WriteAllText(Path.Combine(folder, name), "");
            doc.SetDefaultTemplateFile(Path.Combine(folder, "b.psdt"));
            // The first layout's own template lies outside the folder and is still listed.
            doc.Views.GetPageViews()[0].SetTemplatePath("/elsewhere/c.psdt");

            var list = doc.GetActiveTemplateFileList(1000);
            // Names come back sorted, each once, with the folder's templates and the layout's own
            // merged.
            Assert.Equal(new[] { "a.psdt", "b.psdt", "c.psdt" }, list.Select(Path.GetFileName));
        });
    }
}
