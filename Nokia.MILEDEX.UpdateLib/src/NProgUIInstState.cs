/*
 * Holds the UI state of one program in an install list: selection, enabled flag, progress, install
 * path and installation state, each raising PropertyChanged when set. Setting IsSelected spreads
 * the choice to the program's dependencies, and to its bundle dependencies, reached through each
 * NProgramConfigMap's State. It then recomputes which programs are depended on, and those are
 * disabled. A root pass marks visited states with bVisited and clears the marks in a finally
 * block. Events go through m_UICallBackDispatcher when it is set and the caller is on another
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Called from any thread to change the PropertyChange event to run on application main thread.
    /// The dispatcher must be set from the app via a property, typically when the UI launches.
    /// Due to no Form/WPF ref from UpdateLib.NGUI we cannot create the dispatcher ourselves.
    /// </summary>
    /// <param name="name">The name of changed property that assoc. with invoke</param>
    public delegate void OnPropertyChangedHandler(string name);

    public class NProgUIInstState : INotifyPropertyChanged
    {
        protected bool bSelected;
        protected bool bEnabled = true;
        protected long nProgress;
        protected long nProgressMax = 100;
        protected string strInstPath;
        protected bool bFixedLanguage;
        protected bool bDependedOn;
        protected bool bVisibleDetails;
        protected NProgramConfigMap programConfigMap;
        protected InstallationState state;
        /// <summary>
        /// True only during a root selection pass, for dependency states that pass has already
        /// handled; the root call clears it for every state it added to its list.
        /// </summary>
        protected bool bVisited;
        /// <summary>
        /// While null, OnPropertyChanged raises events on whatever thread sets a property.
        /// </summary>
        public Dispatcher m_UICallBackDispatcher = null;

        public NProgUIInstState(NProgramConfigMap cfg)
        {
            programConfigMap = cfg;

            CurrentState = InstallationState.ToBeInstalled;
            OnPropertyChanged("CurrentState");
        }

        public bool IsSelected
        {
            get
            {
                return bSelected;
            }

            set
            {
                // Passing true for bundles makes bundle dependencies follow this value, and null
                // makes this call a new root pass with its own visit list.
                SetIsSel(value, true, null);
            }
        }

        public long Progress
        {
            get
            {
                return nProgress;
            }
            set
            {
                nProgress = value;

                OnPropertyChanged("Progress");
            }
        }

        public long ProgressMax
        {
            get
            {
                return nProgressMax;
            }
            set
            {
                nProgressMax = value;

                OnPropertyChanged("ProgressMax");
            }
        }

        public string InstPath
        {
            get
            {
                return strInstPath;
            }
            set
            {
                strInstPath = value;

                OnPropertyChanged("InstPath");
            }
        }

        public bool IsFixedLanguage
        {
            get
            {
                return bFixedLanguage;
            }
            set
            {
                bFixedLanguage = value;

                OnPropertyChanged("IsFixedLanguage");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value;

                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Read-only; only UpdateListDepOn changes it, raising the change event itself.
        /// </summary>
        public bool IsDependedOn
        {
            get
            {
                return bDependedOn;
            }
        }

        public bool IsVisibleDetails
        {
            get
            {
                return bVisibleDetails;
            }
            set
            {
                bVisibleDetails = value;

                OnPropertyChanged("IsVisibleDetails");
            }
        }

        public InstallationState CurrentState
        {
            get
            {
                return state;
            }
            set
            {
                state = value;

                OnPropertyChanged("CurrentState");
            }
        }

        public void UpdateDependantSelection()
        {
            UpdateDependantSelectionImpl(false, null);
        }

        protected void SetIsSel(bool bVal, bool bBundles, List<NProgUIInstState> listDepVisited)
        {
            // Unchanged values do nothing, which ends the recursion when a dependency is already
            // selected.
            if (bVal != this.bSelected)
            {
                this.bSelected = bVal;

                // Dependencies are updated before IsSelected is announced, so handlers already see
                // the dependency states that follow from it.
                UpdateDependantSelectionImpl(bBundles, listDepVisited);
                
                OnPropertyChanged("IsSelected");
            }
        }

        protected void UpdateDependantSelectionImpl(bool bBundles, List<NProgUIInstState> listDepVisited)
        {
            // The call that creates the visit list owns it; only that call recomputes depended-on
            // flags and clears the bVisited marks.
            bool bRoot = listDepVisited == null;
            if (bRoot)
                listDepVisited = new List<NProgUIInstState>();

            try
            {
                if (bBundles)
                {
                    // Bundle dependencies copy this selection both ways, true or false, sharing
                    // this pass's visit list.
                    foreach (NProgramConfigMap depCfg in programConfigMap.ConfigSel.BundleDependencies)
                        depCfg.State.SetIsSel(IsSelected, false, listDepVisited);
                }

                foreach (NProgramConfigMap cfg in programConfigMap.ConfigSel.Dependencies)
                {
                    NProgUIInstState depState = cfg.State;
                    if (!depState.bVisited)
                    {
                        depState.bVisited = true;
                        // Dependencies are only ever selected here, never deselected: if A depends
                        // on B, deselecting A leaves B selected, though UpdateListDepOn then
                        // clears B's depended-on flag and enables it again.
                        if (IsSelected)
                            depState.IsSelected = true;

                        listDepVisited.Add(depState);
                    }
                }

                if (bRoot)
                {
                    // Gathers direct dependencies plus the dependencies of each bundle dependency,
                    // skipping entries already in the list.
                    List<NProgramConfigMap> listOnWhomDepends = new List<NProgramConfigMap>();
                    listOnWhomDepends.AddRange(programConfigMap.ConfigSel.Dependencies);
                    foreach (NProgramConfigMap depCfgSW in programConfigMap.ConfigSel.BundleDependencies)
                    {
                        foreach (NProgramConfigMap cfg in depCfgSW.ConfigSel.Dependencies)
                        {
                            if (!listOnWhomDepends.Contains(cfg))
                                listOnWhomDepends.Add(cfg);
                        }
                    }

                    UpdateListDepOn(listOnWhomDepends, new List<NProgramConfigMap>(), IsSelected);
                }
            }
            finally
            {
                if (bRoot)
                {
                    // Runs in finally so an exception cannot leave states marked and skipped by
                    // later passes.
                    foreach (NProgUIInstState depState in listDepVisited)
                        depState.bVisited = false;
                }
            }
        }

        /// <summary>
        /// Depth-first walk where listVisited handles each config once per pass, also stopping
        /// cycles. bRefSelected is true when this program or any selected program on the path
        /// depends on the node: with A unselected, B selected and B depending on C, C receives
        /// false || true and is disabled.
        /// </summary>
        protected void UpdateListDepOn(List<NProgramConfigMap> listDeps, List<NProgramConfigMap> listVisited, bool bRefSelected)
        {
            foreach (NProgramConfigMap cfg in listDeps)
            {
                if (!listVisited.Contains(cfg))
                {
                    listVisited.Add(cfg);
                    NProgUIInstState uiCfg = cfg.State;
                    // Fields change and events fire only on a real transition.
                    if (bRefSelected != uiCfg.bDependedOn)
                    {
                        uiCfg.bDependedOn = bRefSelected;

                        if (uiCfg.bDependedOn)
                        {
                            // A program that others depend on is disabled, and clearing the flag
                            // enables it again.
                            uiCfg.bEnabled = false;
                        }
                        else
                        {
                            uiCfg.bEnabled = true;
                        }

                        uiCfg.OnPropertyChanged("IsDependedOn");
                        uiCfg.OnPropertyChanged("IsEnabled");
                    }

                    // Recurses even when this node's flag did not change, since a selected node
                    // makes its own dependencies depended on.
                    UpdateListDepOn(cfg.ConfigSel.Dependencies, listVisited, bRefSelected || uiCfg.IsSelected);
                }
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // CheckAccess is false on a thread other than the dispatcher's; Invoke blocks until
            // this method runs again on that thread, where it takes the else branch.
            if (m_UICallBackDispatcher != null && !m_UICallBackDispatcher.CheckAccess())
            {
                // we are in a thread different than main thread
                // change this call to run on main thread...
                m_UICallBackDispatcher.Invoke(DispatcherPriority.Normal, new OnPropertyChangedHandler(OnPropertyChanged),
                                                name);
            }
            else
            {
                // im on the same thread e.g. main thread...
                // so run as usual
                PropertyChangedEventHandler handler = PropertyChanged;
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave it null.
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }

        }
        #endregion
    }
}
