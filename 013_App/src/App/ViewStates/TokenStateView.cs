/*
 * Lists the state variables of one selected token and edits them through undoable commands queued
 * on the project context. ObjectTokenView calls SetSelectedToken whenever a token is selected.
 * That call swaps the single descriptor list held inside a composite binding list, which serves as
 * the view's items. Ownership checks against the facility decide whether states may be created,
 * removed or renamed. Copy, cut and paste exchange state XML through the session payload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.ListViews;
using App.Memory;
using App.Model;
using App.Support2;
using App.Tokens;
using Commands;
using Parsing;
using PropertyGrid;
using Dorvetec;

namespace App.ViewStates
{
    internal class TokenStateView : ListViewBase<IItemDescriptor>
    {
        private TokenDefinition _token;
        /// <summary>
        /// Set by ObjectTokenView when the token is not owned by the facility context; it switches
        /// ObjectSelectionContext from the token to the facility.
        /// </summary>
        private bool _tokenStateSelected;
        private ExperimentRunner _project;

        /// <summary>
        /// Items come from the composite list instead of ListViewItemsCore, which returns null.
        /// </summary>
        public override IBindingList ListViewItems => _tokenStateItemDescriptors;

        protected override IBindingList ListViewItemsCore => null;

        public override List<string> AdditionalFieldNames => new List<string> { "ObjectType", "Description" };

        /// <summary>
        /// After SetSelectedToken this holds at most one child list, the descriptors of the current
        /// token's states.
        /// </summary>
        private readonly CompositeBindingList<IItemDescriptor> _tokenStateItemDescriptors = new CompositeBindingList<IItemDescriptor>(null);

        public TokenStateView(ProjectController controller, ExperimentRunner project) : base(controller)
        {
            _project = project;
        }

        /// <summary>
        /// Removes every child list by taking the first one until Find returns null, then adds a
        /// new descriptor list over the token's ListData. A null item, or one that is not a token,
        /// leaves _token null and the composite empty.
        /// </summary>
        public void SetSelectedToken(IItemDescriptor item, bool selected)
        {
            _token = null;
            if (item != null)
            {
                _token = item.Item as TokenDefinition;
            }
            _tokenStateSelected = selected;

            IBindingList list = _tokenStateItemDescriptors.Find(_ => true);
            while (list != null)
            {
                _tokenStateItemDescriptors.Remove(list);
                list = _tokenStateItemDescriptors.Find(_ => true);
            }

            DescriptorBindingList tokenStates = _token != null ? new DescriptorBindingList(GetController(), _token, new IBindingList[] { _token.ListData }) : null;
            if (tokenStates != null)
            {
                _tokenStateItemDescriptors.Add(tokenStates);
            }
        }

        public TokenDefinition SelectedToken => _token;

        // The selected token under the short name the project's commands call.
        public TokenDefinition n() => SelectedToken;

        /// <summary>
        /// Either the facility or the current token, which is null when no token is selected.
        /// </summary>
        protected override PropertyGridContext ObjectSelectionContext
        {
            get
            {
                if (_tokenStateSelected)
                {
                    return _project.GetFacility();
                }

                return _token;
            }
        }

        public override bool CanRenameItem(IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(ObjectSelectionContext);
        }

        protected override string XmlViewStateElementName => "TokenStates";

        /// <summary>
        /// Only a token owned by the facility gets a new state, built by the factory for that token
        /// and queued as an undoable add. SelectedToken must be non-null when this is called.
        /// </summary>
        public void CreateTokenState(IDataItemFactory factory)
        {
            if (SelectedToken.IsOwnedBy(_project.GetFacility()))
            {
                StateVariable2 newState = factory.Create(_token);
                GetController().GetProjectContext().Commands.Enqueue(new AddTokenStateCommand(_token, newState));
            }
        }

        /// <summary>
        /// Requires an owned token and an active row; the row's item is taken as the state to
        /// remove.
        /// </summary>
        public void RemoveTokenState()
        {
            if (SelectedToken.IsOwnedBy(_project.GetFacility()) && ActiveItem != null)
            {
                StateVariable2 state = ActiveItem.Item as StateVariable2;
                GetController().GetProjectContext().Commands.Enqueue(new RemoveTokenStateCommand(_token, state));
            }
        }

        /// <summary>
        /// True only when the active row holds a state variable owned by the current token.
        /// </summary>
        public bool CanRemoveTokenState
        {
            get
            {
                if (ActiveItem != null)
                {
                    StateVariable2 state = ActiveItem.Item as StateVariable2;
                    if (state != null && state.IsOwnedBy(_token))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Passes EnqueueRemove, so the state's removal is queued after it is written;
        /// CutTokenStates passes no follow-up action.
        /// </summary>
        public void CopyTokenStates(ISessionProvider session)
        {
            WriteToSession(session, EnqueueRemove);
        }

        /// <summary>
        /// True whenever a row is active; it does not check whether a token is selected.
        /// </summary>
        public bool HasToken => ActiveItem != null;

        public void CutTokenStates(ISessionProvider session)
        {
            WriteToSession(session, null);
        }

        /// <summary>
        /// Serializes the active state with a fresh XmlWriteContext into a string, stores it in the
        /// session payload, then runs afterWrite. Nothing happens unless the active row holds a
        /// state variable.
        /// </summary>
        private void WriteToSession(ISessionProvider session, Action<StateVariable2> afterWrite)
        {
            if (ActiveItem != null)
            {
                StateVariable2 state = ActiveItem.Item as StateVariable2;
                if (state != null)
                {
                    using (StringWriter elementText = new StringWriter())
                    {
                        XmlWriteContext context = new XmlWriteContext();
                        using (XmlWriter writer = XmlWriter.Create(elementText, XmlSettings.FragmentWriterSettings))
                        {
                            state.WriteXml(writer, context);
                        }

                        using (IClipboardPayload payload = session.GetSession())
                        {
                            payload.SetString(elementText.ToString());
                        }
                    }

                    if (afterWrite != null)
                    {
                        afterWrite(state);
                    }
                }
            }
        }

        /// <summary>
        /// The payload is read and disposed before parsing. The XML is read as a state for the
        /// current token and queued as an undoable add only when a state comes back. Exceptions are
        /// traced and not rethrown.
        /// </summary>
        public void PasteTokenStates(ISessionProvider session, LoadContext focusData)
        {
            string textElement;
            using (IClipboardPayload payload = session.GetSession())
            {
                textElement = payload.GetString();
            }

            if (textElement != null)
            {
                try
                {
                    using (StringReader stringReader = new StringReader(textElement))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                        {
                            xmlReader.MoveToContent();
                            StateVariable2 state = StateVariable2.ReadState(xmlReader, focusData, _token);
                            if (state != null)
                            {
                                GetController().GetProjectContext().Commands.Enqueue(new AddTokenStateCommand(_token, state), null, null);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("Exception pasting into token states view. Message " + e.Message + ", Stack trace: " + e.StackTrace);
                }
            }
        }

        private void EnqueueRemove(StateVariable2 state)
        {
            GetController().GetProjectContext().Commands.Enqueue(new RemoveTokenStateCommand(_token, state));
        }

        /// <summary>
        /// ObjectTokenView also queues this command for states pasted while the tokens list has
        /// focus.
        /// </summary>
        internal class AddTokenStateCommand : IUndoableAction
        {
            private TokenDefinition _token;
            private StateVariable2 _state;

            public AddTokenStateCommand(TokenDefinition token, StateVariable2 state)
            {
                _token = token;
                _state = state;
            }

            public void Do()
            {
                _token.GetStates().Add(_state);
            }

            public void Undo()
            {
                _token.GetStates().Remove(_state);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddTokenState(), _state.Name, _token.Name);
            }
        }

        private class RemoveTokenStateCommand : IUndoableAction
        {
            private TokenDefinition _token;
            private StateVariable2 _state;
            private int _index;

            public RemoveTokenStateCommand(TokenDefinition token, StateVariable2 state)
            {
                _token = token;
                _state = state;
            }

            /// <summary>
            /// Finds the state's position by reference before removing it, so Undo can reinsert it
            /// where it was; e.g. with states S0, S1, S2, removing S2 leaves _index at 2.
            /// </summary>
            public void Do()
            {
                _index = 0;
                while ((object)_token.GetStates().GetAt(_index) != (object)_state)
                {
                    _index++;
                }
                _token.GetStates().Remove(_state);
            }

            public void Undo()
            {
                _token.GetStates().Insert(_index, _state);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTokenState(), _state.Name, _token.Name);
            }
        }

        public delegate StateVariable2 TokenStateFactory(string name);
    }
}
