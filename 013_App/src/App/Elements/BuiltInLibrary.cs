/*
 * Presents the experiment runners of one AddInDataSource as an internal library that is always
 * fully loaded. Each ExperimentRunner becomes a LibraryObjectInfo filled from its facility model,
 * and a model id is resolved by scanning the same runners. The constructor hands four handlers to
 * the data source. Each handler ignores its arguments and calls NotifyLibraryChanged with this
 * library. Nothing loads asynchronously, so LoadTask is an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AddInContexts;
using AddInRegistry;
using App.Diagnostics;
using App.Facility;
using App.FunctionBases;
using Constraints;

namespace App.Elements
{

    internal class BuiltInLibrary : LibraryBase
    {
        /// <summary>
        /// Source of the runner sequence, the icon and the project id; every member below reads it
        /// on each call rather than caching.
        /// </summary>
        private readonly AddInDataSource dataSource;

        /// <summary>
        /// dataSource must not be null: the base initializer calls dataSource.ay() before the body
        /// runs, so a null argument throws NullReferenceException there.
        /// </summary>
        public BuiltInLibrary(AddInDataSource dataSource, LibraryManager manager)
            : base(manager, dataSource.ay())
        {
            this.dataSource = dataSource;
            this.dataSource.A(new EventHandler<ItemEventArgs>(OnItemChanged));
            this.dataSource.A(new Action<ExperimentRunner>(OnRunnerChanged));
            this.dataSource.A(new Action<ExperimentRunner, string>(OnRunnerRenamed));
            this.dataSource.A(new Action<AddInDataSource>(OnDataSourceChanged));
        }

        public override string Name
        {
            get
            {
                return ResourceStrings.aCs();
            }
        }

        public override System.Guid? ProjectID
        {
            get
            {
                // A null data source gives a null ProjectID; LibraryManager compares this value
                // when it checks a newly loaded library for a duplicate project.
                return dataSource?.aZ();
            }
        }

        public override Image Icon
        {
            get
            {
                return dataSource.Bc();
            }
        }

        public override bool IsInternal
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Select is lazy, so each enumeration rebuilds the infos from the runners present at that
        /// moment; renamed or removed runners show up on the next read without any cache to clear.
        /// </summary>
        protected override IEnumerable<LibraryObjectInfo> GetObjectInfos()
        {
            return dataSource.DXe.Select(delegate (ExperimentRunner runner)
            {
                LibraryObjectInfo jfVar = new LibraryObjectInfo();
                jfVar.SetName(runner.Name);
                jfVar.SetDescription(runner.GetFacilityModel().Description());
                jfVar.SetIcon(runner.Icon);
                jfVar.SetIconBytes(runner.IconBytes);
                jfVar.SetModelId(runner.GetFacilityModel().GetModelId());
                jfVar.SetUpdateCount(runner.GetFacilityModel().GetUpdateCount());
                jfVar.SetVisibility(runner.GetFacilityModel().GetVisibility());
                return jfVar;
            });
        }

        /// <summary>
        /// Linear scan in runner order that returns the first runner whose model id equals id; null
        /// when no runner matches, including when there are no runners.
        /// </summary>
        protected internal override FacilityModel ResolveToObject(Guid id)
        {
            foreach (ExperimentRunner item in dataSource.DXe)
            {
                if (item.GetFacilityModel().GetModelId() == id)
                {
                    return item.GetFacilityModel();
                }
            }
            return null;
        }

        /// <summary>
        /// Every model already sits in memory, so the tolerant lookup is the same scan and also
        /// returns null when nothing matches.
        /// </summary>
        protected internal override FacilityModel TryResolveToObject(Guid id)
        {
            return ResolveToObject(id);
        }

        public override bool IsFullyLoaded
        {
            get
            {
                return true;
            }
        }

        public override Task LoadTask
        {
            get
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The sender and event data are not used; any item change is reported as a change of the
        /// whole library.
        /// </summary>
        private void OnItemChanged(object sender, ItemEventArgs e)
        {
            this.E().NotifyLibraryChanged(this);
        }

        private void OnRunnerChanged(ExperimentRunner runner)
        {
            this.E().NotifyLibraryChanged(this);
        }

        private void OnRunnerRenamed(ExperimentRunner runner, string oldname)
        {
            this.E().NotifyLibraryChanged(this);
        }

        private void OnDataSourceChanged(AddInDataSource source)
        {
            this.E().NotifyLibraryChanged(this);
        }
    }
}
