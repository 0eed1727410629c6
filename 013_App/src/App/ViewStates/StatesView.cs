/*
 * Shows the state variables of an experiment runner's facility model in a list view and edits them
 * through undoable commands. The facility model is the context for ownership checks, for new
 * states and for every command; add, remove, paste, cut and move each build an IUndoableAction and
 * pass it to the project's undo manager. Add, remove and cut first call CanCreateState, which
 * refuses while models are running. Copy and cut put the selected state on a clipboard session as
 * an XML fragment, which Paste reads back. TRACE is defined so that the Trace call in Paste is
 * compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;

using System.IO;

using Dorvetec;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using App.Support2;
using Commands;
using Parsing;
using PropertyGrid;
namespace App.ViewStates
{
	class StatesView:ListViewBase<IItemDescriptor>
	{
		public readonly BindingList<IItemDescriptor> ListItems;
		protected override IBindingList ListViewItemsCore => ListItems;
		public override List<string> AdditionalFieldNames => new List<string> {"ObjectType", "Description"};

		FacilityModel mContext;
		public StatesView(ProjectController project, BindingList<StateVariable2> states, ExperimentRunner editor) : base(project)
		{
			// The states list is wrapped in a DescriptorBindingList in MergeChildren mode, and
			// that wrapper is what ListViewItemsCore hands to the view.
			ListItems = new DescriptorBindingList(project, editor.GetFacilityModel(), new IBindingList[] { states }, DescriptorBindingList.ListMode.MergeChildren);
			mContext = editor.GetFacilityModel();	
		}

		protected override PropertyGridContext ObjectSelectionContext
		{
			get { return mContext; }
		}

		public override bool CanRenameItem(IItemDescriptor item)
		{
			// Only items that can report ownership and belong to this facility model can be
			// renamed.
			return item.Item is IOwnershipCheck && ((IOwnershipCheck) item.Item).IsOwnedBy(mContext);
		}

		public override string Description => LocalizedStrings.StateViewDescription;

		protected override string XmlViewStateElementName => "States";

		bool CanCreateState()
		{
			// Any running model blocks the change; for running models A and B the error lists 'A',
			// 'B'. The result is false even when there is no local editor to show the message.
			IEnumerable<string> errors = GetController().GetRunningModelNames();
			if (errors != null && errors.Count() > 0)
			{
				if (GetController().GetLocalEditor() != null)
				{
					GetController().GetLocalEditor().NotifyError(string.Format(LocalizedStrings.Error_ModifyStateListWhileRunningModels(),
					String.Join(", ", errors.Select(s => "'" + s + "'")))
						, false);
				}
				return false;
			}
			return true;
		}

		public void AddNewState(IDataItemFactory definition)
		{
			if (CanCreateState())
			{
				StateVariable2 state = definition.Create(mContext);
				GetProject().GetProjectContext().UndoManager.AddAction(new AddStateCommand(GetProject(), mContext, state));
			}
		}
		public void RemoveSelectedState()
		{
			if (CanCreateState())
			{
				IItemDescriptor descriptor = GetSelectedDescriptor();
				if (descriptor != null)
				{
					StateVariable2 state = descriptor.Item as StateVariable2;
					GetProject().GetProjectContext().UndoManager.AddAction(new RemoveStateCommand(GetProject(), mContext, state));
				}
			}
		}

		public bool CanDeleteSelected()
		{
			if (GetSelectedDescriptor() != null)
			{
				StateVariable2 state = GetSelectedDescriptor().Item as StateVariable2;
				if (state != null && state.IsOwnedBy(SelectionContext))
					return true;
			}
			return false;
		}

		public void Cut(ISessionProvider clipboard)
		{
			if (CanCreateState())
			{
				// DeleteState runs only after the state has been written to the clipboard, and
				// only if the selection was a state.
				CopySelectedState(clipboard, DeleteState);
			}
		}

		public bool HasSelection()
		{
			return GetSelectedDescriptor() != null;
		}

		public void Copy(ISessionProvider clipboard)
		{
			CopySelectedState(clipboard, null);
		}

		/// <summary>
		/// Serializes the selected state to the session as XML, then passes it to onStateCopied,
		/// which is null for Copy.
		/// </summary>
		void CopySelectedState(ISessionProvider session, Action<StateVariable2> onStateCopied)
		{
			if (GetSelectedDescriptor() != null)
			{
				StateVariable2 state = GetSelectedDescriptor().Item as StateVariable2;
				if (state != null)
				{
					using (StringWriter writer = new StringWriter())
					{
						XmlWriteContext options = new XmlWriteContext();
						// The XmlWriter is disposed before writer.ToString() is read, so all
						// buffered output has been flushed into the StringWriter.
						using (XmlWriter xmlWriter = XmlWriter.Create(writer, XmlSettings.FragmentWriterSettings))
						{
							state.WriteXml(xmlWriter, options);
						}

						using (IClipboardPayload mySession = session.GetSession())
						{
							mySession.SetString(writer.ToString());
						}
					}
					
					if (onStateCopied != null)
					{
						onStateCopied(state);
					}
				}
			}
		}

		public void Paste(ISessionProvider session, LoadContext getItemByNameCallback)
		{
			string xml;
			using (IClipboardPayload reader = session.GetSession())
			{
				xml = reader.GetString();
			}
			if (xml != null)
			{
				try
				{
					using (StringReader reader = new StringReader(xml))
					{
						using (XmlReader xmlReader = XmlReader.Create(reader, XmlSettings.ReaderSettings))
						{
							// MoveToContent skips any declaration, comments and whitespace, so
							// ReadState starts on the first element.
							xmlReader.MoveToContent();
							StateVariable2 toCreate = StateVariable2.ReadState(xmlReader, getItemByNameCallback, mContext);
							if (toCreate != null)
							{
								GetProject().GetProjectContext().UndoManager.AddAction(new AddStateCommand(GetProject(), mContext, toCreate));
							}
						}
					}
				}
				catch (Exception x)
				{
					// Unreadable clipboard text is logged and the exception swallowed; no command
					// is added in that case.
					Trace.TraceError("Exception pasting into states view. Message " + x.Message + ", Stack trace: " + x.StackTrace);
				}
			}
		}
		/// <summary>
		/// Calls handler with the selected state's container and index only when the selection is a
		/// state owned by this facility model and has an owner; otherwise handler never runs, so
		/// CanMoveUp and CanMoveDown stay false.
		/// </summary>
		void DoWithSelectedStateAndContainer(MoveAction handler)
		{
			if (GetSelectedDescriptor() != null)
			{
				StateVariable2 state = GetSelectedDescriptor().Item as StateVariable2;
				if (state != null && state.IsOwnedBy(mContext))
				{
					StateCollection container = state.Owner;
					if (container != null)
					{
						int currentIndex = container.IndexOf(state);
						handler(container, currentIndex);
					}
				}
			}
		}
		public bool CanMoveUp()
		{
			bool canMove = false;
			// States at or before OwnedPrefixLength can't move up: with a prefix length of 2,
			// index 3 may move to 2 but index 2 may not.
			DoWithSelectedStateAndContainer((container, currentIndex) => canMove = currentIndex > container.OwnedPrefixLength());
			return canMove;
		}
		public void MoveUp()
		{
			DoWithSelectedStateAndContainer(MoveStatesHandler);
		}
		public bool CanMoveDown()
		{
			bool canMove = false;
			// The last state can't move down: with 5 states, index 4 gives false.
			DoWithSelectedStateAndContainer((container, currentIndex) => canMove = currentIndex < container.Count - 1);
			return canMove;
		}
		public void MoveDown()
		{
			DoWithSelectedStateAndContainer(MoveStatesDownHandler);
		}
		/// <summary>
		/// The selected-state commands: the primary and secondary actions move the selected state
		/// up and down the list, the tertiary action removes it.
		/// </summary>
		public bool CanRunPrimaryAction() => CanMoveUp();

		public void RunPrimaryAction() => MoveUp();

		public bool CanRunSecondaryAction() => CanMoveDown();

		public void RunSecondaryAction() => MoveDown();

		public void RunTertiaryAction() => RemoveSelectedState();

		void DeleteState(StateVariable2 state)
		{
			GetProject().GetProjectContext().UndoManager.AddAction(new RemoveStateCommand(GetProject(), mContext, state));
		}
		void MoveStatesHandler(StateCollection container, int currentIndex)
		{
			// Repeats the CanMoveUp bound, so a call made without that check adds no command.
			if (currentIndex > container.OwnedPrefixLength())
			{
				GetProject().GetProjectContext().UndoManager.AddAction(new MoveStateCommand(container, currentIndex, currentIndex - 1));
			}
			
		}
		void MoveStatesDownHandler(StateCollection container, int currentIndex)
		{
			if (currentIndex < container.Count-1)
			{
				GetProject().GetProjectContext().UndoManager.AddAction(new MoveStateCommand(container, currentIndex, currentIndex + 1));
			}
		}
		//Undo Redo Actions
		internal class AddStateCommand : IUndoableAction
		{
			private ProjectController project;
			private FacilityModel context;
			private StateVariable2 state;
			private int stateDescriptorIndex;

			public AddStateCommand(ProjectController project, FacilityModel context, StateVariable2 state)
			{
				this.project = project;
				this.context = context;
				this.stateDescriptorIndex = context.GetStates().Count;
				this.state = state;
			}

			public void Do()
			{
				// Appends at the end of the list; Undo removes this same instance.
				context.GetStates().Append(state);
			}

			public void Undo()
			{
				context.GetStates().Remove(state);
			}

			private string GetDescription()
			{
				// Formats the undo description from the state's name and the facility model's
				// name.
				return string.Format(LocalizedStrings.AddStateDefinition(), state.Name, context.Name);
			}

			public override string ToString()
			{
				return GetDescription();
			}
		}
		private class RemoveStateCommand : IUndoableAction
		{
			private ProjectController project;
			private FacilityModel context;
			private StateVariable2 state;
			private int stateDescriptorIndex;

			public RemoveStateCommand(ProjectController project, FacilityModel context, StateVariable2 state)
			{
				this.project = project;
				this.context = context;
				this.state = state;
				// The index is captured at construction, before Do removes the state, so Undo
				// reinserts it at its old position.
				this.stateDescriptorIndex = context.GetStates().Items.IndexOf(state);
			}

			public void Do()
			{
				context.GetStates().Remove(state);
			}

			public void Undo()
			{
				context.GetStates().Insert(stateDescriptorIndex, state);
			}

			private string GetDescription()
			{
				return string.Format(LocalizedStrings.RemoveStateDefinition(), state.Name, context.Name);
			}

			public override string ToString()
			{
				return GetDescription();
			}
		}
		private class MoveStateCommand : IUndoableAction
		{
			private int oldIndex;
			private int newIndex;
			private StateCollection container;

			public MoveStateCommand(StateCollection container, int oldIndex, int newIndex)
			{
				this.container = container;
				this.oldIndex = oldIndex;
				this.newIndex = newIndex;
			}

			public void Do()
			{
				container.Move(oldIndex, newIndex);
			}

			public void Undo()
			{
				// Undo swaps the indices: Move(3, 2) is reversed by Move(2, 3), which assumes the
				// container hasn't changed since Do.
				container.Move(newIndex, oldIndex);
			}

			public override string ToString()
			{
				return LocalizedStrings.MoveState();
			}
		}
		/// <summary>
		/// Receives the selected state's container and the state's current index in it.
		/// </summary>
		private delegate void MoveAction(StateCollection container, int currentIndex);
	}
}
