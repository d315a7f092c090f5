/*
 * Holds the enumerations the palette code shares. ProcessingModeOverride matches ProcessingMode
 * except that NoOverride stands where Ignore does, so an override can never make a page be
 * skipped.
 */
using System;

namespace TELSAZO.Palette
{
    public enum WorkingFolderMode { Auto, Custom }
    public enum ResolutionMode { Auto, Custom }
    [Flags]
    public enum LayerExportMode { Hatch=0x01, Verbatim=0x02 }
    public enum QueueMode { Local, Remote }
    public enum ProcessingModeOverride { NoOverride, Full, PdfExportOnly, ComposeOnly };
    public enum ProcessingMode { Ignore, Full, PdfExportOnly, ComposeOnly };
    public enum ProcessingStatus { Idle, Queued, Exporting, Compositing, Flattening, Complete}
}
