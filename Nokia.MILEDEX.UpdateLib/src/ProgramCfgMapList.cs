using System;
using System.Collections.ObjectModel;
using Nokia.ElneBex;
using System.Collections;

namespace Nokia.MILEDEX.UpdateLib
{
    public class ProgramCfgMapList : ObservableCollection<NProgramConfigMap>
    {

        /// <summary>
        /// Exact string match on ProgramID. Returns the first match, or null if none is found.
        /// </summary>
        public NProgramConfigMap Find(string strID)
        {
            foreach (NProgramConfigMap item in this)
            {
                if (item.ProgramID == strID)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        ///     Gets programs selected by user to be installed.
        /// </summary>
        /// <remarks>
        ///     Excludes programs of which the same or a newer version is already installed.
        /// </remarks>
        public System.Collections.ArrayList GetSelected()
        {
            ArrayList ar = new ArrayList();

            foreach (NProgramConfigMap map in this)
            {
                if (map.State.IsSelected && !map.ConfigSel.IsSameOrNewerInstalled)
                    ar.Add(map);
            }
            return ar;
        }

        /// <summary>
        /// Output lists each program after what it depends on, with each program at most once, and
        /// skips ones already installed at the same or a newer version. For example, if A depends
        /// on B, then [A] gives [B, A].
        /// </summary>
        public static System.Collections.ArrayList MakeDepOrder(System.Collections.ArrayList ar)
        {
            ArrayList arOut = new ArrayList();
            foreach (NProgramConfigMap nmap in ar)
            {
                AddProgramsInDepOrder(nmap, arOut);
            }

            return arOut;
        }

        /// <summary>
        ///     Returns a list of programs (inc <c>mapRoot</c> itself) in this collection
        ///     depending on <c>mapRoot</c> (including recursively through other
        ///     dependencies). If mapRoot is not in this collection, return <c>null</c>.
        /// </summary>
        public ProgramCfgMapList GetDependingConfigs(NProgramConfigMap mapRoot)
        {
            if (!Contains(mapRoot))
                return null;

            ProgramCfgMapList mapsByDeps = new ProgramCfgMapList();
            mapsByDeps.Add(mapRoot);
            foreach (NProgramConfigMap map in this)
            {
                // DependsOn follows dependencies at any depth, so indirect dependents are included
                // too. The Contains test keeps mapRoot from being added twice.
                if (!mapsByDeps.Contains(map) && DependsOn(map, mapRoot))
                {
                    mapsByDeps.Add(map);
                }
            }
            return mapsByDeps;
        }

        /// <summary>
        /// Sets the language of every program whose language follows the given program
        /// (its "lang-from" attribute) to the language of that program.
        /// <param name="cfgDependantFrom">Config of depended-on</param>
        /// </summary>
        public void SetDependantLanguages(NProgramConfigMap cfgDependantFrom)
        {
            foreach (NProgramConfigMap map in this)
            {
                if (map.LangFrom == cfgDependantFrom.ProgramID)
                {
                    map.LangID = cfgDependantFrom.LangID;
                }
            }
        }

        /// <summary>
        /// Initalize depending configs' language by the 'dependant' on
        /// </summary>
        public void InitDependingLanguages()
        {
            foreach (NProgramConfigMap map in this)
            {
                // A program whose LangFrom names an ID that is not in this list keeps its current
                // LangID.
                if (map.IsDependentOnOtherPkgLang)
                {
                    NProgramConfigMap mapFrom = Find(map.LangFrom);
                    if (mapFrom != null)
                    {
                        map.LangID = mapFrom.LangID;
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through ConfigSel.Dependencies and returns true if mapAlledgedDep is reachable
        /// at any depth.
        /// </summary>
        protected bool DependsOn(NProgramConfigMap map, NProgramConfigMap mapAlledgedDep)
        {
            foreach (NProgramConfigMap dep in map.ConfigSel.Dependencies)
            {
                if (dep == mapAlledgedDep || DependsOn(dep, mapAlledgedDep))
                {
                    return true;
                }
            }
            return false;
        }

        protected static void AddProgramsInDepOrder(NProgramConfigMap cfg, ArrayList arTo)
        {
            // add dependend-on first
            foreach (NProgramConfigMap cd in cfg.ConfigSel.Dependencies)
            {
                AddProgramsInDepOrder(cd, arTo);
            }
            // This check stops a shared dependency from being added once for each program that
            // needs it.
            if (!arTo.Contains(cfg))
            {
                if (cfg.ConfigSel != null && !cfg.ConfigSel.IsSameOrNewerInstalled)
                    arTo.Add(cfg);
            }
            // Bundle dependencies are added after cfg, while ordinary dependencies are added
            // before it.
            foreach (NProgramConfigMap cb in cfg.ConfigSel.BundleDependencies)
            {
                AddProgramsInDepOrder(cb, arTo);
            }
        }
    }
}
