/*
 * Finds the document's hatch pattern named "Solid", falling back to the table's entry at index -1
 * when no pattern has that name.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;


namespace TELSAZO.Palette.Extensions
{
    public static class HatchPatternTable_ExtensionMethods
    {
        public static HatchPattern GetSolidHatchPattern(this HatchPatternTable table) {

            var pattern = table.FindName("Solid");

            return (pattern == null) ? table[-1] : pattern;
        }
    }
}
