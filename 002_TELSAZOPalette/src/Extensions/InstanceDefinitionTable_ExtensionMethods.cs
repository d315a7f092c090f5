/*
 * Searches a document's block definitions for those that hold a given object, directly or through
 * nested block instances, and walks upward from a definition to every definition that contains it.
 * Each public entry point starts the search and hands one shared list down by ref to a private
 * recursive helper of the same name, which appends to it as it goes; the list is returned as an
 * array.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using TELSAZO.Palette.Utilities;

using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace TELSAZO.Palette.Extensions
{
    public static class InstanceDefinitionTable_ExtensionMethods
    {
        /// <summary>
        /// Every definition in the table is a starting point, so a nested definition can be reached
        /// both on its own and through a definition that uses it.
        /// </summary>
        internal static InstanceDefinition[] FindInstanceDefinitionsContainingObject(this InstanceDefinitionTable table, Guid object_id)
        {
            var found_idefs = new List<InstanceDefinition>();

            foreach (var idef in table)
            {
                table.FindInstanceDefinitionsContainingObject(idef, ref found_idefs, object_id);
            }

            return found_idefs.ToArray();
        }

        private static void FindInstanceDefinitionsContainingObject(this InstanceDefinitionTable table, InstanceDefinition idef, ref List<InstanceDefinition> found_idefs, Guid object_id)
        {
            // Null, deleted and empty definitions add nothing.
            if (idef != null && !idef.IsDeleted && idef.ObjectCount > 0)
            {
                for (int i = 0; i < idef.ObjectCount; i++)
                {
                    var obj = idef.Object(i);

                    if (obj != null)
                    {
                        if (obj is InstanceObject)
                        {
                            // Nested instances are searched recursively; when the object is found
                            // inside a nested definition, that nested definition is added, and
                            // the outer one after it.
                            var found_before = found_idefs.Count;
                            table.FindInstanceDefinitionsContainingObject((obj as InstanceObject).InstanceDefinition, ref found_idefs, object_id);
                            if (found_idefs.Count > found_before)
                            {
                                found_idefs.Add(idef);
                            }
                        }
                        else
                        {
                            // Only non-instance objects are compared by Id, so the Id of an
                            // instance object placed in a definition never matches here.
                            if (object_id == obj.Id)
                            {
                                found_idefs.Add(idef);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The definition passed in is not itself in the result, only the definitions GetContainers
        /// reports for it and, recursively, theirs.
        /// </summary>
        internal static InstanceDefinition[] FindInstanceDefinitionContainers(this InstanceDefinitionTable table, InstanceDefinition idef)
        {
            var containers = new List<InstanceDefinition>();

            foreach (var container in idef.GetContainers())
            {
                table.FindInstanceDefinitionContainers(container, ref containers);
            }

            return containers.ToArray();
        }

        private static void FindInstanceDefinitionContainers(this InstanceDefinitionTable table, InstanceDefinition container, ref List<InstanceDefinition> containers)
        {
            // A container reached along two paths is listed once, but its own containers are still
            // walked each time it is reached.
            if (!containers.Contains(container))
            {
                containers.Add(container);
            }

            foreach (var cc in container.GetContainers())
            {
                table.FindInstanceDefinitionContainers(cc, ref containers);
            }
        }
    }
}
