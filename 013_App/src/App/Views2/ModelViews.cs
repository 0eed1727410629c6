/*
 * Builds the host objects for the application's log, report, Gantt, data and tool-panel views,
 * plus a set of plain container hosts. Each ItemViewBase host creates a model from the project
 * controller and experiment runner in its constructor, passes that model to a matching
 * IViewFactory method in CreateViewUsing, and returns it as the ISelectionProvider from ViewUI.
 * Most log families are pairs that share an abstract base and differ only in the model class the
 * constructor installs (an Interactive or a Planning variant) and in the integer ViewType. Hosts
 * whose model takes a selector wire the created view to it in CreateViewUsing, clear it in
 * CheckCloseView once the base agrees to close, and dispose the model in Dispose. ProcessListView
 * also listens to a SelectionManager shared through the runner's model data and keeps a map from
 * each process to the view the primary view container built for it.
 */
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Caching;
using App.Adapters2;
using App.Gauges;
using App.Commands;
using App.Commands.Tables;
using App.Drawing;
using AgentModel;
using App.Facility;
using App.Containers;
using DevExpress.XtraBars;
using App.Elements2;
using App.Tables;
using App.Model2;
using App.ListViews;
using App.ViewStates;
using App.ResourceLogs;
using App.Expressions;
using App.Views2;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Displays;
using Editing;
using Presentation;
using App.Support2;
using ItemViewBase = AgentModel.ItemViewBase;





namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Process Data View Base Class
	//
	abstract class ProcessDataViewBase : ItemViewBase
	{
		/// <summary>
		/// Only the derived constructors (ProcessChartView, ProcessTableView) assign this field,
		/// and they do so after this base constructor has returned. Model, ViewUI and
		/// CreateViewUsing all read this one field, so the object the factory draws, the selection
		/// provider and the returned model are the same instance.
		/// </summary>
		protected MaterialUsageLogView ProcessModel;

		/// <summary>
		/// Only the parent reaches ItemViewBase. The concrete MaterialUsageLogView is chosen in
		/// each subclass body, which runs after this constructor, so ProcessModel is still null
		/// while this constructor runs.
		/// </summary>
		public ProcessDataViewBase(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		/// <summary>
		/// Returns the field with no null check. It gives null until a subclass constructor has
		/// completed.
		/// </summary>
		public MaterialUsageLogView Model()
		{
			return ProcessModel;
		}

		/// <summary>
		/// Passes the subclass-chosen model to the factory's material-usage method and returns the
		/// factory's object unchanged. Nothing here keeps a reference to the created view or wires
		/// a selector into the model.
		/// </summary>
		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateMaterialUsageLogView(ProcessModel);
		}

		/// <summary>
		/// Neither subclass overrides the title, so the chart and table hosts show the same
		/// localized text. Only the installed model and ViewType tell them apart.
		/// </summary>
		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MaterialUsageLogViewTitle();
			}
		}

		/// <summary>
		/// The model doubles as the selection provider, so selection queries reach the same object
		/// the factory was given.
		/// </summary>
		public override ISelectionProvider ViewUI
		{
			get
			{
				return ProcessModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Process Chart View
	//
	class ProcessChartView : ProcessDataViewBase
	{
		public ProcessChartView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
            // ProcessChartModel reads its logs from the runner's ResultsWriter, while the table
            // sibling installs ProcessTableModel, which reads PlanResultsWriter. Apart from
            // ViewType, this assignment is the only difference between the two hosts.
            ProcessModel = new ProcessChartModel(projectInfo, scenarioInfo);
        }
		/// <summary>
		/// Returns a fixed integer. No two classes in this file return the same value, and the
		/// table sibling returns the next one up.
		/// </summary>
		public override int ViewType
		{
			get
			{
				return 64;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Process Table View
	//
	class ProcessTableView : ProcessDataViewBase
	{
		public ProcessTableView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// Installs the planning-side model. The shared base title, factory method and
			// selection provider are unchanged, so this line and ViewType are the only differences
			// from the chart host.
			ProcessModel = new ProcessTableModel(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 65;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Process Chart Model (the interactive run's material usage log)
	//
	class ProcessChartModel : MaterialUsageLogView
	{
		/// <summary>
		/// Adds no state of its own. The MaterialUsageLogView base receives both arguments, and the
		/// four overrides below supply the source-specific parts.
		/// </summary>
		public ProcessChartModel(ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(projectInfo, scenarioInfo)
		{
		}

		/// <summary>
		/// Required by the base: chooses the runner's ResultsWriter as the IModelLogs source. The
		/// method uses only the runner the base passes in and reads no field of this class.
		/// </summary>
		protected override App.Diagnostics.IModelLogs GetLogsFrom(ExperimentRunner scenarioInfo)
		{
			return scenarioInfo.ResultsWriter();
		}

		/// <summary>
		/// The prefix "Interactive" is the counterpart of "Planning" in ProcessTableModel. These
		/// two classes differ in exactly four members: the log source, this prefix, the status
		/// command and the empty-list text.
		/// </summary>
		protected override string LogNamePrefix => "Interactive";

		/// <summary>
		/// Returns InteractiveResultsStatus, while the planning variant returns PlanResultsStatus.
		/// The value is a fixed enum member and is the same for every instance.
		/// </summary>
		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;

		/// <summary>
		/// The expression body calls LocalizedStrings on every read, so the text is looked up each
		/// time the base asks for it rather than captured once.
		/// </summary>
		public override string EmptyListNotification => LocalizedStrings.MaterialUsageLogInteractiveEmptyListNotification();
	}

	//----------------------------------------------------------------------------------------------------
	// Process Table Model (the plan's material usage log)
	//
	class ProcessTableModel : MaterialUsageLogView
	{
		/// <summary>
		/// Mirrors ProcessChartModel member for member, swapping each interactive choice (writer,
		/// prefix, status command, empty-list string) for its planning counterpart.
		/// </summary>
		public ProcessTableModel(ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(projectInfo, scenarioInfo)
		{
		}

		protected override App.Diagnostics.IModelLogs GetLogsFrom(ExperimentRunner scenarioInfo)
		{
			// Reads from PlanResultsWriter rather than ResultsWriter. Whatever the base does with
			// the returned IModelLogs is shared with the interactive model.
			return scenarioInfo.PlanResultsWriter();
		}

		protected override string LogNamePrefix => "Planning";

		/// <summary>
		/// Pairs the planning log source with the PlanResultsStatus command, in the same way the
		/// interactive model pairs ResultsWriter with InteractiveResultsStatus.
		/// </summary>
		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;

		public override string EmptyListNotification => LocalizedStrings.MaterialUsageLogPlanningEmptyListNotification();
	}
}


namespace App.Gauges
{
	//----------------------------------------------------------------------------------------------------
	// Inventory Review View Base Class
	//
	abstract class InventoryReviewViewBase : ItemViewBase
	{
		private ProjectController _projectInfo;

		/// <summary>
		/// Typed as ExpressionLogBase and assigned by InventoryReviewLogView or
		/// InventoryReviewDetailView after this base constructor returns. Model, ViewUI and
		/// CreateViewUsing all read it.
		/// </summary>
		protected ExpressionLogBase InventoryReviewModel;

		/// <summary>
		/// Stores the project controller and forwards only the parent to ItemViewBase. The runner
		/// argument is consumed by the subclasses, which build the model from it.
		/// </summary>
		public InventoryReviewViewBase(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_projectInfo = projectInfo;
		}

		public ExpressionLogBase Model()
		{
			return InventoryReviewModel;
		}

		/// <summary>
		/// Must run after a subclass has assigned InventoryReviewModel, because the field is passed
		/// to the factory as it stands. Both the log and detail hosts use this same factory method.
		/// </summary>
		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateInventoryReviewLogView(InventoryReviewModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.InventoryReviewLogViewTitle();
			}
		}

		/// <summary>
		/// Returns the installed log model, so the log view and the selection provider are backed
		/// by one object.
		/// </summary>
		public override ISelectionProvider ViewUI
		{
			get
			{
				return InventoryReviewModel;
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Inventory Review Log View
	//
	class InventoryReviewLogView : InventoryReviewViewBase
	{
		public InventoryReviewLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
            // InventoryReviewLogModel reads the runner's ResultsWriter. The detail sibling differs
            // only in installing the PlanResultsWriter-based model and in its ViewType.
            InventoryReviewModel = new InventoryReviewLogModel(projectInfo, scenarioInfo);
        }
		/// <summary>
		/// Fixed integer, distinct from every other ViewType in this file; the detail sibling
		/// returns the next value.
		/// </summary>
		public override int ViewType
		{
			get
			{
				return 66;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Inventory Review Detail View
	//
	class InventoryReviewDetailView : InventoryReviewViewBase
	{
		public InventoryReviewDetailView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// InventoryReviewDetailModel is the planning-side model. The title, factory call and
			// selection provider come unchanged from the base.
			InventoryReviewModel = new InventoryReviewDetailModel(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 67;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Inventory Review Log Model (the interactive run's log)
	//
	class InventoryReviewLogModel : ExpressionLogBase
	{
		/// <summary>
		/// Has the same shape as ProcessChartModel but over ExpressionLogBase: the log source, name
		/// prefix, status command and empty-list text are the four hooks filled in.
		/// </summary>
		public InventoryReviewLogModel(ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(projectInfo, scenarioInfo)
		{
		}

		protected override App.Diagnostics.IModelLogs GetLogsFrom(ExperimentRunner scenarioInfo)
		{
			// Uses the same ResultsWriter source as the interactive material usage model, so both
			// interactive log kinds draw on one writer of the runner.
			return scenarioInfo.ResultsWriter();
		}

		protected override string LogNamePrefix => "Interactive";

		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;

		/// <summary>
		/// Reads the inventory-review interactive string on each access, because the
		/// expression-bodied property calls LocalizedStrings every time.
		/// </summary>
		public override string EmptyListNotification => LocalizedStrings.InventoryReviewLogInteractiveEmptyListNotification();
	}

	//----------------------------------------------------------------------------------------------------
	// Inventory Review Detail Model (the plan's log)
	//
	class InventoryReviewDetailModel : ExpressionLogBase
	{
		/// <summary>
		/// The planning counterpart of InventoryReviewLogModel. It adds no fields, and every
		/// override differs from that class only in choosing the planning value.
		/// </summary>
		public InventoryReviewDetailModel(ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(projectInfo, scenarioInfo)
		{
		}

		protected override App.Diagnostics.IModelLogs GetLogsFrom(ExperimentRunner scenarioInfo)
		{
			// Reads from PlanResultsWriter. This is the same source the planning material usage
			// model uses, so both planning log kinds share one writer.
			return scenarioInfo.PlanResultsWriter();
		}

		protected override string LogNamePrefix => "Planning";

		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;

		/// <summary>
		/// Returns the planning variant of the inventory-review empty-list text, looked up on each
		/// read.
		/// </summary>
		public override string EmptyListNotification => LocalizedStrings.InventoryReviewLogPlanningEmptyListNotification();
	}
}


namespace App.Gauges
{
	//----------------------------------------------------------------------------------------------------
	// Task Log View Base Class
	//
	abstract class TaskLogViewBase : ItemViewBase
	{
		private ProjectController _projectInfo;

		/// <summary>
		/// Typed as ExpressionLogView and set by TaskLogView or TaskDetailLogView in their
		/// constructor bodies. It is null until then.
		/// </summary>
		protected ExpressionLogView TaskModel;

		/// <summary>
		/// Keeps the project controller and passes only the parent on. The model itself comes from
		/// the subclass.
		/// </summary>
		public TaskLogViewBase(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_projectInfo = projectInfo;
		}

		public ExpressionLogView Model()
		{
			return TaskModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Forwards whichever task log model the subclass installed to CreateTaskLogView and
			// returns the factory's object as the view.
			return factory.CreateTaskLogView(TaskModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TaskLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return TaskModel;
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Task Log View
	//
	class TaskLogView : TaskLogViewBase
	{
		public TaskLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// The fully qualified name selects App.Commands.Tables.InteractiveLogView.
			// App.Caching, which is also imported, declares an InteractiveLogView too
			// (ResourceInfoLogView uses that one), so a bare name would be ambiguous.
			TaskModel = new App.Commands.Tables.InteractiveLogView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				// Fixed integer, distinct within the file; TaskDetailLogView returns the next
				// value.
				return 72;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Task Detail Log View
	//
	class TaskDetailLogView : TaskLogViewBase
	{
		public TaskDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// Qualified for the same reason: App.Caching also declares a PlanningLogView, which
			// PeriodicOutputDetailLogView installs.
			TaskModel = new App.Commands.Tables.PlanningLogView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 73;
			}
		}
	}
}



namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Task State Log View Base Class
	//
	abstract class TaskStateLogViewBase : AgentModel.ItemViewBase
	{
		private ProjectController _projectInfo;

		/// <summary>
		/// Written as App.ViewStates.TaskStateLogView because App.Views2, also imported, declares a
		/// host class named TaskStateLogView, so the short name would not pick the model type
		/// unambiguously.
		/// </summary>
		protected App.ViewStates.TaskStateLogView TaskStateModel;

		/// <summary>
		/// Stores the project controller and passes only the parent to AgentModel.ItemViewBase. The
		/// model is installed by the subclass body.
		/// </summary>
		public TaskStateLogViewBase(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_projectInfo = projectInfo;
		}

		public App.ViewStates.TaskStateLogView Model()
		{
			return TaskStateModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Passes the subclass-installed model to CreateTaskStateLogView. Before a subclass
			// assigns TaskStateModel, the factory would receive null.
			return factory.CreateTaskStateLogView(TaskStateModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TaskStateLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return TaskStateModel;
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Task State Log View
	//
	class TaskStateLogView : TaskStateLogViewBase
	{
		public TaskStateLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// Selects the InteractiveLogPanel in App.Commands.Tables. App.Caching has its own
			// InteractiveLogPanel, which ResourceStateLogView installs.
			TaskStateModel = new App.Commands.Tables.InteractiveLogPanel(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 74;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Task State Detail Log View
	//
	class TaskStateDetailLogView : TaskStateLogViewBase
	{
		public TaskStateDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// App.Commands.Tables.PlanningLogPanel is chosen explicitly because App.Caching also
			// has a PlanningLogPanel, which PeriodicStateDetailLogView uses.
			TaskStateModel = new App.Commands.Tables.PlanningLogPanel(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 75;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Resource Info Log View Base Class
	//
	abstract class ResourceInfoLogViewBase : AgentModel.ItemViewBase
	{
		private ProjectController _projectInfo;

		/// <summary>
		/// Typed as ResourceInfoLogPresenter and assigned by the two resource info hosts below.
		/// Model, ViewUI and CreateViewUsing read it directly.
		/// </summary>
		protected ResourceInfoLogPresenter ResourceInfoModel;

		public ResourceInfoLogViewBase(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_projectInfo = projectInfo;
		}

		public ResourceInfoLogPresenter Model()
		{
			return ResourceInfoModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Sends the installed presenter to CreateResourceInfoLogView. No selector is wired
			// back, so nothing has to be cleared on close.
			return factory.CreateResourceInfoLogView(ResourceInfoModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ResourceInfoLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return ResourceInfoModel;
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Resource Info Log View
	//
	class ResourceInfoLogView : ResourceInfoLogViewBase
	{
		public ResourceInfoLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// Here App.Caching.InteractiveLogView is meant, not the App.Commands.Tables class of
			// the same name used by TaskLogView, so the namespace has to be written out.
			ResourceInfoModel = new App.Caching.InteractiveLogView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 78;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Resource Info Detail Log View
	//
	class ResourceInfoDetailLogView : ResourceInfoLogViewBase
	{
		public ResourceInfoDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent, projectInfo, scenarioInfo )
		{
			// Installs App.Caching.PlanningLogView2 for the planning side. Title, factory method
			// and selection provider stay those of the base.
			ResourceInfoModel = new App.Caching.PlanningLogView2(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 79;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Periodic Output Statistic Log View Base Class
	//
	abstract class PeriodicOutputLogViewBase : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Private, unlike the protected fields of the earlier bases. Subclasses can only set it
		/// through SetModel, and every read goes through Model().
		/// </summary>
		private ExpressionLogViewModel _model;

		/// <summary>
		/// Takes only the parent. Subclasses receive the project and runner and pass the model they
		/// build to SetModel.
		/// </summary>
		public PeriodicOutputLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public ExpressionLogViewModel Model()
		{
			return _model;
		}

		protected void SetModel(ExpressionLogViewModel value)
		{
			_model = value;
		}

		/// <summary>
		/// Goes through Model() rather than the field, so ViewUI reports whatever was last passed
		/// to SetModel.
		/// </summary>
		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Uses Model() as well. The view therefore reflects the model set by the subclass
			// constructor, which has run by the time a constructed host is asked to create its
			// view.
			return factory.CreatePeriodicOutputStatisticLogView(Model());
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.PeriodicOutputStatisticLogViewTitle();
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Periodic Output Statistic Log View
	//
	class PeriodicOutputLogView : PeriodicOutputLogViewBase
	{
		public PeriodicOutputLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Passes a new App.Caching.InteractiveLogView2 to SetModel, which stores it for Model,
			// ViewUI and CreateViewUsing.
			SetModel(new App.Caching.InteractiveLogView2(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 80;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Periodic Output Statistic Detail Log View
	//
	class PeriodicOutputDetailLogView : PeriodicOutputLogViewBase
	{
		public PeriodicOutputDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// App.Caching.PlanningLogView is written in full because App.Commands.Tables has a
			// class of the same name, used by TaskDetailLogView.
			SetModel(new App.Caching.PlanningLogView(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 81;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Periodic State Statistic Log View Base Class
	//
	abstract class PeriodicStateLogViewBase : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Same private-field-with-setter arrangement as the periodic output base, typed here as
		/// StateLogViewModel.
		/// </summary>
		private StateLogViewModel _model;

		public PeriodicStateLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public StateLogViewModel Model()
		{
			return _model;
		}

		protected void SetModel(StateLogViewModel value)
		{
			_model = value;
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Draws the periodic state view from whatever SetModel stored. A host that never
			// called SetModel would pass null.
			return factory.CreatePeriodicStateStatisticLogView(Model());
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.PeriodicStateStatisticLogViewTitle();
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Periodic State Statistic Log View
	//
	class PeriodicStateLogView : PeriodicStateLogViewBase
	{
		public PeriodicStateLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Installs App.Caching.InteractiveLogPanel2 through SetModel. The detail sibling
			// differs only in the model class and in ViewType.
			SetModel(new App.Caching.InteractiveLogPanel2(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 82;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Periodic State Statistic Detail Log View
	//
	class PeriodicStateDetailLogView : PeriodicStateLogViewBase
	{
		public PeriodicStateDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// App.Caching.PlanningLogPanel is chosen over the App.Commands.Tables class of the
			// same name, which the task state detail host installs.
			SetModel(new App.Caching.PlanningLogPanel(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 83;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Periodic Tally Statistic Log View Base Class
	//
	abstract class PeriodicTallyLogViewBase : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Typed as TallyLogViewBase. It is written only through SetModel, and the two tally hosts
		/// below each call SetModel once in their constructors.
		/// </summary>
		private TallyLogViewBase _model;

		public PeriodicTallyLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public TallyLogViewBase Model()
		{
			return _model;
		}

		protected void SetModel(TallyLogViewBase value)
		{
			_model = value;
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Forwards Model() to CreatePeriodicTallyStatisticLogView and returns the factory's
			// object. No selector is attached.
			return factory.CreatePeriodicTallyStatisticLogView(Model());
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.PeriodicTallyStatisticLogViewTitle();
			}
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Periodic Tally Statistic Log View
	//
	class PeriodicTallyLogView : PeriodicTallyLogViewBase
	{
		public PeriodicTallyLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Stores App.Caching.InteractiveResultsLog. The planning sibling stores
			// App.Caching.PlanningResultsLog and otherwise behaves the same.
			SetModel(new App.Caching.InteractiveResultsLog(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 84;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Periodic Tally Statistic Detail Log View
	//
	class PeriodicTallyDetailLogView : PeriodicTallyLogViewBase
	{
		public PeriodicTallyDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			SetModel(new App.Caching.PlanningResultsLog(projectInfo, scenarioInfo));
		}
		public override int ViewType
		{
			get
			{
				return 85;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Element Tool Panel View
	//
	class ElementView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned by this host: created in the constructor, given the view's selector in
		/// CreateViewUsing, cleared in CheckCloseView and disposed in Dispose.
		/// </summary>
		private ElementsView _elements;

		/// <summary>
		/// Builds the ElementsView eagerly, so Model() and ViewUI return a live object before any
		/// view exists. The selector link is added only when the view is created.
		/// </summary>
		public ElementView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, IWorkbenchServices viewContainer)
			: base(parent)
		{
			_elements = new ElementsView(projectInfo, scenarioInfo);
		}

		public ElementsView Model()
		{
			return _elements;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			object viewObject = factory.CreateElementView(_elements);
			// The as cast yields null when the factory's object does not implement
			// IItemSelector<IItemDescriptor>. The model then holds a null selector, the same state
			// CheckCloseView leaves behind.
			IItemSelector<IItemDescriptor> sink = viewObject as IItemSelector<IItemDescriptor>;
			_elements.SetSelector(sink);
			return viewObject;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ElementViewTitle();
			}
		}

		public override int ViewType
		{
			get
			{
				return 23;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _elements;
			}
		}

		/// <summary>
		/// Detaches the selector only when the base agrees to close. If the base returns false, the
		/// view stays open and the model keeps pointing at it.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_elements.SetSelector(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disposes the model only on the disposing path and nulls the field, so a second Dispose
		/// call skips it. The base is disposed last in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _elements != null)
			{
				_elements.Dispose();
				_elements = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Token Tool Panel View
	//
	class TokensView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned token model. Both it and its TokenStates receive the view's selector, so both have
		/// to be released together on close.
		/// </summary>
		private ObjectTokenView _tokens;

		public TokensView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, IWorkbenchServices viewContainer)
			: base(parent)
		{
			_tokens = new ObjectTokenView(projectInfo, scenarioInfo);
		}

		public ObjectTokenView Model()
		{
			return _tokens;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			object viewObject = factory.CreateTokensView(_tokens);
			// The same sink goes to the token model and to its TokenStates, so selections from
			// either part reach one view. A view that does not implement the interface gives both
			// a null selector.
			IItemSelector<IItemDescriptor> sink = viewObject as IItemSelector<IItemDescriptor>;
			_tokens.SetSelector(sink);
			_tokens.TokenStates.SetSelector(sink);
			return viewObject;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TokensViewTitle();
			}
		}

		public override int ViewType
		{
			get
			{
				return 24;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _tokens;
			}
		}

		/// <summary>
		/// Clears TokenStates first and the token model second, the reverse of the order used when
		/// attaching. Both stay attached when the base refuses to close.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_tokens.TokenStates.SetSelector(null);
				_tokens.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			// Follows the same pattern as the other tool panels: the model is disposed and nulled
			// only when disposing is true, before the base is disposed.
			if (disposing && _tokens != null)
			{
				_tokens.Dispose();
				_tokens = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Scripted Steps Tool Panel View
	//
	class ScriptedStepsView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Qualified as App.ViewStates.ScriptedStepsView because this host class is also named
		/// ScriptedStepsView; inside the class the short name would refer to the host itself.
		/// </summary>
		private App.ViewStates.ScriptedStepsView _steps;

		/// <summary>
		/// Creates the steps model from the project and runner. The IWorkbenchServices argument is
		/// not stored by this host.
		/// </summary>
		public ScriptedStepsView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, IWorkbenchServices viewContainer)
			: base(parent)
		{
			_steps = new App.ViewStates.ScriptedStepsView(projectInfo, scenarioInfo);
		}

		public App.ViewStates.ScriptedStepsView Model()
		{
			return _steps;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			object viewObject = factory.CreateScriptedStepsView(_steps);
			IItemSelector<IItemDescriptor> sink = viewObject as IItemSelector<IItemDescriptor>;
			_steps.SetSelector(sink);
			// StepInstanceView can be null when the view is created. In that case only the outer
			// steps model receives the sink, and the same null test guards the release on close.
			if (_steps.StepInstanceView != null)
			{
				_steps.StepInstanceView.SetSelector(sink);
			}
			return viewObject;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				// The title is a fixed literal here, whereas the other hosts in this file read
				// theirs from LocalizedStrings.
				return "Scripted Steps";
			}
		}

		public override int ViewType
		{
			get
			{
				return 86;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _steps;
			}
		}

		/// <summary>
		/// Releases the step instance view's selector (if that view exists) before the outer
		/// model's selector, the reverse of the attach order.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				if (_steps.StepInstanceView != null)
				{
					_steps.StepInstanceView.SetSelector(null);
				}
				_steps.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _steps != null)
			{
				_steps.Dispose();
				_steps = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Process List View
	//
	class ProcessListView : AgentModel.ItemViewBase
	{
		private ProjectController _projectInfo;
		private IWorkbenchServices _viewContainer;
		/// <summary>
		/// Built around the shared SelectionManager. Its Document is compared with each event's
		/// sender to filter events, and it is the object the handlers are detached from on close.
		/// </summary>
		private StepSetPanel _stepSetPanel;
		/// <summary>
		/// Maps each process item to the view object the primary view container returned for it.
		/// OnProcessAdded and OnProcessReplaced add entries, OnProcessRemoved and OnProcessReplaced
		/// remove them, and the map is this host's only record of those views.
		/// </summary>
		private Dictionary<ConnectorGrid, object> _processViews = new Dictionary<ConnectorGrid, object>();
		public ProcessListView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, IWorkbenchServices viewContainer)
			: base(parent)
		{
			// Reuses the SelectionManager already stored in the model data's ProcessSelection. If
			// the slot is empty or holds another type, the as cast gives null, a new manager is
			// created and stored back, and a later ProcessListView over the same runner finds that
			// one.
			SelectionManager runningProcess = scenarioInfo.GetModelData().ProcessSelection as SelectionManager;
			if (runningProcess == null)
			{
				runningProcess = new SelectionManager(scenarioInfo.GetModelData(), projectInfo.GetOptionsLink());
				scenarioInfo.GetModelData().ProcessSelection = runningProcess;
			}

			// The handlers are attached before _stepSetPanel, _projectInfo and _viewContainer are
			// assigned. Each handler first tests _stepSetPanel for null, so an event raised in
			// that gap is ignored.
			runningProcess.AddProcessAdded(OnProcessAdded);
			runningProcess.AddProcessRemoved(OnProcessRemoved);
			// OnProcessReplaced goes through the AddProcessAdded overload for PairEventArgs, which
			// hooks the replaced event, and CheckCloseView removes it through the matching
			// RemoveProcessAdded overload, so any change to how it is registered must be mirrored
			// on close.
			runningProcess.AddProcessAdded(OnProcessReplaced);
			// OnProcessShown goes through the overload for ChangeEventArgs, which hooks the
			// selection event, and it is removed through the matching overload in CheckCloseView.
			runningProcess.AddProcessAdded(OnProcessShown);
			// The panel is built on the same manager the handlers were just attached to. Its
			// Document is what later lets the handlers recognise their own events.
			_stepSetPanel = new StepSetPanel(projectInfo, runningProcess);

			_projectInfo = projectInfo;
			_viewContainer = viewContainer;
		}

		/// <summary>
		/// Detaches the four handlers from the manager reached through the panel's Document. The
		/// base must agree to close first; a refused close leaves every subscription in place.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				// With a null Document, the unsubscription is skipped but the close is still
				// reported as allowed.
				SelectionManager runningProcess = _stepSetPanel.Document;
				if (runningProcess != null)
				{
					runningProcess.RemoveProcessAdded(OnProcessAdded);
					runningProcess.RemoveProcessRemoved(OnProcessRemoved);
					runningProcess.RemoveProcessAdded(OnProcessReplaced);
					runningProcess.RemoveProcessAdded(OnProcessShown);
				}
				return true;
			}
			return false;
		}

		public StepSetPanel Model()
		{
			return _stepSetPanel;
		}

		/// <summary>
		/// Creates a process view only when the event comes from this host's own document and the
		/// host view, view container and primary container all exist. Otherwise the item gets no
		/// map entry, and later remove or show events for it do nothing. The indexer overwrites an
		/// earlier entry for the same item instead of throwing.
		/// </summary>
		private void OnProcessAdded(object sender, ItemEventArgs e)
		{
			if (_stepSetPanel != null && _stepSetPanel.Document == sender && base.HostView != null && _viewContainer != null)
			{
				if (_viewContainer.PrimaryViewContainer != null)
				{
					// ProcessSource bundles the item with the project context's ViewHost, the
					// project controller and this panel. The container's return value is what
					// RemoveProcessView, ReplaceProcessView and EnsureVisible receive later.
					_processViews[e.Item] = _viewContainer.PrimaryViewContainer.CreateProcessView(base.HostView, new ProcessSource(e.Item, _projectInfo.GetProjectContext().ViewHost, _projectInfo, _stepSetPanel));
				}
			}
		}

		/// <summary>
		/// Removes the recorded view from the primary container, then drops the entry. An item with
		/// no entry, such as one added while HostView was still null, is ignored.
		/// </summary>
		private void OnProcessRemoved(object sender, ItemEventArgs e)
		{
			if (_stepSetPanel != null && _stepSetPanel.Document == sender && base.HostView != null)
			{
				object viewObject = null;

				if (_processViews.TryGetValue(e.Item, out viewObject))
				{
					_viewContainer.PrimaryViewContainer.RemoveProcessView(base.HostView, viewObject);
					_processViews.Remove(e.Item);
				}
			}
		}

		/// <summary>
		/// Has four outcomes, depending on which side of the pair is null. If First has a recorded
		/// view and Second is non-null, that view is reused through ReplaceProcessView. If Second
		/// is non-null and First has no recorded view, CreateProcessView makes a new one. If Second
		/// is null, First's view is removed. If both are null, nothing happens. Example: replacing
		/// A (view vA) with B drops A's entry and stores ReplaceProcessView(vA, source for B) under
		/// B.
		/// </summary>
		private void OnProcessReplaced(object sender, PairEventArgs e)
		{
			if (_stepSetPanel != null && _stepSetPanel.Document == sender && base.HostView != null)
			{
				if (_viewContainer != null)
				{
					if (_viewContainer.PrimaryViewContainer != null)
					{
						object viewObject = null;
						if (e.First != null)
						{
							// The outgoing process is looked up with TryGetValue, so one with no
							// recorded view leaves viewObject null.
							_processViews.TryGetValue(e.First, out viewObject);
							// First's entry is dropped before Second's is stored. When First and
							// Second are the same item A with view vA, the entry is therefore
							// rewritten with the replaced view rather than deleted.
							_processViews.Remove(e.First);
						}

						if (e.Second != null)
						{
							if (viewObject != null)
							{
								_processViews[e.Second] = _viewContainer.PrimaryViewContainer.ReplaceProcessView(base.HostView, viewObject, new ProcessSource(e.Second, _projectInfo.GetProjectContext().ViewHost, _projectInfo, _stepSetPanel));
							}
							else
							{
								_processViews[e.Second] = _viewContainer.PrimaryViewContainer.CreateProcessView(base.HostView, new ProcessSource(e.Second, _projectInfo.GetProjectContext().ViewHost, _projectInfo, _stepSetPanel));
							}
						}
						else if (viewObject != null)
						{
							// Reached only when First had a recorded view and there is no Second.
							// The map entry is already gone, so only the container view remains to
							// be removed.
							_viewContainer.PrimaryViewContainer.RemoveProcessView(base.HostView, viewObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks the primary container to bring the item's recorded view into sight and passes
		/// e.Source through unchanged. Items without a recorded view are ignored.
		/// </summary>
		private void OnProcessShown(object sender, ChangeEventArgs e)
		{
			if (_stepSetPanel != null && _stepSetPanel.Document == sender && base.HostView != null)
			{
				object viewObject = null;

				if (_processViews.TryGetValue(e.Item, out viewObject))
				{
					_viewContainer.PrimaryViewContainer.EnsureVisible(base.HostView, viewObject, e.Source);
				}
			}
		}

		public override int ViewType
		{
			get
			{
				// Fixed integer, distinct from every other ViewType in this file.
				return 3;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The factory receives the step-set panel, which is also the selection provider. The
			// per-process views are created separately through the primary container, not here.
			return factory.CreateProcessListView(_stepSetPanel);
		}

		/// <summary>
		/// The handlers ignore events while HostView is null, so processes announced earlier have
		/// no recorded view. RefreshProcesses on the document is called only at this point, after
		/// the host view exists.
		/// </summary>
		protected override void OnCreatedHostView()
		{
			_stepSetPanel.Document.RefreshProcesses();
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ProcessListViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				// Returns the step-set panel, the same object passed to the factory, rather than
				// the SelectionManager behind it.
				return _stepSetPanel;
			}
		}
	}
}

namespace App.Views2
{
	//------------------------------------------------------------------------------------------------
	// Data View
	//
	class CustomView : ViewHostBase
	{
		/// <summary>
		/// A container that holds no model. It supplies only a title, a null description and its
		/// ViewType.
		/// </summary>
		public CustomView(ViewHostBase parent)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.DataViewTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				// Returning null leaves this container without description text.
				// InteractiveLogsContainerView and the planning resources, owners, logs and
				// results containers return localized text instead.
				return null;
			}
		}

		public override int ViewType
		{
			get
			{
				return 20;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Results Container
	//
	class ResultsContainerView : ViewHostBase
	{
		/// <summary>
		/// Only the parent reaches ViewHostBase. Like the other containers below, this class keeps
		/// neither the project controller nor the runner.
		/// </summary>
		public ResultsContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				// The same localized title as InteractiveResultsPivotGridViewHost, which also uses
				// ExperimentResultsViewTitle.
				return LocalizedStrings.ExperimentResultsViewTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return null;
			}
		}

		public override int ViewType
		{
			get
			{
				return 21;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Logs Container
	//
	class InteractiveLogsContainerView : ViewHostBase
	{
		/// <summary>
		/// A container for the interactive log hosts. Unlike CustomView and ResultsContainerView,
		/// it returns a localized description.
		/// </summary>
		public InteractiveLogsContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.InteractiveLogsTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return LocalizedStrings.InteractiveLogsDescription();
			}
		}

		public override int ViewType
		{
			get
			{
				return 56;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Container
	//
	class PlanningContainerView : ViewHostBase
	{
		/// <summary>
		/// A planning container whose description is null, while the four planning sub-containers
		/// that follow each return localized description text.
		/// </summary>
		public PlanningContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.DecisionSupportViewTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return null;
			}
		}

		public override int ViewType
		{
			get
			{
				return 38;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Resources Container
	//
	class PlanningResourcesContainerView : ViewHostBase
	{
		/// <summary>
		/// Supplies the resource plan title and description pair from LocalizedStrings. There is no
		/// model and no view factory call.
		/// </summary>
		public PlanningResourcesContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MbdsResourcePlanTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return LocalizedStrings.MbdsResourcePlanDescription();
			}
		}

		public override int ViewType
		{
			get
			{
				return 39;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Owners Container
	//
	class PlanningOwnersContainerView : ViewHostBase
	{
		/// <summary>
		/// Uses the entity workflow title and description strings. Its ViewType sits between those
		/// of the resources and logs containers.
		/// </summary>
		public PlanningOwnersContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MbdsEntityWorkflowTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return LocalizedStrings.MbdsEntityWorkflowDescription();
			}
		}

		public override int ViewType
		{
			get
			{
				return 40;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Logs Container
	//
	class PlanningLogsContainerView : ViewHostBase
	{
		/// <summary>
		/// Supplies the planning logs title and description. Like the other containers, it is an
		/// ordinary ViewHostBase with no CheckCloseView or Dispose override.
		/// </summary>
		public PlanningLogsContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MbdsLogsTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return LocalizedStrings.MbdsLogsDescription();
			}
		}

		public override int ViewType
		{
			get
			{
				return 41;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Results Container
	//
	class PlanningResultsContainerView : ViewHostBase
	{
		/// <summary>
		/// The results container's description comes from MbdsResultsDescription. ViewType values
		/// here are fixed integers that are unique across the file.
		/// </summary>
		public PlanningResultsContainerView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MbdsResultsTitle();
			}
		}

		protected override string ViewDescription
		{
			get
			{
				return LocalizedStrings.MbdsResultsDescription();
			}
		}

		public override int ViewType
		{
			get
			{
				return 44;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Schedule Data View Base Class
	//
	abstract class ScheduleDataViewBase : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned by the base and shared by both schedule hosts. It carries the created view as its
		/// PageController between CreateViewUsing and CheckCloseView.
		/// </summary>
		private ScheduleSelectionProvider _schedule;

		/// <summary>
		/// Unlike the log hosts, the constructors in this and several later tool panels take the
		/// parent last, after the project and runner.
		/// </summary>
		public ScheduleDataViewBase(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			// The schedule is read from the runner's model data when the host is built. Each host
			// gets its own ScheduleSelectionProvider, over whatever GetSchedule returns for the
			// runner it receives.
			_schedule = new ScheduleSelectionProvider(projectInfo, scenarioInfo, scenarioInfo.GetModelData().GetSchedule());
		}

		public ScheduleSelectionProvider Model()
		{
			return _schedule;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The created view becomes the provider's PageController when it implements
			// ITableEditor. Otherwise PageController is set to null, the same value CheckCloseView
			// leaves.
			object view = factory.CreateScheduleDataView(_schedule);
			ITableEditor sink = view as ITableEditor;
			_schedule.PageController = sink;
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				// Read as a property rather than called like most LocalizedStrings members in this
				// file.
				return LocalizedStrings.ScheduleDataViewTitle;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		/// <summary>
		/// Clears PageController only when the base allows the close, so a refused close keeps the
		/// provider linked to its view.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_schedule.PageController = null;
				return true;
			}
			return false;
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Schedule Data View
	//
	class ScheduleDataViewHost : ScheduleDataViewBase
	{
		/// <summary>
		/// Adds nothing to the base except ViewType. Model construction, view creation and close
		/// handling all come from ScheduleDataViewBase.
		/// </summary>
		public ScheduleDataViewHost(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(projectInfo, scenarioInfo, parent)
		{
		}
		public override int ViewType
		{
			get
			{
				return 6;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Schedule Data View
	//
	class PlanningScheduleDataViewHost : ScheduleDataViewBase
	{
		/// <summary>
		/// Identical to ScheduleDataViewHost apart from the integer ViewType, so the planning and
		/// non-planning schedule hosts run the same code.
		/// </summary>
		public PlanningScheduleDataViewHost(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(projectInfo, scenarioInfo, parent)
		{
		}
		public override int ViewType
		{
			get
			{
				return 77;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// List Data View
	//
	class ListDataView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned lists model: it receives the view's selector while the view is open and is
		/// disposed with the host.
		/// </summary>
		private ListsView _lists;

		public ListDataView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_lists = new ListsView(projectInfo, scenarioInfo);
		}

		public ListsView Model()
		{
			return _lists;
		}

		public override int ViewType
		{
			get
			{
				return 7;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Wires the new view back into the lists model as its selector through an as cast. A
			// view without IItemSelector<IItemDescriptor> leaves the model with null.
			object view = factory.CreateListDataView(_lists);
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			_lists.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ListDataViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_lists.SetSelector(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disposes the lists model only on the disposing path and nulls the field, so a repeat
		/// call does not dispose it twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _lists != null)
			{
				_lists.Dispose();
				_lists = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Changeover Matrix View Base Class
	//
	abstract class ChangeoverMatrixViewBase : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Private to the base. Both subclasses reach it only through the inherited members, and
		/// each host instance builds its own matrix model.
		/// </summary>
		private ChangeoverMatrixView _matrices;

		public ChangeoverMatrixViewBase(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_matrices = new ChangeoverMatrixView(projectInfo, scenarioInfo);
		}

		public ChangeoverMatrixView Model()
		{
			return _matrices;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The view is created from the matrix model and then handed back to it as its
			// selector. That is why CheckCloseView has to detach it again.
			object view = factory.CreateChangeoverMatrixView(_matrices);
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			_matrices.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ChangeoverMatrixViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_matrices.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _matrices != null)
			{
				_matrices.Dispose();
				_matrices = null;
			}
			base.Dispose(disposing);
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Changeover Matrix View
	//
	class ChangeoverMatrixViewHost : ChangeoverMatrixViewBase
	{
		/// <summary>
		/// Only ViewType differs from PlanningChangeoverMatrixViewHost. Both build
		/// ChangeoverMatrixView from the runner they receive.
		/// </summary>
		public ChangeoverMatrixViewHost(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(projectInfo, scenarioInfo, parent)
		{
		}
		public override int ViewType
		{
			get
			{
				return 8;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Changeover Matrix View
	//
	class PlanningChangeoverMatrixViewHost : ChangeoverMatrixViewBase
	{
		public PlanningChangeoverMatrixViewHost(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(projectInfo, scenarioInfo, parent)
		{
		}
		public override int ViewType
		{
			get
			{
				return 76;
			}
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Table View
	//
	class TableView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned tables model. Besides the selector, it holds a table view reference that
		/// CheckCloseView clears.
		/// </summary>
		private TablesViewModel _tables;

		public TableView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_tables = new TablesViewModel(projectInfo, scenarioInfo);
		}

		public TablesViewModel Model()
		{
			return _tables;
		}

		public override int ViewType
		{
			get
			{
				return 9;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			object view = factory.CreateTableView(_tables);
			// Uses the Table2 form of IItemSelector, not the IItemDescriptor form the other tool
			// panels use. The as cast gives null for a view that implements only the descriptor
			// form.
			IItemSelector<Table2> sink = view as IItemSelector<Table2>;
			_tables.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TableViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		/// <summary>
		/// Also calls SetTableView(null) on close. Nothing in this class passes a non-null table
		/// view, so the reference being cleared is set outside this host.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_tables.SetSelector(null);
				_tables.SetTableView(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _tables != null)
			{
				_tables.Dispose();
				_tables = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Table Bindings View
	//
	class TableBindingsView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned bindings provider, wired to the view's selector in the same way as the other
		/// tool-panel models.
		/// </summary>
		private TableBindingsProvider _bindings;

		public TableBindingsView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_bindings = new TableBindingsProvider(projectInfo, scenarioInfo);
		}

		public TableBindingsProvider Model()
		{
			return _bindings;
		}

		public override int ViewType
		{
			get
			{
				return 10;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The factory builds the bindings view, and the view is passed back to the provider as
			// its selector when it implements the interface.
			object view = factory.CreateTableBindingsView(_bindings);
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			_bindings.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TableBindingsViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		/// <summary>
		/// Detaches the provider's selector only on an accepted close, leaving the link intact
		/// otherwise.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_bindings.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _bindings != null)
			{
				_bindings.Dispose();
				_bindings = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Lookup Table View
	//
	class LookupTableView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned lookup tables model. Its lifetime matches the host: created in the constructor and
		/// disposed in Dispose.
		/// </summary>
		private LookupTablesView _lookupTables;

		public LookupTableView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_lookupTables = new LookupTablesView(projectInfo, scenarioInfo);
		}

		public LookupTablesView Model()
		{
			return _lookupTables;
		}

		public override int ViewType
		{
			get
			{
				return 12;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Attaches the created lookup table view to the model as its selector, or null if the
			// view does not implement the interface.
			object view = factory.CreateLookupTableView(_lookupTables);
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			_lookupTables.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.LookupTableViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_lookupTables.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _lookupTables != null)
			{
				_lookupTables.Dispose();
				_lookupTables = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Rate Table View
	//
	class RateTableView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Owned rate table model that follows the same create, attach, detach and dispose sequence
		/// as the other table panels.
		/// </summary>
		private RateTableSource _rateTables;

		public RateTableView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			_rateTables = new RateTableSource(projectInfo, scenarioInfo);
		}

		public RateTableSource Model()
		{
			return _rateTables;
		}

		public override int ViewType
		{
			get
			{
				return 13;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The rate table view is attached back to the model as its selector so the model can
			// reach it while the view is open.
			object view = factory.CreateRateTableView(_rateTables);
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			_rateTables.SetSelector(sink);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.RateTableViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_rateTables.SetSelector(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _rateTables != null)
			{
				_rateTables.Dispose();
				_rateTables = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Neural Network Model View
	//
	class NeuralNetworkModelView : AgentModel.ItemViewBase
	{
		/// <summary>
		/// Accessed only through Model() and the private SetModel, including in the constructor and
		/// Dispose.
		/// </summary>
		private NeuralNetworkModelsView _model;

		public NeuralNetworkModelView(ProjectController projectInfo, ExperimentRunner scenarioInfo, ViewHostBase parent)
			: base(parent)
		{
			SetModel(new NeuralNetworkModelsView(projectInfo, scenarioInfo));
		}

		public NeuralNetworkModelsView Model()
		{
			return _model;
		}

		private void SetModel(NeuralNetworkModelsView value)
		{
			_model = value;
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.NeuralNetworkModelViewTitle();
			}
		}

		public override int ViewType
		{
			get
			{
				return 14;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Model() is called twice, once for the factory and once for the selector. Both calls
			// return the same stored object.
			object view = factory.CreateNeuralNetworkModelView(Model());
			IItemSelector<IItemDescriptor> sink = view as IItemSelector<IItemDescriptor>;
			Model().SetSelector(sink);
			return view;
		}

		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				Model().SetSelector(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disposes through Model() and then stores null with SetModel, so a second Dispose call
		/// finds null and skips disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && Model() != null)
			{
				Model().Dispose();
				SetModel(null);
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Containers
{
	//----------------------------------------------------------------------------------------------------
	// Display View
	//
	class DisplayView : AgentModel.ItemViewBase, IDisposable
	{
		/// <summary>
		/// The run space is the object this host disposes. The scene wraps it and is what the
		/// factory and ViewUI receive.
		/// </summary>
		private RunSpaceDisplay _runSpace;
		private SceneView _scene;

		public DisplayView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, AttachedObjectType viewManager)
			: base(parent)
		{
			// RunSpaceDisplay is built from the runner, the AttachedObjectType argument and the
			// project's options link. SceneView is then constructed over it, so the run space must
			// exist first.
			_runSpace = new RunSpaceDisplay(scenarioInfo, viewManager, projectInfo.GetOptionsLink());
			_scene = new SceneView(_runSpace);
		}

		public SceneView Model()
		{
			return _scene;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateDisplayView(_scene);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.InstanceDashboardViewTitle();
			}
		}

		public override int ViewType
		{
			get
			{
				return 4;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _scene;
			}
		}

		/// <summary>
		/// On an accepted close, the host removes itself from its parent's child-view list. A
		/// refused close leaves it listed.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				base.GetParentHost().GetChildViews().Remove(this);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true, unlike the other hosts in this file, which leave this property to the
		/// base.
		/// </summary>
		public override bool RemoveViewOnClose
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Overrides the base's flag with false for this host only.
		/// </summary>
		protected override bool UpdateNameForParent
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Does not test disposing, so the run space is disposed on both the disposing and
		/// finalizer paths. Nulling the field keeps the run space from being disposed twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_runSpace != null)
			{
				_runSpace.Dispose();
				_runSpace = null;
			}
			base.Dispose(disposing);
		}
	}
}

namespace App.Views2
{
	//----------------------------------------------------------------------------------------------------
	// Tally Observation Log View Base Class
	//
	abstract class TallyObservationLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as ExpressionLogViewBase and set by the interactive or planning tally observation
		/// host below.
		/// </summary>
		protected ExpressionLogViewBase LogModel;

		public TallyObservationLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public ExpressionLogViewBase Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Forwards the installed log model to CreateTallyObservationLogView. The interactive
			// and planning hosts share this call and the title.
			return factory.CreateTallyObservationLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TallyObservationLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Tally Observation Log View
	//
	class TallyObservationLogView : TallyObservationLogViewBase
	{
		public TallyObservationLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// The interactive side installs App.Commands.Tables.InteractiveResultLog. The planning
			// host installs PlanningResultLog from the same namespace.
			LogModel = new App.Commands.Tables.InteractiveResultLog(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 62;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Tally Observation Log View
	//
	class TallyObservationDetailLogView : TallyObservationLogViewBase
	{
		public TallyObservationDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Commands.Tables.PlanningResultLog(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 63;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Resource Usage Log View Base Class
	//
	abstract class ResourceUsageLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as App.ResourceLogs.FilterableLogReport. The two resource usage hosts below assign
		/// it in their constructor bodies.
		/// </summary>
		protected App.ResourceLogs.FilterableLogReport LogModel;

		public ResourceUsageLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public App.ResourceLogs.FilterableLogReport Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateResourceUsageLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ResourceUsageLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Resource Usage Log View
	//
	class ResourceUsageDetailLogView : ResourceUsageLogViewBase
	{
		public ResourceUsageDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// App.Caching.PlanningResultsList is written in full because App.Commands.Tables and
			// App.Adapters also declare a PlanningResultsList, used by the transporter and
			// constraint detail hosts.
			LogModel = new App.Caching.PlanningResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 33;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Resource Usage Log View
	//
	class ResourceUsageLogView : ResourceUsageLogViewBase
	{
		public ResourceUsageLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Written in full because InteractiveResultsList also exists in App.Commands.Tables
			// and App.Adapters, which the transporter and constraint hosts use.
			LogModel = new App.Caching.InteractiveResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 57;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Resource State Log View Base Class
	//
	abstract class ResourceStateLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as App.ResourceLogs.ResourceStateLogPresenter and assigned only by the two
		/// resource state hosts.
		/// </summary>
		protected App.ResourceLogs.ResourceStateLogPresenter LogModel;

		public ResourceStateLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public App.ResourceLogs.ResourceStateLogPresenter Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateResourceStateLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ResourceStateLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Resource State Log View
	//
	class ResourceStateDetailLogView : ResourceStateLogViewBase
	{
		public ResourceStateDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Installs App.Caching.PlanningLogPanel2. The interactive sibling installs
			// App.Caching.InteractiveLogPanel, which is distinct from the App.Commands.Tables
			// class of the same name.
			LogModel = new App.Caching.PlanningLogPanel2(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 34;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Resource State Log View
	//
	class ResourceStateLogView : ResourceStateLogViewBase
	{
		public ResourceStateLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Caching.InteractiveLogPanel(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 58;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Resource Capacity Log View Base Class
	//
	abstract class ResourceCapacityLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as App.ResourceLogs.ResourceCapacitySource and installed by the planning or
		/// interactive capacity host.
		/// </summary>
		protected App.ResourceLogs.ResourceCapacitySource LogModel;

		public ResourceCapacityLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public App.ResourceLogs.ResourceCapacitySource Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateResourceCapacityLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ResourceCapacityLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Resource Capacity Log View
	//
	class ResourceCapacityDetailLogView : ResourceCapacityLogViewBase
	{
		public ResourceCapacityDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// The planning capacity model comes from App.Caching.PlanningLogList. The interactive
			// host uses App.Caching.InteractiveLogList.
			LogModel = new App.Caching.PlanningLogList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 35;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Resource Capacity Log View
	//
	class ResourceCapacityLogView : ResourceCapacityLogViewBase
	{
		public ResourceCapacityLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Caching.InteractiveLogList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 59;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Transporter Usage Log View Base Class
	//
	abstract class TransporterUsageLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as GroupingExpressionView and assigned by the two transporter usage hosts.
		/// </summary>
		protected GroupingExpressionView LogModel;

		public TransporterUsageLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public GroupingExpressionView Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateTransporterUsageLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TransporterUsageLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Transporter Usage Log View
	//
	class TransporterUsageDetailLogView : TransporterUsageLogViewBase
	{
		public TransporterUsageDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Picks the App.Commands.Tables PlanningResultsList, one of three same-named classes
			// this file installs from different namespaces.
			LogModel = new App.Commands.Tables.PlanningResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 37;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Transporter Usage Log View
	//
	class TransporterUsageLogView : TransporterUsageLogViewBase
	{
		public TransporterUsageLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Commands.Tables.InteractiveResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 61;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// State Observation Log View Base Class
	//
	abstract class StateObservationLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as StateObservationSource. Interactive and planning hosts fill it with
		/// App.Caching.InteractiveLogView3 and App.Caching.PlanningListView respectively.
		/// </summary>
		protected StateObservationSource LogModel;

		public StateObservationLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public StateObservationSource Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateStateObservationLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				// Like ScheduleDataViewTitle, this title is read as a LocalizedStrings property
				// rather than called as a method.
				return LocalizedStrings.StateObservationLogViewTitle;
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive State Observation Log View
	//
	class StateObservationLogView : StateObservationLogViewBase
	{
		public StateObservationLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Caching.InteractiveLogView3(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 54;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning State Observation Log View
	//
	class StateObservationDetailLogView : StateObservationLogViewBase
	{
		public StateObservationDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Caching.PlanningListView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 55;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Constraint Log View Base Class
	//
	abstract class ConstraintLogViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as ConstraintLogGrid and filled by the two constraint hosts with App.Adapters
		/// models.
		/// </summary>
		protected ConstraintLogGrid LogModel;

		public ConstraintLogViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public ConstraintLogGrid Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateConstraintLogView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ConstraintLogViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Constraint Log View
	//
	class ConstraintDetailLogView : ConstraintLogViewBase
	{
		public ConstraintDetailLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// App.Adapters is not among the imported namespaces, so the namespace has to be
			// written out here and in the interactive constraint host.
			LogModel = new App.Adapters.PlanningResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 36;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Constraint Log View
	//
	class ConstraintLogView : ConstraintLogViewBase
	{
		public ConstraintLogView(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Adapters.InteractiveResultsList(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 60;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Dashboard Report View Base Class
	//
	abstract class DashboardReportViewBase : ItemViewBase
	{
		/// <summary>
		/// Qualified with App.Adapters because that namespace is not imported. The two dashboard
		/// hosts assign App.Drawing models to this field.
		/// </summary>
		protected App.Adapters.DashboardReportBase LogModel;

		public DashboardReportViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public App.Adapters.DashboardReportBase Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// The factory method named for interactive dashboards is used for both subclasses, so
			// the planning dashboard is drawn through it as well.
			return factory.CreateInteractiveDashboardReportView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.DashboardReportViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Dashboard Report View
	//
	class InteractiveDashboardReportViewHost : DashboardReportViewBase
	{
		public InteractiveDashboardReportViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// InteractiveDashboard2 comes from App.Drawing. The planning host installs
			// PlanningDashboard from the same namespace.
			LogModel = new App.Drawing.InteractiveDashboard2(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 52;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Dashboard Report View
	//
	class PlanningDashboardReportViewHost : DashboardReportViewBase
	{
		public PlanningDashboardReportViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Drawing.PlanningDashboard(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 53;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Table Reports View Base Class
	//
	abstract class TableReportsViewBase : ItemViewBase
	{
		/// <summary>
		/// Typed as TableReportController and filled with App.Elements2 status views by the two
		/// table report hosts.
		/// </summary>
		protected TableReportController LogModel;

		public TableReportsViewBase(ViewHostBase parent)
			: base(parent)
		{
		}

		public TableReportController Model()
		{
			return LogModel;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateTableReportsView(LogModel);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TableReportsViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return LogModel;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Table Reports View
	//
	class InteractiveTableReportsViewHost : TableReportsViewBase
	{
		public InteractiveTableReportsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// The interactive results status view is the model; the planning host installs
			// PlanResultsStatusView and otherwise shares everything.
			LogModel = new App.Elements2.InteractiveResultsStatusView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 70;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Table Reports View
	//
	class PlanningTableReportsViewHost : TableReportsViewBase
	{
		public PlanningTableReportsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			LogModel = new App.Elements2.PlanResultsStatusView(projectInfo, scenarioInfo);
		}
		public override int ViewType
		{
			get
			{
				return 71;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Target Summary View
	//
	class PlanningTargetSummaryViewHost : ItemViewBase
	{
		/// <summary>
		/// Built from the runner and project controller, in that order, which is the reverse of the
		/// argument order most models in this file take.
		/// </summary>
		private PerformanceSummaryProvider _model;

		public PlanningTargetSummaryViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_model = new PerformanceSummaryProvider(scenarioInfo, projectInfo);
		}

		public PerformanceSummaryProvider Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 45;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// No selector is wired back, so this host needs no CheckCloseView override.
			return factory.CreateTargetPerformanceSummaryView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TargetPerformanceSummaryTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Target Detail View
	//
	class PlanningTargetDetailViewHost : ItemViewBase
	{
		/// <summary>
		/// A performance detail provider, created in the same runner-then-project order as the
		/// summary host.
		/// </summary>
		private PerformanceDetailProvider _model;

		public PlanningTargetDetailViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_model = new PerformanceDetailProvider(scenarioInfo, projectInfo);
		}

		public PerformanceDetailProvider Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 46;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateTargetPerformanceDetailView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TargetPerformanceDetailTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Owner Gantt View
	//
	class PlanningOwnerGanttViewHost : ItemViewBase
	{
		/// <summary>
		/// Declared as GanttViewBase but filled with PlanAndRiskGanttView.
		/// InteractiveOwnerGanttViewHost declares the same field type and installs
		/// InteractiveGanttView.
		/// </summary>
		private GanttViewBase _model;

		public PlanningOwnerGanttViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, ModelViewManager viewManager)
			: base(parent)
		{
			// The ModelViewManager argument goes straight to the Gantt model, and this host keeps
			// no reference of its own to it.
			_model = new PlanAndRiskGanttView(scenarioInfo, projectInfo, viewManager);
		}

		public GanttViewBase Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 16;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Both owner Gantt hosts call CreateOwnerGanttView and share the entity Gantt title.
			// Only the model class and ViewType differ.
			return factory.CreateOwnerGanttView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.EntityGanttViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Resource Gantt View
	//
	class PlanningResourceGanttViewHost : ItemViewBase
	{
		/// <summary>
		/// Declared as ResourceGanttBase and filled with PlanRiskResultsPresenter. The interactive
		/// resource Gantt host installs InteractiveResultsPresenter.
		/// </summary>
		private ResourceGanttBase _model;

		public PlanningResourceGanttViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, ModelViewManager viewManager)
			: base(parent)
		{
			_model = new PlanRiskResultsPresenter(scenarioInfo, projectInfo, viewManager);
		}

		public ResourceGanttBase Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 17;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// Both resource Gantt hosts use CreateResourceGanttView with the same Gantt title,
			// differing only in their model and ViewType.
			return factory.CreateResourceGanttView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.GanttViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Owner Gantt View
	//
	class InteractiveOwnerGanttViewHost : ItemViewBase
	{
		private GanttViewBase _model;

		public InteractiveOwnerGanttViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, ModelViewManager viewManager)
			: base(parent)
		{
			_model = new InteractiveGanttView(scenarioInfo, projectInfo, viewManager);
		}

		public GanttViewBase Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 18;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateOwnerGanttView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.EntityGanttViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Resource Gantt View
	//
	class InteractiveResourceGanttViewHost : ItemViewBase
	{
		private ResourceGanttBase _model;

		public InteractiveResourceGanttViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo, ModelViewManager viewManager)
			: base(parent)
		{
			// Follows the same arrangement as the planning resource Gantt host, passing the
			// runner, project and ModelViewManager to InteractiveResultsPresenter.
			_model = new InteractiveResultsPresenter(scenarioInfo, projectInfo, viewManager);
		}

		public ResourceGanttBase Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 19;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateResourceGanttView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.GanttViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Tables View
	//
	class PlanningTablesViewHost : ItemViewBase
	{
		/// <summary>
		/// Owned operational tables model. CheckCloseView clears its table view, and Dispose
		/// disposes it.
		/// </summary>
		private OperationalTableView _tables;

		public PlanningTablesViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_tables = new OperationalTableView(projectInfo, scenarioInfo);
		}

		public OperationalTableView Model()
		{
			return _tables;
		}

		public override int ViewType
		{
			get
			{
				return 42;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			// No selector is attached here, so on close only the table view reference has to be
			// released.
			return factory.CreateOperationalTableView(_tables);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.OperationalDataViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return Model();
			}
		}

		/// <summary>
		/// Calls SetTableView(null) only when the base accepts the close. Nothing in this host sets
		/// a non-null table view, so that reference comes from elsewhere.
		/// </summary>
		public override bool CheckCloseView(object param)
		{
			if (base.CheckCloseView(param))
			{
				_tables.SetTableView(null);
				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _tables != null)
			{
				_tables.Dispose();
				_tables = null;
			}
			base.Dispose(disposing);
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Reports View
	//
	class InteractiveReportsViewHost : ItemViewBase
	{
		/// <summary>
		/// An interactive report source built from the project and runner. It has no close or
		/// dispose handling of its own.
		/// </summary>
		private InteractiveReportSource _model;

		public InteractiveReportsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			_model = new InteractiveReportSource(projectInfo, scenarioInfo);
		}

		public InteractiveReportSource Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 29;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateInteractiveReportView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ExperimentReportViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Interactive Results Pivot Grid View
	//
	class InteractiveResultsPivotGridViewHost : ItemViewBase
	{
		private ResultGridSource _model;

		public InteractiveResultsPivotGridViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Built from the runner alone; the project controller argument is not passed to it.
			_model = new ResultGridSource(scenarioInfo);
		}

		public ResultGridSource Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 30;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateInteractiveResultGridView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.ExperimentResultsViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Detailed Results View
	//
	class PlanningDetailedResultsViewHost : ItemViewBase
	{
		private PlanResultsSource _model;

		public PlanningDetailedResultsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Also built from the runner alone. PlanResultsSource is handed to
			// CreatePlanResultsGridView unchanged.
			_model = new PlanResultsSource(scenarioInfo);
		}

		public PlanResultsSource Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 48;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreatePlanResultsGridView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.MbdsResultsViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Input Parameters View
	//
	class InputParametersViewHost : ItemViewBase
	{
		private InputParameterSource _parameters;

		public InputParametersViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// The parameters are taken from the runner's facility model when the host is built and
			// wrapped together with the project and runner.
			_parameters = new InputParameterSource(projectInfo, scenarioInfo.GetFacilityModel().GetInputParameters(), scenarioInfo);
		}

		public InputParameterSource Model()
		{
			return _parameters;
		}

		public override int ViewType
		{
			get
			{
				return 50;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			object view = factory.CreateInputParameterView(_parameters);
			// Passes the created view to A through the same as cast the other hosts use for
			// selectors. A view that does not implement IItemSelector<IItemDescriptor> arrives as
			// null.
			_parameters.A(view as IItemSelector<IItemDescriptor>);
			return view;
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.InputParametersViewTile();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _parameters;
			}
		}

		public override bool CheckCloseView(object view)
		{
			if (base.CheckCloseView(view))
			{
				// The cast gives null the static type IItemSelector<IItemDescriptor>, so this call
				// binds the same way as the one in CreateViewUsing.
				_parameters.A((IItemSelector<IItemDescriptor>)null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disposes and nulls the parameter source on the disposing path, so a repeated call skips
		/// it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _parameters != null)
			{
				_parameters.Dispose();
				_parameters = null;
			}
			base.Dispose(disposing);
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Target Results View
	//
	class PlanningTargetResultsViewHost : ItemViewBase
	{
		private TargetResultsView _model;

		public PlanningTargetResultsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// Built in runner-then-project order, like the performance summary and detail
			// providers.
			_model = new TargetResultsView(scenarioInfo, projectInfo);
		}

		public TargetResultsView Model()
		{
			return _model;
		}

		public override int ViewType
		{
			get
			{
				return 47;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateTargetResultsView(_model);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.TargetResultsTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _model;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Reports View
	//
	class PlanningReportsViewHost : ItemViewBase
	{
		private ResourceSummaryView _report;

		public PlanningReportsViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// The resource summary view serves as both the report model and the selection
			// provider. It is drawn by CreateOperationalReportView.
			_report = new ResourceSummaryView(projectInfo, scenarioInfo);
		}

		public ResourceSummaryView Model()
		{
			return _report;
		}

		public override int ViewType
		{
			get
			{
				return 51;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateOperationalReportView(_report);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.OperationalPlanningsReportViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _report;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Planning Facility View
	//
	class PlanningFacilityViewHost : ItemViewBase
	{
		private OperationalFacilityView _facility;

		/// <summary>
		/// Shares the model's ObjectView with the facility hosts, creating and storing it when the
		/// model has none yet.
		/// </summary>
		public PlanningFacilityViewHost(ViewHostBase parent, ProjectController projectInfo, ExperimentRunner scenarioInfo)
			: base(parent)
		{
			// A primary context that is missing, or that is not an App.Tokens.ObjectView, leads to
			// a new ObjectView being created and stored. Later hosts over the same facility model
			// then find that one.
			App.Tokens.ObjectView objectView = scenarioInfo.GetFacilityModel().GetPrimaryContext() as App.Tokens.ObjectView;
			// When an ObjectView already exists, it is reused and only pointed at this project's
			// options link through an explicit cast to AgentPopulations.ChangeKind. That cast
			// throws InvalidCastException if the stored object does not implement it.
			if (objectView == null)
			{
				objectView = new App.Tokens.ObjectView(scenarioInfo, projectInfo.GetOptionsLink());
				scenarioInfo.GetFacilityModel().SetPrimaryContext((PropertyGrid.IErrorTracker)objectView);
			}
			else
			{
				((AgentPopulations.ChangeKind)objectView).SetSelectionHandler(projectInfo.GetOptionsLink());
			}

			// The facility view wraps whichever ObjectView was found or created. The factory and
			// ViewUI both see only this wrapper.
			_facility = new OperationalFacilityView(objectView);
		}

		public OperationalFacilityView Model()
		{
			return _facility;
		}

		public override int ViewType
		{
			get
			{
				return 43;
			}
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateOperationalFacilityView(_facility);
		}

		protected override string ViewTitleFormat
		{
			get
			{
				return LocalizedStrings.OperationalFacilityViewTitle();
			}
		}

		public override ISelectionProvider ViewUI
		{
			get
			{
				return _facility;
			}
		}
	}
}
