/*
 * Keeps display tiles of an attached object's graphics in step with an experiment runner. The
 * constructor checks the attached object, takes its host from the facility model's tertiary
 * context and subscribes to the runner's replacement, refresh and reset events. Replacement and
 * refresh redraw every tile as animated against the object's current run space, and reset redraws
 * them static with no run space. Dispose removes the handlers, so it must be called when the
 * display is dropped.
 */
using System;
using System.Collections.Generic;

using AldaLix;

using AddInRegistry;

using AgentPopulations;

using App.Drawing;
using App.Facility;
using App.Model2;
using App.Tokens;

using Displays;

namespace App.Expressions
{
    internal sealed class RunSpaceDisplay : ChangeKind, IRunSpaceHost, IDisposable
	{
		private AttachedObjectType attachedObject;
		private ExperimentRunner runner;
		private ObjectHost host;

		public RunSpaceDisplay(ExperimentRunner runner, AttachedObjectType attachedObject, ISelectionHandler selectionHandler) : base(selectionHandler, runner.GetFacilityModel().HXo)
		{
			// The object, its definition and that definition's tertiary context must all exist;
			// otherwise the constructor throws before Subscribe runs, so no handler is left
			// attached.
			if (attachedObject == null || attachedObject.definition == null || ((FacilityModel)attachedObject.definition).GetTertiaryContext() == null)
			{
				throw new ArgumentException();
			}

			this.attachedObject = attachedObject;
			this.runner = runner;
			// The host is what ExistingObjects enumerates; the as-cast yields null if the context
			// is not an AdditionalInfo.
			this.host = (attachedObject.definition as FacilityModel).GetTertiaryContext() as AdditionalInfo;

			this.Subscribe();
		}

		protected internal override void BindToExistingObjects()
		{
			base.BindToExistingObjects();
			// When runner.Be() returns true, the current run space is pushed at once so tiles
			// bound mid-run do not wait for the next event.
			if (runner.Be())
			{
				this.OnRunSpaceChanged(runner, EventArgs.Empty);
			}
		}

		internal override IEnumerable<IDisplayContainer> ExistingObjects
		{
			get { return host.ExistingObjects; }
		}

		private void Subscribe()
		{
			runner.AddReplacementRequested(new EventHandler(OnRunSpaceChanged));
			runner.AddRefreshed(OnRunSpaceRefreshed);
			runner.AddRunReset(OnRunSpaceReset);
		}

		private void Unsubscribe()
		{
			// A new delegate over the same instance method compares equal to the one added in
			// Subscribe, which is what lets it match for removal.
			runner.RemoveReplacementRequested(new EventHandler(OnRunSpaceChanged));
			runner.RemoveRefreshed(OnRunSpaceRefreshed);
			runner.b(OnRunSpaceReset);
		}

		public AttachedObjectType GetSource()
		{
			return this.attachedObject;
		}

		private void OnRunSpaceChanged(object sender, EventArgs e)
		{
			// Objects with no parent are skipped; the run space is looked up from the sender's
			// active model, not from the stored runner.
			if (attachedObject.Parent == null) return;
			var runSpace = (ObjectRunSpace)attachedObject.GetRunSpace(((ExperimentRunner)sender).ActiveModel.GetRootRunSpace());
			foreach (IDisplayInstance tile in this.y())
			{
				tile.UpdateGraphics(
					DisplayGroupKind.Animated,
					Htr,
					this,
					Vector3.UNIT_SCALE,
					null,
					runSpace,
					null);
			}
		}

		private void OnRunSpaceRefreshed(object sender, EventArgs e)
		{
			if (attachedObject.Parent == null) return;
			var runSpace = (ObjectRunSpace)attachedObject.GetRunSpace(((ExperimentRunner)sender).ActiveModel.GetRootRunSpace());
			foreach (IDisplayInstance tile in this.y())
			{
				tile.UpdateGraphics(
					DisplayGroupKind.Animated,
					Htr,
					this,
					Vector3.UNIT_SCALE,
					null,
					runSpace,
					null);
			}
		}

		private void OnRunSpaceReset(object sender, EventArgs e)
		{
			// Reset switches the tiles to the static group with a null run space, dropping any
			// run-time state.
			if (attachedObject.Parent == null) return;
			foreach (IDisplayInstance tile in this.y())
			{
				tile.UpdateGraphics(
					DisplayGroupKind.Static,
					Htr,
					this,
					Vector3.UNIT_SCALE,
					null,
					null,
					null);
			}
		}

	    /// <summary>
	    /// Null unless the object, the runner, runner.Be() and a parent are all present, so callers
	    /// get null for detached objects.
	    /// </summary>
	    public ObjectRunSpace ObjectRunSpace => this.attachedObject != null && this.runner != null && this.runner.Be() && this.attachedObject.Parent != null ? (ObjectRunSpace)this.attachedObject.GetRunSpace(this.runner.ActiveModel.GetRootRunSpace()) : null;

	    public void Dispose()
		{
			this.Unsubscribe();
		}
	}
}
