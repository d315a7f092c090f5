/*
 * Finds COM objects already registered in the Windows Running Object Table for given prog ids, and
 * separately starts a new COM instance by prog id. GetRunningInstances resolves each prog id to
 * its class GUID, walks every moniker in the table, and returns the objects whose display names
 * contain one of those GUIDs. EstablishPhotoshopConnection instead creates a fresh instance,
 * falling back to the Photoshop prog id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;


namespace TELSAZO.Palette.Automation
{
    public class ROTUtilities
    {
        // ROT is an operating system tool for housing running instances of software
        // that has a clerk, so that external developers that wish to interact with established running instances
        // can search via a moniker for an already open instance
        [DllImport("ole32.dll")]
        static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        [DllImport("ole32.dll")]
        public static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
        
        // https://stackoverflow.com/questions/1867524/accessing-running-instances-via-rot-runningobjecttable
        // Getting multiple instances via the ROT
        public static List<dynamic> GetRunningInstances(string[] progIds)
        {
            var progs = new List<string>();
            foreach (var progId in progIds)
            {
                var t = Type.GetTypeFromProgID(progId);
                if (t != null)
                {
                    // GUIDs are kept upper-case without braces so they can be matched against
                    // upper-cased moniker display names; unknown prog ids are skipped.
                    progs.Add(t.GUID.ToString().ToUpper());
                }
            }

            IRunningObjectTable rot = null;
            GetRunningObjectTable(0, out rot);

            if (rot == null)
            {
                // Returns null rather than an empty list when the table or its enumerator cannot
                // be obtained, so callers must check for both.
                return null;
            }

            IEnumMoniker enumMoniker = null;
            rot.EnumRunning(out enumMoniker);

            if (enumMoniker == null)
            {
                return null;
            }
            enumMoniker.Reset();

            var list = new List<dynamic>();

            var fetched = new IntPtr();
            var rgelt = new IMoniker[1];
            // Fetches one moniker at a time; a zero result (S_OK) means one was returned, and any
            // other value ends the walk.
            while (enumMoniker.Next(1, rgelt, fetched) == 0)
            {
                IBindCtx ctxMoniker;
                CreateBindCtx(0, out ctxMoniker);
                if (ctxMoniker != null)
                {
                    string display_name;
                    rgelt[0].GetDisplayName(ctxMoniker, null, out display_name);
                    foreach (var prog in progs)
                    {
                        // The first matching prog id adds the object and stops the inner loop, so
                        // each object is listed at most once.
                        if (display_name.ToUpper().IndexOf(prog) > 0)
                        {
                            object runningInstance;
                            rot.GetObject(rgelt[0], out runningInstance);
                            if (runningInstance != null)
                            {
                                list.Add(runningInstance);
                                break;
                            }
                        }
                    }
                }
            }
            return list;
        }

        public bool EstablishPhotoshopConnection(string applicationKey, string actionDescriptor, out Type pst, out object app_obj, out string descriptor_type)
        {
            app_obj = null;
            pst = null;
            descriptor_type = null;
            if (String.IsNullOrEmpty(applicationKey))
            {
                applicationKey = "Photoshop.Application";
            }

            pst = Type.GetTypeFromProgID(applicationKey);

            try
            {
                // If the prog id is unknown, pst is null and CreateInstance throws, which is
                // caught and logged below with pst left null.
                app_obj = Activator.CreateInstance(pst);

                // Without a descriptor, success returns with descriptor_type left null; otherwise
                // the descriptor is passed back unchanged.
                if(String.IsNullOrEmpty(actionDescriptor))
                {
                    return true;
                }
                else
                {
                    descriptor_type = actionDescriptor;
                }
            }
            catch (Exception ex)
            {
                // Any failure to create the instance is logged and reported as false, with app_obj
                // still null.
                Logger.Log.Error(ex);
                return false;
            }

            return true;
        }
    }

}
