/*
 * Tests the Photoshop automation library on a machine without Photoshop or COM, checking that each
 * interop call answers through its failure path with the expected message. They also check the
 * registry-based install report, the running-object-table query, and the parsing of script output,
 * including broken JSON. The remaining tests cover the instruction file's JSON layout, QueueJob
 * equality inside a queue, memory-size formatting and the embedded scripts. The Job helper builds
 * the jobs that several tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.Win32;
using TELSAZO.Palette.Automation;
using TELSAZO.Palette.Automation.Extensions;
using Xunit;

namespace TELSAZO.Palette.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// Each call gets a new ViewportId and its own temp-folder working path, so no two jobs
        /// from it share those values.
        /// </summary>
        static QueueJob Job(QueueJob.JobType action) => new QueueJob
        {
            Action = action,
            ViewportId = Guid.NewGuid(),
            WorkingFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".psd"),
            TemplateFilePath = "template.psdt",
            TemplateSaveFilePath = "saved.psdt",
            DPI = 150, Width = 1754, Height = 1240,
        };

        // There is no COM here, so each job that needs Photoshop ends in the library's own error path.
        [Theory]
        [InlineData(QueueJob.JobType.UpdatePhotoshop)]
        [InlineData(QueueJob.JobType.PrepareTemplate)]
        public void ProcessFile_job_without_Photoshop_answers_through_the_error_path(QueueJob.JobType action)
        {
            Assert.False(new PhotoshopInterop().ProcessFile(Job(action), out var message));
            Assert.StartsWith("Error automating Photoshop ", message);
        }

        [Fact]
        public void ProcessFile_with_an_unknown_action_is_invalid()
        {
            // The cast gives a JobType value the test expects ProcessFile to reject with its
            // Invalid Action answer rather than try to automate.
            Assert.False(new PhotoshopInterop().ProcessFile(Job((QueueJob.JobType)7), out var message));
            Assert.Equal("Invalid Action", message);
        }

        [Fact]
        public void Photoshop_calls_without_Photoshop_fail()
        {
            var interop = new PhotoshopInterop();
            Assert.False(interop.ProcessFile("w.psd", "t.psdt", 300, 10, 10, out var message));
            Assert.StartsWith("Error automating Photoshop", message);
            Assert.False(interop.BuildTemplate("w.psd", "t.psdt", true, out message));
            Assert.StartsWith("Error automating Photoshop", message);
            Assert.False(interop.ExportImage("w.psd", "jpg"));
            Assert.False(interop.Purge());
            // The test expects IsAvailable to be true even while every Photoshop call above fails.
            Assert.True(interop.IsAvailable());
        }

        [Fact]
        public void ReportPhotoshopStatus_lists_the_installed_versions()
        {
            // With no Photoshop key in the registry the report is empty; the key added below then
            // yields one line, led by a newline.
            Assert.Equal(string.Empty, PhotoshopInterop.ReportPhotoshopStatus());
            // Under Wow6432Node: a 32-bit install, listed but not looked up in the ROT, which takes
            // the native installs by ProgID, and Mono has no ProgIDs (Type.GetTypeFromProgID
            // throws NotImplementedException).
            const string key = @"Software\Wow6432Node\Adobe\Photoshop\140.0";
            using (var version = Registry.LocalMachine.CreateSubKey(key))
                version.SetValue("ApplicationPath", @"C:\Program Files\Adobe\Photoshop\");
            try
            {
                Assert.Equal("\nPhotoshop.Application.140 (32 bit)", PhotoshopInterop.ReportPhotoshopStatus());
            }
            finally
            {
                // Deleting the whole tree in finally removes the key even when the assertion
                // fails, so the empty-report check holds on the next run.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node");
            }
        }

        [Fact]
        public void ROT_is_read_and_empty()
        {
            Assert.Empty(ROTUtilities.GetRunningInstances(new string[0]));
        }

        [Fact]
        public void ScriptResult_reads_script_output_and_survives_broken_json()
        {
            var good = ScriptResult.Deserialize("{\"success\":true,\"message\":\"Primed\",\"doc\":{\"DPI\":300,\"Width\":10,\"Height\":20}}");
            Assert.True(good.Success);
            Assert.Equal("Primed", good.Message);
            Assert.Equal(300, good.Doc.DPI);

            // The truncated text makes parsing fail; Deserialize is expected to return a failed
            // result carrying the parser's error rather than throw.
            var broken = ScriptResult.Deserialize("{\"Success\":tru");
            Assert.False(broken.Success);
            Assert.StartsWith("JSON parsing error ", broken.Message);
        }

        [Fact]
        public void Instruction_file_holds_its_rows_and_export_modes()
        {
            var instruction = new RhinoPhotoshopInstruction();
            var id = Guid.NewGuid();
            instruction.MappingRows.Add(new RhinoPhotoshopMappingRow { RHLayerId = id, PSLayer = "RH_Walls", PDFFileName = "walls.pdf", Process = true, ExportMode = 2 });
            var path = Path.GetTempFileName();
            Assert.True(instruction.WriteToFile(path));

            var row = JsonDocument.Parse(File.ReadAllText(path)).RootElement.GetProperty("MappingRows")[0];
            Assert.Equal(id, row.GetProperty("RHLayerId").GetGuid());
            Assert.Equal("RH_Walls", row.GetProperty("PSLayer").GetString());
            Assert.Equal(2, row.GetProperty("ExportMode").GetInt32());
            // A path under an existing file cannot be created, and the test expects WriteToFile to
            // answer false rather than throw.
            Assert.False(instruction.WriteToFile(Path.Combine(path, "no", "such.json")));
        }

        [Fact]
        public void QueueJob_equality_keeps_a_queue_free_of_duplicates()
        {
            var job = Job(QueueJob.JobType.UpdatePhotoshop);
            var queue = new Queue<QueueJob>();
            queue.Enqueue(job);
            Assert.Contains(job, queue);
            // The next assertion holds only if assignment copies the job and equality compares
            // DPI: the copy's 300 then differs from the queued 150.
            var other = job;
            other.DPI = 300;
            Assert.DoesNotContain(other, queue);
            // ToJson is expected to write the action as its number, with a space after the colon.
            Assert.Contains("\"Action\": 0", job.ToJson());
        }

        [Fact]
        public void ToMemorySize_scales_by_the_unit()
        {
            // 1536 bytes over 1024 gives 1.5 KB; the expected text uses the current culture's
            // format, so the test holds whatever the decimal separator.
            Assert.Equal((1.5).ToString("0.00") + " KB", 1536L.ToMemorySize(Int64_ExtensionMethods.SizeUnits.KB));
        }

        [Fact]
        public void Scripts_ship_as_ExtendScript()
        {
            foreach (var script in new[] { Automation.Properties.Resources.prime_template, Automation.Properties.Resources.synchronise_pdfs,
                Automation.Properties.Resources.export_background, Automation.Properties.Resources.build_template })
                Assert.Contains("var args = arguments;", script);
        }
    }
}
