/*
 * Gives callers a live view of the controller: the active run's model and its graphics, the active
 * experiment, the project and the selected objects. Every property reads the controller again on
 * each access and returns null when there is no run or experiment. ExecuteUICommand turns a name
 * into a DorvetecCommand member and can wrap the call in a batch update. Query answers a single
 * query type, the symbol index of an element's graphic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using App.Facility;
using App.Support;
using App.Tokens;
using Dorvetec.Subdermal;
using GalteZa;
using GalteZa.Extensions;

namespace Commands {
	internal class DesignContext : IDesignContext, IGenericQuery {
		private ProjectController controller;
		/// <summary>
		/// Adding this suffix to a command name runs the command inside a controller batch update.
		/// The suffix is removed before the name is parsed.
		/// </summary>
		private const string SuppressOpenModelViewSuffix = ":SuppressOpenModelView";

		public DesignContext(ProjectController projectController) {
			controller = projectController;
		}

		public IModel ActiveModel {
			get {
				if (controller.ActiveRun != null)
					return controller.ActiveRun.GetFacilityModel();
				return null;
			}
		}

		public IDravoTra ActiveProject => controller.GetProjectContext().A();

		public IExperiment ActiveExperiment {
			get {
				if (controller.GetActiveExperiment() != null)
					return (IExperiment) controller.GetActiveExperiment();
				return null;
			}
		}

		public GalteZa.Graphics.IModelGraphics ActiveModelGraphics {
			get {
				if (controller.ActiveRun != null)
					return controller.ActiveRun.GetFacilityModel().GetPrimaryContext() as GalteZa.Graphics.IModelGraphics;
				return null;
			}
		}

		public IEnumerable<IIntelligentObject> ActiveModelSelectedObjects {
			get {
				var manager = controller.GetModelViewContainer();
				// Items whose model is of the Fixed class are replaced by their facility object,
				// and all other items pass through unchanged. With no view container the result is
				// an empty array, not null.
				return manager?.FacilityModelView.SelectedInstances().Select<AttachedObjectType, IIntelligentObject>(item => (item.dVy as FacilityModel).MyObjectClass == Dorvetec.ObjectClass.Fixed ? ((BreakpointElement) item).GetFacilityObject() : item).ToArray() ?? Array.Empty<IIntelligentObject>();
			}
		}

		public void ExecuteUICommand(string commandName, object argument) {
			bool suppressOpenModelView = false;
			if (commandName.EndsWith(SuppressOpenModelViewSuffix)) {
				suppressOpenModelView = true;
				// For example, "X:SuppressOpenModelView" becomes "X".
				commandName = commandName.Substring(0, commandName.Length - SuppressOpenModelViewSuffix.Length);
			}
			// A using block over null is legal and disposes nothing. So only names with the suffix
			// get a batch scope, and that scope still ends if the name is not recognised and the
			// method throws.
			using (suppressOpenModelView ? controller.BeginBatchUpdate() : null) {
				DorvetecCommand dorvetecCommand;
				if (Enum.TryParse(commandName, out dorvetecCommand)) {
					// A null argument runs the command, and any other value is set as the
					// command's value.
					if (argument == null) {
						controller.RunCommand(dorvetecCommand);
					} else {
						controller.SetCommandValue(dorvetecCommand, argument);
					}
				} else {
					// Names that are not an DorvetecCommand member throw instead of being ignored.
					throw new ArgumentException("Command name not recognized", "commandName");
				}
			}
		}

		public object Query(object[] args) {
			if (args != null && args.Length == 2) {
				if (args[0] is string queryType && queryType.Equals("Object.Graphic.SymbolIndex")) {
					// The element can be passed directly or wrapped in an ElementObjectAdapter.
					var element = args[1] as AttachedObjectType ?? (args[1] as ElementObjectAdapter)?.GetElement();
					if (element != null && controller.ActiveRun != null && controller.ActiveRun.GetFacilityModel() != null) {
						if (controller.ActiveRun.GetFacilityModel().GetPrimaryContext() is ObjectView view) {
							var targetGraphicsNode = view.GetObjectNode(element);
							if (targetGraphicsNode != null) {
								return targetGraphicsNode.CurrentSymbolIndex;
							}
						}
					}
				}
			}
			// Any other argument count or query type gives null, as does a missing element, run,
			// model, view or node.
			return null;
		}
	}
}
